/*
 * Turns a Rhino curve into a tendon profile. The curve is converted with unit conversion and a
 * forced spline, paired with an optional name, and output as a TendonProfileGoo. The component is
 * hidden from the toolbar and has no icon.
 */
using System;
using System.Drawing;
using BIMExport;
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using pelrora.Converter;
using pelrora.Goos;
using pelrora.Parameters;

namespace pelrora.Components
{
    public class TendonProfileComponent : GH_Component
    {
        public static readonly string COMPONENT_LONG_NAME = "Tendon profile";

        #region constructor
        public TendonProfileComponent() :
            base(COMPONENT_LONG_NAME, "PTPrf", "Define a prestress tendon profile.",
                "LORVILOR", "5.Prestress")
        { }
        #endregion

        #region overrides
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("c455a4aa-dc5f-448b-a7d8-e24f8058ffdc");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Name defaults to an empty string, so it is never null unless null data arrives.
            pManager.AddTextParameter("Name", "N", "Tendon profile name.", GH_ParamAccess.item, "");
            pManager.AddCurveParameter("Curve", "C", "Tendon profile curve.", GH_ParamAccess.item);
            pManager[0].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new TendonProfileParameter(), "Tendon profile", "PTPrf", "Defines a LORVILOR tendon profile.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Returns silently when no curve is collected. It raises an error when the collected curve
        /// is null.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = null;
            Rhino.Geometry.Curve curve = null;

            DA.GetData(0, ref name);
            if (!DA.GetData(1, ref curve)) return;

            if (curve == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid curve.");
                return;
            }

            // Asks the converter both to convert units and to force a spline representation,
            // whatever kind of curve is supplied.
            LPICurve profile = GeometryConversions.rhinoCurveToLPICurve(
                curve, 
                convertUnits: true,
                forceSpline: true);

            // The converted curve and the name form the profile wrapped for output.
            var tendonProfile = new LPITendonProfile(name, profile);
            DA.SetData(0, new TendonProfileGoo(tendonProfile));
        }
        #endregion
    }
}
