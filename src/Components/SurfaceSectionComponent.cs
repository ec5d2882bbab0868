/*
 * Builds a surface section from a required thickness, an optional name and an optional
 * eccentricity, and outputs it wrapped in a SurfaceSectionGoo. A missing thickness ends the
 * solution with no output and no message of its own. A thickness of zero or less raises an error.
 */
using System;
using System.Drawing;
using BIMExport;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;

namespace pelrora.Components
{
    public class SurfaceSectionComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Surface section";

        #region constructor
        public SurfaceSectionComponent() :
            base(COMPONENT_LONG_NAME, "SrfSec", "Define a section attribute for surface members.",
                "LORVILOR", "2.Attributes")
        { }
        #endregion

        #region overrides
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override Bitmap Icon => Resources.surface_thickness;
        public override Guid ComponentGuid => new Guid("e13e125b-77ee-40c0-bbc2-9cd95af66755");
        public override string pdfDestinationName => "nd_surface_section";

        /// <summary>
        /// Thickness is the only input not marked optional.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Surface section name.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Thickness", "d", "Surface thickness.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Eccentricity", "ez", "Surface eccentricity in the local z direction.", GH_ParamAccess.item);
            pManager[0].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new SurfaceSectionParameter(), "Section", "Sec", "Section for a surface member.", GH_ParamAccess.item);
        }

        /// <summary>
        /// An unwired eccentricity leaves 0, and an unwired name leaves null, which is passed to
        /// the section as is.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = null;
            double thickness = 0;
            double eccentricity = 0;

            DA.GetData(0, ref name);
            if (!DA.GetData(1, ref thickness)) return;
            DA.GetData(2, ref eccentricity);

            // Example: 0.2 passes, while 0 and -0.2 are rejected.
            if (thickness <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Thickness must be a positive number.");
                return;
            }

            LPIGeometricSurface section = new LPIGeometricSurface(thickness, eccentricity, name);
            // The second argument of the goo is passed as null.
            SurfaceSectionGoo goo = new SurfaceSectionGoo(section, null);
            DA.SetData(0, goo);
        }
        #endregion
    }
}
