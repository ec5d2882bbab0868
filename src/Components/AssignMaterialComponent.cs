/*
 * Pairs a material with an optional analysis name and returns it as a new MaterialGoo, keeping no
 * state between solves. The material input is required. The analysis text is optional and, when
 * present, is cut to its first line and validated before the goo is built. An invalid name or a
 * null material ends the solve with an error message and no output.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using pelrora.Parameters;
using pelrora.Goos;

namespace pelrora.Components
{
    public class AssignMaterialComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Assign material";

        // Messages displayed in the Grasshopper UI ribbon
        public AssignMaterialComponent() : base(COMPONENT_LONG_NAME, "AssignMat", "Allows for assigning a material to a line or surface member for a specific analysis.", "LORVILOR", "3.Assignments") { }

        /// <summary>
        /// Tertiary exposure puts this component in the third group of its ribbon panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.assign_material;

        /// <summary>
        /// Saved definitions locate this component through this GUID, so it has to stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("d9d96f3b-c733-481a-8770-6695b7b25ff5");

        public override string pdfDestinationName => "nd_assign_section_material";

        // Input parameters
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            string materialDescription = ComponentTooltips.buildInputParameterTooltipDescription("Material to assign.", false, IsotropicMaterialComponent.COMPONENT_LONG_NAME, LibraryMaterialComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new MaterialParameter(), "Material", "Mat", materialDescription, GH_ParamAccess.item);

            string analysisDescription = ComponentTooltips.buildInputParameterTooltipDescription("Analysis to assign the material to. If left empty, the material will be assigned to the base analysis in the model.", false, "Plain text (e.g. Panel)", AnalysisComponent.COMPONENT_LONG_NAME);
            pManager.AddTextParameter("Analysis", "An", analysisDescription, GH_ParamAccess.item);
            // Marked optional so the solve runs without it. analysisName then stays null and is
            // passed on as null.
            pManager[1].Optional = true;

        }

        // Output parameters
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MaterialParameter(), "Material", "M", "Material assigned to a specific analysis.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MaterialGoo materialInput = null;
            string analysisName = null;
            if (!DA.GetData(0, ref materialInput)) return;
            // GetData returns false for an empty optional input, which skips the name checks
            // entirely.
            if (DA.GetData(1, ref analysisName))
            {
                // The split runs unconditionally on CRLF, CR or LF: "Steel\r\nExtra" becomes
                // "Steel", and text with no break is kept whole.
                analysisName = analysisName.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)[0];
                // Whitespace-only names and names whose first character is a digit are rejected,
                // e.g. "3Concrete".
                if (string.IsNullOrWhiteSpace(analysisName) || char.IsDigit(analysisName.First()))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Analysis name cannot be an empty string or start with a number.");
                    return;
                }
            }

            if (materialInput == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid material specified.");
                return;
            }

            // A new goo is built from the incoming material's Value and the analysis name, which
            // is null when none was given.
            MaterialGoo material = new MaterialGoo(materialInput.Value, analysisName);
            DA.SetData(0, material);
        }
    }
}
