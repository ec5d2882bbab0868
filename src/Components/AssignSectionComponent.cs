/*
 * Pairs a section with an optional analysis name and two eccentricities, and returns the result as
 * a new SectionGoo, with no state kept between solves. The analysis text is cut to its first line
 * and validated only when supplied. The eccentricities fall back to 0 when unconnected. A null
 * section or an invalid name stops the solve with an error message.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using pelrora.Parameters;
using pelrora.Goos;

namespace pelrora.Components
{
    public class AssignSectionComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Assign section";

        // Messages displayed in the Grasshopper UI ribbon
        public AssignSectionComponent() : base(COMPONENT_LONG_NAME, "AssignSec", "Allows for assigning a section to a line member for a specific analysis.", "LORVILOR", "3.Assignments") { }

        /// <summary>
        /// Tertiary exposure places this component in the third group of its ribbon panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.assign_section;

        /// <summary>
        /// This GUID identifies the component in saved definitions and must remain constant.
        /// </summary>
        public override Guid ComponentGuid => new Guid("47089bdd-cf87-4405-92ff-4a4292bf4ae4");

        public override string pdfDestinationName => "nd_assign_section_material";

        // Input parameters
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            string sectionDescription = ComponentTooltips.buildInputParameterTooltipDescription("Section to assign.", false, ArbitrarySectionComponent.COMPONENT_LONG_NAME, ParametricSectionComponent.COMPONENT_LONG_NAME, LibrarySectionComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new SectionParameter(), "Section", "Sec", sectionDescription, GH_ParamAccess.item);

            string analysisDescription = ComponentTooltips.buildInputParameterTooltipDescription("Analysis to assign the section to. If left empty, the section will be assigned to the base analysis in the model.", false, "Plain text (e.g. Panel)", AnalysisComponent.COMPONENT_LONG_NAME);
            pManager.AddTextParameter("Analysis", "An", analysisDescription, GH_ParamAccess.item);

            // Both eccentricities are registered with a default of 0.
            pManager.AddNumberParameter("Ecc. z", "ez", "Eccentricity in the section's z axis measured from the section's centroid.", GH_ParamAccess.item, 0d);
            pManager.AddNumberParameter("Ecc. y", "ey", "Eccentricity in the section's y axis measured from the section's centroid.", GH_ParamAccess.item, 0d);
            // Indices 1 to 3 (analysis, ez, ey) are optional, so only the section input is
            // required.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        // Output parameters
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new SectionParameter(), "Section", "S", "Section assigned to a specific analysis.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SectionGoo sectionInput = null;
            string analysisName = null;
            if (!DA.GetData(0, ref sectionInput)) return;
            // When the optional analysis input is empty, GetData returns false and analysisName
            // stays null.
            if (DA.GetData(1, ref analysisName))
            {
                // CRLF, CR and LF all end the first line: "Beams\nOther" becomes "Beams", and text
                // with no break is unchanged.
                analysisName = analysisName.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)[0];
                // An empty or whitespace name fails, as does a digit-first name such as
                // "2ndFloor".
                if (string.IsNullOrWhiteSpace(analysisName) || char.IsDigit(analysisName.First()))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Analysis name cannot be an empty string or start with a number.");
                    return;
                }
            }

            // Section Ecc.
            double eccZ = 0;
            double eccY = 0;
            // The return values are ignored, so an input without data leaves the 0 set above.
            DA.GetData(2, ref eccZ);
            DA.GetData(3, ref eccY);

            // This check comes after the name validation, so an invalid analysis name reports its
            // own error first.
            if (sectionInput == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid section specified.");
                return;
            }

            // The new goo combines the incoming section's Value, the analysis name (null if not
            // given) and both eccentricities.
            SectionGoo section = new SectionGoo(sectionInput.Value, analysisName, eccZ, eccY);
            DA.SetData(0, section);
        }
    }
}
