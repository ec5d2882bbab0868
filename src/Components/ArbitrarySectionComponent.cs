/*
 * Builds a section object for line members from a name and planar curve loops, then outputs it
 * together with its area. Rhino curves are converted to the LPI geometry types and passed to the
 * section constructor. Any exception that constructor throws becomes a component error instead of
 * an output.
 */
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using pelrora.Common;
using pelrora.Converter;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using static pelrora.Common.Helpers;

namespace pelrora.Components
{
    public class ArbitrarySectionComponent : LorvilorComponent
    {
        #region Constants

        public static readonly string COMPONENT_LONG_NAME = "Arbitrary section";

        #endregion

        public ArbitrarySectionComponent() : base(
            COMPONENT_LONG_NAME, "ArbSec", "Define an arbitrary section.", "LORVILOR", "2.Attributes")
        {
        }

        #region Component methods

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override Bitmap Icon => Resources.arbitrary_section;

        public override Guid ComponentGuid => new Guid("{467e43ad-a051-4c31-80a7-51f914641699}");

        public override string pdfDestinationName => "nd_arbitrary_section";

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Section name.", GH_ParamAccess.item);

            pManager.AddCurveParameter("Curves", "Crv",
                "Curves defining the outer loop of the section and any inner loops (holes). The curve loops must be closed and all curves must lie on the XY plane.",
                GH_ParamAccess.list);
            // Only the name is optional, so a section can be built from curves alone; the name is
            // then still null when it reaches the constructor.
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new SectionParameter(), "Section", "Sec", "Section for a line member.",
                GH_ParamAccess.item);
            pManager.AddNumberParameter("Area", "A", "Section area.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = null;
            var errorsFound = false;
            // GetData returns false when nothing is connected, so this emptiness check applies
            // only to a supplied name. The error does not return at once, so a constructor error
            // can be reported in the same solve.
            if (DA.GetData(0, ref name) && string.IsNullOrWhiteSpace(name))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Name cannot be empty.");
                errorsFound = true;
            }

            var curves = new List<Curve>();
            // With no curves the solve stops without a message, leaving both outputs empty.
            if (!DA.GetDataList(1, curves))
                return;

            var lpiCurves = GeometryConversions.rhinoCurvesToLPICurves(curves);
            LPIArbitrarySection arbitrarySection = null;
            try
            {
                arbitrarySection = new LPIArbitrarySection(name, lpiCurves);
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                errorsFound = true;
            }

            // Stopping here keeps a null section from being wrapped and output after a name or
            // constructor error.
            if (errorsFound)
                return;

            var section = new SectionGoo(arbitrarySection);
            DA.SetData(0, section);

            var area = getSectionArea(arbitrarySection);
            // The area output is left empty when the computed area is zero or negative, while the
            // section itself is still output.
            if (area > 0)
                DA.SetData(1, area);
        }

        #endregion
    }
}
