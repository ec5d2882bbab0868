/*
 * Grasshopper component that re-emits a surface section tagged with an analysis name. The section
 * input is required. The analysis input is optional; when given, it is cut to its first line and
 * must be non-blank and must not start with a digit. When no analysis is supplied the name stays
 * null, and the new goo is built with that null name.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;

using pelrora.Goos;
using pelrora.Parameters;
using pelrora.DataModels;
using pelrora.Properties;


namespace pelrora.Components
{
    public class AssignSurfaceSectionComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Assign surface section";

        public AssignSurfaceSectionComponent()
            : base(
                COMPONENT_LONG_NAME, "AssignSurfSec",
                "Allows for assigning a section to a surface member for a specific analysis.",
                "LORVILOR", "3.Assignments"
            )
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
        protected override System.Drawing.Bitmap Icon { get { return Resources.assign_surface_thickness; } }
        public override Guid ComponentGuid { get { return new Guid("8cf74f83-dbd6-4c8d-acd4-6d98fc1b6d41"); } }

        public override string pdfDestinationName { get { return "nd_assign_section_material"; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            var surfaceSectionTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Surface section to assign.", false, new string[] { SurfaceSectionComponent.COMPONENT_LONG_NAME }
            );
            pManager.AddParameter(new SurfaceSectionParameter(), "Section", "SurfSec", surfaceSectionTooltip, GH_ParamAccess.item);

            var analysisTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Analysis to assign the surface section to. If left empty, the section will be assigned to the base analysis in the model.",
                false, new string[] { "Plain text (e.g. Panel)", AnalysisComponent.COMPONENT_LONG_NAME }
            );
            pManager.AddTextParameter("Analysis", "An", analysisTooltip, GH_ParamAccess.item);

            // Only the analysis is optional. A missing section ends the solve at the GetData call
            // without a message.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(
                new SurfaceSectionParameter(),
                "Section", "SurfSec",
                "Surface section assigned to a specific analysis.",
                GH_ParamAccess.item
            );
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SurfaceSectionGoo surfSection = null;
            string analysis = null;

            if (!DA.GetData(0, ref surfSection)) return;
            // Validation runs only when an analysis was supplied; otherwise analysis stays null
            // and is passed on unchanged.
            if (DA.GetData(1, ref analysis))
            {
                // The split runs unconditionally here, so "Design\nCheck" becomes "Design"
                // whichever newline form the text uses.
                analysis = analysis.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).First();

                // Because of the whitespace test, First() is never called on an empty string. "3D"
                // is refused because it starts with a digit.
                if (string.IsNullOrWhiteSpace(analysis) || char.IsDigit(analysis.First()))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Analysis name cannot be an empty string or start with a number.");
                    return;
                }
            }

            // Guards against GetData succeeding while leaving the reference null. The analysis is
            // validated above, so a bad name is reported before this error.
            if (surfSection == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid surface section specified.");
                return;
            }

            // A new goo wraps the same section value together with the analysis name. The input
            // goo object is not altered.
            SurfaceSectionGoo surfSectionAssignment = new SurfaceSectionGoo(surfSection.Value, analysis);
            DA.SetData(0, surfSectionAssignment);
        }
    }
}
