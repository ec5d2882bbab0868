/*
 * Turns an optional name, a force vector and a moment vector into a single load value. The six
 * components are flattened as [FX, FY, FZ, MX, MY, MZ] into one array, wrapped in a GHLoad and
 * then a LoadGoo for the single output. All three inputs are optional, with defaults of an empty
 * name and zero vectors.
 */
using Grasshopper.Kernel;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;
using Rhino.Geometry;
using System;

namespace pelrora.Components
{
    public class LoadComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Load";

        public LoadComponent() : base(COMPONENT_LONG_NAME, "Load", "Define a load.", "LORVILOR", "2.Attributes") { }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.load; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("d79e88e1-cb3c-4b04-aefa-5c2970c045c8"); }
        }
        public override string pdfDestinationName => "nd_load";

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Load name.", GH_ParamAccess.item, "");
            pManager.AddVectorParameter("Force", "F", "Force components in the global directions (FX,FY,FZ).", GH_ParamAccess.item, new Vector3d(0,0,0));
            // The moment description states that moments are ignored when the load is assigned to
            // a surface member. This component still always passes them through.
            pManager.AddVectorParameter("Moment", "M", "Moment components in the global directions (MX,MY,MZ)." +
                " Will be ignored if the load is assigned to a surface member", GH_ParamAccess.item, new Vector3d(0, 0, 0));
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new LoadParameter(), "Load", "L", "Defines a LORVILOR load.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = null;
            Vector3d eComps = new Vector3d();
            Vector3d lComps = new Vector3d();

            DA.GetData(0, ref name);
            DA.GetData(1, ref eComps);
            DA.GetData(2, ref lComps);

            // Force fills slots 0–2 and moment fills slots 3–5. For example, force (0,0,-10) with
            // moment (0,5,0) gives {0, 0, -10, 0, 5, 0}.
            double[] comps = new double[] { eComps.X, eComps.Y, eComps.Z, lComps.X, lComps.Y, lComps.Z };

            var load = new GHLoad(name, comps);

            DA.SetData(0, new LoadGoo(load));
        }
    }
}
