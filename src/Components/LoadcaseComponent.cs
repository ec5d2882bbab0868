/*
 * Produces a loadcase from a name, an optional gravity factor and an optional controls script,
 * with its type chosen from a dropdown drawn on the component. CreateAttributes builds the
 * dropdown, SolveInstance reads its selected index as the loadcase type, and Write and Read save
 * and restore that index with the document. Changing the selection forces a new solution.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BIMExport;
using BIMExport.LPIModelObjects;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using pelrora.Common;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.Goos;
using pelrora.Properties;

namespace pelrora.Components
{
    public class LoadcaseComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Loadcase";

        /// <summary>
        /// Key under which the dropdown's selected index is stored in the saved document.
        /// </summary>
        private const string STORED_LOADCASE_TYPE = "Stored_LoadcaseType";

        /// <summary>
        /// Created in CreateAttributes; SolveInstance, Write and Read all read or set it, so
        /// attributes must exist before they run.
        /// </summary>
        private CustomDropdownListControl m_controlList;

        public LoadcaseComponent()
            : base(COMPONENT_LONG_NAME, "LC", "Create a loadcase.", "LORVILOR", "5.Model")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Resources.loadcase;

        public override Guid ComponentGuid => new Guid("ffd9f6b9-18a5-456b-9380-3f9f6f795ddf");

        public override string pdfDestinationName => "nd_loadcase";

        public override void AddedToDocument(GH_Document document)
        {
            // The scale factor can only be taken from a live canvas, so it is skipped when none is
            // active.
            if (Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
            }

            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // The layout control belongs to this component's attributes and is disposed when the
            // component leaves the document.
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Loadcase name.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Gravity", "Grav", "Optionally set a gravity load factor for the loadcase.", GH_ParamAccess.item);
            pManager.AddTextParameter("Controls LPI", "CLPI", "LPI script corresponding to the definition of controls for this loadcase. This script can be found in LORVILOR in the Text Output (LPI Commands) window upon manually adding the controls with the desired settings. For further clarification please see the LORVILOR Grasshopper manual.", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Parameters.LoadcaseParameter(), "Loadcase", "LC", "Loadcase for an analysis in a LORVILOR model.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = null;
            // Gravity stays 0 when the optional input is not connected.
            double gravity = 0;
            string controlLpi = null;

            if (!DA.GetData(0, ref name))
            {
                return;
            }

            if (string.IsNullOrEmpty(name))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loadcase name cannot be null or empty.");
                return;
            }

            DA.GetData(1, ref gravity);
            DA.GetData(2, ref controlLpi);

            // The dropdown index is cast straight to LoadcaseType. The list was filled in
            // Enum.GetValues order in CreateAttributes, so index 0 is the first enum value.
            var conType = (LoadcaseType)m_controlList.selectedIndex;
            var lc = new LPILoadcase(name);
            DA.SetData(0, new LoadcaseGoo(lc, conType, controlLpi, gravity));
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetInt32(STORED_LOADCASE_TYPE, m_controlList.selectedIndex);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // Undo recording is paused so that restoring the saved selection is not recorded as a
            // user edit.
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);

            try
            {
                var ls = reader.GetInt32(STORED_LOADCASE_TYPE);
                // A document saved without this key makes GetInt32 throw, and the catch falls back
                // to the first loadcase type.
                m_controlList.selectedIndex = ls;
            }
            catch
            {
                m_controlList.selectedIndex = 0;
            }

            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
            return base.Read(reader);
        }

        /// <summary>
        /// Builds a two-row custom layout: a title label and, below it, the loadcase type dropdown.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);

            attributes.layoutControl.addRow(1);
            var label = CustomLabelControl.getStandardTitleLabel("lblControls", "Loadcase controls");
            label.tooltip = new CustomControlTooltip("Controls menu", "Loadcase controls menu.");
            attributes.layoutControl.addControl(0, 0, label, TableLayoutJustify.Center);


            attributes.layoutControl.addRow(1);
            m_controlList = new CustomDropdownListControl("cboControls") { fillParent = true };
            m_controlList.tooltip = new CustomControlTooltip("Controls droplist", "Select the type of loadcase. Linear loadcases are the default type. Nonlinear or eigenvalue loadcases will add the respective default loadcase controls in LORVILOR.");

            // populate loadcase types droplist
            foreach (var type in Enum.GetValues(typeof(LoadcaseType)))
            {
                m_controlList.addItem(GlobalHelpers.getDescription((Enum)type));
            }

            attributes.layoutControl.addControl(1, 0, m_controlList, TableLayoutJustify.Center);
            // The initial selection is set before the change handler is attached, so building the
            // control does not trigger a solution.
            m_controlList.selectedIndex = 0;
            m_controlList.SelectedIndexChanged += typeSelectionChanged;

            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        private void typeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            // The selection is not a wired input, so the component has to be recomputed explicitly
            // for the output to reflect the new type.
            this.forceSolution();
        }
    }
}
