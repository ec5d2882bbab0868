/*
 * Previews a model in the viewport. It reads a model goo, fills one dropdown with the model's
 * analysis names and another with the loadcase names of the selected analysis. It then wraps the
 * model, the chosen loadcase, three visibility checkboxes and a scale slider into a preview goo.
 * The dropdowns are cleared and disabled in BeforeSolveInstance, filled in SolveInstance, and
 * re-enabled in AfterSolveInstance only if the solve reached its end, so a missing model leaves
 * them empty and greyed out. m_lastActiveAnalysis and m_lastActiveLoadcase carry the user's choice
 * across solves and across saving, so a rebuilt list reselects the same name when it still exists.
 * Every control change forces a new solution.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;
using BIMExport.LPIModelObjects;
using pelrora.Common;

namespace pelrora.Components
{
    public class ModelPreviewComponent : LorvilorComponent
    {
        /// <summary>
        /// Archive keys for the persisted control state; Write and Read must use matching strings.
        /// </summary>
        private const string STORED_ANALYSIS = "Stored_Analysis";
        private const string STORED_LOADCASE = "Stored_Loadcase";
        private const string STORED_PREVIEW_LOADS = "Stored_PreviewLoads";
        private const string STORED_PREVIEW_SUPPORTS = "Stored_PreviewSupports";
        private const string STORED_PREVIEW_SECTIONS = "Stored_PreviewSections";
        private const string STORED_SCALE = "Stored_Scale";
        private CustomDropdownListControl m_activeAnalysisList;
        private CustomDropdownListControl m_activeLoadcaseList;
        private CustomCheckboxControl m_chkPreviewLoads;
        private CustomCheckboxControl m_chkPreviewSupports;
        private CustomCheckboxControl m_chkPreviewSections;
        private CustomValueSliderControl m_valueSlider;
        /// <summary>
        /// Names to reselect after the lists are rebuilt; they are set by the selection handlers,
        /// by Read and at the end of each solve, and are null when nothing was selected.
        /// </summary>
        private string m_lastActiveLoadcase;
        private string m_lastActiveAnalysis;
        /// <summary>
        /// Reset in BeforeSolveInstance and set only on the last line of SolveInstance;
        /// AfterSolveInstance reads it to decide whether the dropdowns become usable.
        /// </summary>
        private bool m_lastSolutionSuccessful;

        public static readonly string COMPONENT_LONG_NAME = "Model preview";

        /// <summary>
        /// Initializes a new instance of the ModelPreview component class.
        /// </summary>
        public ModelPreviewComponent() : base(COMPONENT_LONG_NAME, "MdlPrvw", "Preview the sections, loads and supports for a LORVILOR model in Rhino's viewport.", "LORVILOR", "5.Model") { }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        /// <summary>
        /// Provides the component icon.
        /// </summary>
        protected override Bitmap Icon
        {
            get
            {
                return Resources.model_preview_top_left;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("ae816942-5626-4d1b-884f-3e9901fe2093"); }
        }

        public override string pdfDestinationName
        {
            get { return "nd_model_preview"; }
        }

        public override void AddedToDocument(GH_Document document)
        {
            if (Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
            }

            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Releases the layout control owned by the attributes before the base class removes
            // the component.
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The tooltip text names the model component as the expected source of this input.
            String modelTooltip = ComponentTooltips.buildInputParameterTooltipDescription("LORVILOR model to preview.", false, new string[] { ModelComponent.COMPONENT_LONG_NAME });
            pManager.AddParameter(new ModelParameter(), "Model", "Mdl", modelTooltip, GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new ModelPreviewParameter(), "Model", "Mdl", "LORVILOR model.", GH_ParamAccess.item);
        }

        protected override void BeforeSolveInstance()
        {
            // The lists are rebuilt from scratch on every solution, so items from a previous model
            // never linger.
            m_activeAnalysisList.clearItems();
            m_activeLoadcaseList.clearItems();

            m_activeAnalysisList.enabled = false;
            m_activeLoadcaseList.enabled = false;
            
            // Failure is assumed until SolveInstance reaches its end.
            m_lastSolutionSuccessful = false;

            base.BeforeSolveInstance();
        }

        protected override void AfterSolveInstance()
        {
            // When the solve returned early, for example without a model, the dropdowns stay
            // disabled and empty.
            if (m_lastSolutionSuccessful)
            {
                m_activeAnalysisList.enabled = true;
                m_activeLoadcaseList.enabled = true;
            }

            base.AfterSolveInstance();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            ModelGoo modelGoo = null;
            // The return value is ignored; the null check below covers both a missing input and
            // null data.
            DA.GetData(0, ref modelGoo);

            if (modelGoo == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Valid model required.");
                return;
            }

            // The handlers are detached while items are added and selected in code, so these
            // selection changes do not force another solution from inside this one.
            m_activeLoadcaseList.SelectedIndexChanged -= activeLoadcaseSelectionChanged;
            m_activeAnalysisList.SelectedIndexChanged -= activeAnalysisSelectionChanged;

            foreach (string analysisName in modelGoo.Value.lpiModelData.analyses.Select(a => a.name))
            {
                m_activeAnalysisList.addItem(analysisName);
            }
            
            // Keeps the previous analysis if the model still has it, and otherwise falls back to
            // the first item; with no analyses nothing is selected and the loadcase list stays
            // empty.
            if (!string.IsNullOrEmpty(m_lastActiveAnalysis) && m_activeAnalysisList.items.Contains(m_lastActiveAnalysis))
            {
                m_activeAnalysisList.selectItem(m_lastActiveAnalysis);
            }
            else if (m_activeAnalysisList.items.Any())
            {
                m_activeAnalysisList.selectedIndex = 0;
            }

            // Lists the loadcases of every analysis whose name equals the selected one, so two
            // analyses sharing a name would have their loadcases merged.
            foreach (string loadcaseName in modelGoo.Value.lpiModelData.analyses
                                                                .Where(a => string.Equals(a.name, m_activeAnalysisList.selectedItem))
                                                                .SelectMany(a => a.loadcases)
                                                                .Select(lc => lc.name))
            {
                m_activeLoadcaseList.addItem(loadcaseName);
            }

            // Same restore rule; a loadcase name that also exists in a newly chosen analysis stays
            // selected when the analysis changes.
            if (!string.IsNullOrEmpty(m_lastActiveLoadcase) && m_activeLoadcaseList.items.Contains(m_lastActiveLoadcase))
            {
                m_activeLoadcaseList.selectItem(m_lastActiveLoadcase);
            }
            else if (m_activeLoadcaseList.items.Any())
            {
                m_activeLoadcaseList.selectedIndex = 0;
            }

            // The handlers are reattached only after both selections are settled.
            m_activeLoadcaseList.SelectedIndexChanged += activeLoadcaseSelectionChanged;
            m_activeAnalysisList.SelectedIndexChanged += activeAnalysisSelectionChanged;

            bool previewLoads = m_chkPreviewLoads.value;
            bool previewSupports = m_chkPreviewSupports.value;
            bool previewSections = m_chkPreviewSections.value;
            
            // An empty selection is stored as null, so the next solve falls back to the first
            // item.
            m_lastActiveAnalysis = string.IsNullOrEmpty(m_activeAnalysisList.selectedItem) ? null : m_activeAnalysisList.selectedItem;
            m_lastActiveLoadcase = string.IsNullOrEmpty(m_activeLoadcaseList.selectedItem) ? null : m_activeLoadcaseList.selectedItem;
            double loadscale = m_valueSlider.value;

            // Only the loadcase name reaches the preview; the analysis choice acts only through
            // which loadcases are listed.
            ModelPreviewGoo modelPreview = new ModelPreviewGoo(modelGoo, loadscale, m_lastActiveLoadcase, previewLoads, previewSupports, previewSections);

            DA.SetData(0, modelPreview);

            // Messages produced while building the preview are raised on this component at their
            // own levels.
            if (modelPreview.previewMessages.Count > 0)
            {
                foreach (var (level, message) in modelPreview.previewMessages)
                {
                    AddRuntimeMessage(level, message);
                }
            }
            // Reached only after the output was set, which lets AfterSolveInstance enable the
            // dropdowns.
            m_lastSolutionSuccessful = true;
            
        }

        #region serialising component specific data

        public override bool Write(GH_IWriter writer)
        {
            // Saves the current selections; Read puts them into the m_last fields, which
            // SolveInstance applies when it rebuilds the lists.
            writer.SetString(STORED_ANALYSIS, m_activeAnalysisList.selectedItem);
            writer.SetString(STORED_LOADCASE, m_activeLoadcaseList.selectedItem);

            writer.SetBoolean(STORED_PREVIEW_LOADS, m_chkPreviewLoads.value);
            writer.SetBoolean(STORED_PREVIEW_SUPPORTS, m_chkPreviewSupports.value);
            writer.SetBoolean(STORED_PREVIEW_SECTIONS, m_chkPreviewSections.value);

            writer.SetDouble(STORED_SCALE, m_valueSlider.value);

            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // Pausing undo recording keeps the values restored from the file from becoming undo
            // steps.
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);

            try
            {
                m_lastActiveAnalysis = reader.GetString(STORED_ANALYSIS);
                m_lastActiveLoadcase = reader.GetString(STORED_LOADCASE);

                m_chkPreviewLoads.value = reader.GetBoolean(STORED_PREVIEW_LOADS);
                m_chkPreviewSupports.value = reader.GetBoolean(STORED_PREVIEW_SUPPORTS);

                // We check whether the section state is stored because we added Section preview in a new release
                if (reader.ItemExists(STORED_PREVIEW_SECTIONS))
                {
                    // Without the existence check, a missing key would throw into the empty catch
                    // and skip reading the scale below.
                    m_chkPreviewSections.value = reader.GetBoolean(STORED_PREVIEW_SECTIONS);
                }

                // An exception in any read above skips the reads after it and leaves those
                // controls at their current values.
                m_valueSlider.value = reader.GetDouble(STORED_SCALE);
            }
            catch { }

            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);

            return base.Read(reader);
        }
        #endregion

        #region custom component layout
        public override void CreateAttributes()
        {
            // The row indices used by addControl below (0 to 7) follow the order in which rows are
            // added, so inserting a row means shifting every later index.
            m_attributes = new CustomControlsAttributes(this);

            // Title/group label
            attributes.layoutControl.addRow(1);

            CustomLabelControl title = CustomLabelControl.getStandardTitleLabel("lblAssignments", "Assignments");
            title.tooltip = new CustomControlTooltip("Assignment preview menu", "Settings for the preview of load and support assignments.");

            attributes.layoutControl.addControl(0, 0, title, TableLayoutJustify.Center);

            // Preview loads
            attributes.layoutControl.addRow(2, new double[] { 4f, 1f });

            CustomLabelControl lblLoads = new CustomLabelControl("lblLoads", 120, 20, "Loads")
            {
                fillParent = true
            };
            lblLoads.horizontalAlign = StringAlignment.Near;
            CustomControlTooltip tooltipLoads = new CustomControlTooltip("Preview loads checkbox", "Enables/disables load preview altogether.");
            lblLoads.tooltip = tooltipLoads;

            m_chkPreviewLoads = new CustomCheckboxControl("chkPreviewLoads");
            m_chkPreviewLoads.tooltip = tooltipLoads;

            attributes.layoutControl.addControl(1, 0, lblLoads, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(1, 1, m_chkPreviewLoads, TableLayoutJustify.Right);

            // The default is set before the handler is attached, so initialising it does not
            // trigger a solution; the supports and sections checkboxes follow the same order.
            m_chkPreviewLoads.value = true;
            m_chkPreviewLoads.ValueChanged += optionsChanged;

            // Preview supports
            attributes.layoutControl.addRow(2, new double[] { 4f, 1f });

            CustomLabelControl lblSupports = new CustomLabelControl("lblSupports", 120, 20, "Supports")
            {
                fillParent = true
            };

            lblSupports.horizontalAlign = StringAlignment.Near;
            // The variable is reused, so each label and checkbox pair shares one tooltip object.
            tooltipLoads = new CustomControlTooltip("Preview supports checkbox", "Enables/disables support preview altogether.");
            lblSupports.tooltip = tooltipLoads;

            m_chkPreviewSupports = new CustomCheckboxControl("chkPreviewSupports");
            m_chkPreviewSupports.tooltip = tooltipLoads;

            attributes.layoutControl.addControl(2, 0, lblSupports, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(2, 1, m_chkPreviewSupports, TableLayoutJustify.Right);

            m_chkPreviewSupports.value = true;
            m_chkPreviewSupports.ValueChanged += optionsChanged;

            // Preview sections
            attributes.layoutControl.addRow(2, new double[] { 4f, 1f });

            CustomLabelControl lblSections = new CustomLabelControl("lblSections", 120, 20, "Sections")
            {
                fillParent = true
            };

            lblSections.horizontalAlign = StringAlignment.Near;
            tooltipLoads = new CustomControlTooltip("Preview sections checkbox", "Enables/disables section preview altogether.");
            lblSections.tooltip = tooltipLoads;

            m_chkPreviewSections = new CustomCheckboxControl("chkPreviewSections");
            m_chkPreviewSections.tooltip = tooltipLoads;

            attributes.layoutControl.addControl(3, 0, lblSections, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(3, 1, m_chkPreviewSections, TableLayoutJustify.Right);

            m_chkPreviewSections.value = true;
            m_chkPreviewSections.ValueChanged += optionsChanged;

            // Scale
            attributes.layoutControl.addRow(1);

            m_valueSlider = new CustomValueSliderControl("slider1", 120, 20)
            {
                fillParent = true
            };
            m_valueSlider.tooltip = new CustomControlTooltip("Scale slider", "Sets the scale for the preview of loads and supports.");
            m_valueSlider.ValueChanged += optionsChanged;
            // The scale starts at 1 within a range of 0 to 3 and is passed to the preview goo as
            // loadscale.
            m_valueSlider.value = 1;
            m_valueSlider.min = 0;
            m_valueSlider.max = 3;
            attributes.layoutControl.addControl(4, 0, m_valueSlider, TableLayoutJustify.Center);

            // View title/group label
            attributes.layoutControl.addRow(1);

            CustomLabelControl titleLoadcase = CustomLabelControl.getStandardTitleLabel("lblLoadcase", "Active loadcase");
            titleLoadcase.tooltip = new CustomControlTooltip("Active loadcase menu", "Allows the selection of the active analysis and loadcase.");

            attributes.layoutControl.addControl(5, 0, titleLoadcase, TableLayoutJustify.Center);

            // Analysis selection
            attributes.layoutControl.addRow(1);

            // Both dropdowns start empty; SolveInstance fills them once a model arrives.
            m_activeAnalysisList = new CustomDropdownListControl("cboAnalysis")
            {
                fillParent = true
            };
            m_activeAnalysisList.tooltip = new CustomControlTooltip("Active analysis droplist", "Select the active analysis for the preview of loads and supports.");
            attributes.layoutControl.addControl(6, 0, m_activeAnalysisList, TableLayoutJustify.Center);

            // Loadcase selection
            attributes.layoutControl.addRow(1);

            m_activeLoadcaseList = new CustomDropdownListControl("cboLoadcase")
            {
                fillParent = true
            };
            m_activeLoadcaseList.tooltip = new CustomControlTooltip("Active loadcase droplist", "Select the active loadcase for the preview of loads and supports.");
            attributes.layoutControl.addControl(7, 0, m_activeLoadcaseList, TableLayoutJustify.Center);

            // Undo recording starts only after every control is built and initialised.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        private void activeAnalysisSelectionChanged(Object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            // Records the choice so that the next solve, which rebuilds the list, can reselect it;
            // a new analysis also leads to a refilled loadcase list.
            m_lastActiveAnalysis = m_activeAnalysisList.selectedItem;
            optionsChanged(sender, e);
        }

        private void activeLoadcaseSelectionChanged(Object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            // Records the choice so that the rebuilt loadcase list reselects it on the next solve.
            m_lastActiveLoadcase = m_activeLoadcaseList.selectedItem;
            optionsChanged(sender, e);
        }

        private void optionsChanged(Object sender, EventArgs e)
        {
            // Every control change reruns the component, so the preview output always matches the
            // face controls.
            Common.Extensions.forceSolution(this);
        }

        #endregion
    }
}
