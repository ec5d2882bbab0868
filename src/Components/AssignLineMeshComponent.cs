/*
 * Outputs a copy of an input line mesh carrying a beta angle, taken as degrees, for rotating
 * element axes. The line mesh and the angle are both required, and line mesh types that
 * LPILineMesh.allowsBetaAngle rejects produce an error and no output.
 */
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using pelrora.Goos;
using System;

namespace pelrora.Components
{
    public class AssignLineMeshComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Assign line mesh";

        public AssignLineMeshComponent() : base(
            COMPONENT_LONG_NAME, 
            "AssignLnMesh", 
            "Allows for specifying a rotation angle for a line member.", 
            "LORVILOR",
            "3.Assignments")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.assign_line_mesh;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("3f713820-6ecb-4697-a2af-334ce441a4e7"); }
        }

        public override string pdfDestinationName => "nd_assign_line_mesh";

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            string lineMeshDescription = ComponentTooltips.buildInputParameterTooltipDescription("Line mesh to assign.", false, LineMeshComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new Parameters.LineMeshParameter(), "Line mesh", "LnMsh", lineMeshDescription, GH_ParamAccess.item);
            pManager.AddNumberParameter("Beta angle", "Beta", "Beta angle for the line mesh assignment in degrees (rotates the element axes with respect to the line axes in LORVILOR).", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Parameters.LineMeshParameter(), "Line mesh", "LnMsh", "Line mesh for line members.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Beta defaults to 0, but a missing angle input ends the solve before it is used.
            LineMeshGoo lineMeshGoo = null; double beta = 0;

            if (!DA.GetData(0, ref lineMeshGoo))
            {
                return;
            }

            if (!DA.GetData(1, ref beta))
            {
                return;
            }

            // Check the specified line mesh is valid
            if (lineMeshGoo == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid line mesh specified.");
                return;
            }

            // Check this type of line mesh allows beta angles
            if (!LPILineMesh.allowsBetaAngle(lineMeshGoo.Value.type))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Line mesh of type {lineMeshGoo.Value.type} is not allowed a beta angle.");
                return;
            }

            // The new goo reuses the input's Value and adds the beta angle, passed through in
            // degrees without conversion here.
            LineMeshGoo newLineMeshGoo = new LineMeshGoo(lineMeshGoo.Value, beta);

            DA.SetData(0, newLineMeshGoo);
        }
    }
}
