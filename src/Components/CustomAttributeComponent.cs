/*
 * Wraps raw LPI script text into a custom attribute for downstream components: one required
 * definition script and one optional assignment script. The text is passed through unchanged, and
 * any validation happens in the attribute's constructor. Only an ArgumentException from that
 * constructor is turned into an error message.
 */
using System;
using System.Drawing;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;

namespace pelrora.Components
{
    public class CustomAttributeComponent : LorvilorComponent
    {
        #region Constants

        public static readonly string COMPONENT_LONG_NAME = "Custom attribute";

        #endregion

        public CustomAttributeComponent() : base(
            COMPONENT_LONG_NAME, "CtmAttr", "Create a custom attribute by specifying the LPI commands for its definition and assignment.", "LORVILOR",
            "2.Attributes")
        {
        }

        #region Component methods

        public override GH_Exposure Exposure => GH_Exposure.septenary;

        protected override Bitmap Icon => Resources.custom_attribute;
        /// <summary>
        /// Turns off the default manual link; the extra help text below carries its own links to a
        /// bookmarked manual page and to an examples page.
        /// </summary>
        protected override bool showManualLink => false;

        protected override string helpDescriptionExtra =>
            $"This is an advanced component and should be used with caution. " +
            $"Guidelines and examples can be found in the <a href=\"{getManualBookmarkedLink()}\" target=\"_blank\">manual page</a> and " +
            $"in the <a href=\"https://www.vendor.example/products/external_plugins/scripts/index.html\" target=\"_blank\">examples page</a>.";

        public override Guid ComponentGuid => new Guid("{f1e468d5-4450-4e55-a142-eb632c98c9cd}");

        public override string pdfDestinationName => "nd_custom_attribute";

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("DefineLPI", "DefLPI",
                "LPI script corresponding to the definition of this attribute." +
                "This script can be found in LORVILOR in the Text Output(LPI Commands) window upon defining the attribute. " +
                "For further clarification please see the LORVILOR Grasshopper manual.",
                GH_ParamAccess.item);
            pManager.AddTextParameter("AssignLPI", "AsgLPI",
                "Optional LPI script for the assignment of this attribute." +
                "This script can be found in LORVILOR in the Text Output(LPI Commands) window upon assigning the attribute. " +
                "For further clarification please see the LORVILOR Grasshopper manual.",
                GH_ParamAccess.item);
            // Only the assignment script is optional; without it the attribute is built from the
            // definition alone, with a null assignment script.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new OtherAttributeParameter(), "Custom attribute", "CtmAttr",
                "A custom attribute.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string defineLpi = null;
            // A missing definition stops the solve without a message, while a connected but empty
            // one is reported below.
            if (!DA.GetData(0, ref defineLpi))
                return;

            string assignLpi = null;
            // The return value is ignored, so an unconnected assignment input leaves assignLpi
            // null when it reaches the constructor.
            DA.GetData(1, ref assignLpi);

            // Only null or zero-length text is rejected here; whitespace-only text passes on to
            // the constructor.
            if (string.IsNullOrEmpty(defineLpi))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Definition LPI cannot be empty.");
                return;
            }

            try
            {
                var customAttribute = new LPICustomAttribute(defineLpi, assignLpi);
                DA.SetData(0, new CustomAttributeGoo(customAttribute));
            }
            catch (ArgumentException e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
        }

        #endregion
    }
}
