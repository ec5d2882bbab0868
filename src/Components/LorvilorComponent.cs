/*
 * Base for the plugin's components. It requires each subclass to name its destination in the
 * manual and builds the help text from the base description, optional extra text and a link to
 * that manual destination.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using BIMExport;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using pelrora.CustomControls;
using Rhino.Geometry;

namespace pelrora.Components
{
    public abstract class LorvilorComponent : GH_Component
    {
        public abstract string pdfDestinationName { get; }

        protected virtual bool showManualLink { get; set; } = true;

        protected LorvilorComponent(string name, string nickname, string description, string category, string subCategory) 
            : base(name, nickname, description, category, subCategory)
        {
        }

        /// <summary>
        /// Null when the component's attributes are not CustomControlsAttributes.
        /// </summary>
        internal CustomControlsAttributes attributes => m_attributes as CustomControlsAttributes;

        protected virtual string helpDescriptionExtra { get; }

        protected override string HelpDescription => getHelpDescription();

        private string getManualBookmarkedHtml()
        {
            return "<a href=\"" + getManualBookmarkedLink() + "\" target=\"_blank\">Manual page</a>";
        }

        protected string getManualBookmarkedLink()
        {
            // Without a destination name the link points to the start of the manual instead of a
            // named anchor.
            if (string.IsNullOrEmpty(pdfDestinationName))
            {
                return "https://docs.example/user_area/documentation/grasshopper/plugin_manual.pdf";
            }

            return "https://docs.example/user_area/documentation/grasshopper/plugin_manual.pdf#" + pdfDestinationName;
        }

        private string getHelpDescription()
        {
            // The extra text is placed after a horizontal rule, and the manual link is appended
            // last unless showManualLink is false.
            string help = base.HelpDescription;

            if (!string.IsNullOrEmpty(helpDescriptionExtra))
            {
                help += "<hr>" + helpDescriptionExtra;
            }

            if (showManualLink)
            {
                // append link to the manual
                help += "<br/>" + getManualBookmarkedHtml();
            }

            return help;
        }
    }
}
