/*
 * Turns a model goo, plus optional prepend and append script text, into an LPI script preview on
 * every solve, and trims that preview to a fixed character limit. Each solve also caches the model
 * data and the script text in fields. The Link button handler reads only those cached fields, so
 * an export uses the inputs from the last solve, and nothing happens before the first successful
 * solve. On click, a save dialog picks a path. In LVB mode the script is written to that path. In
 * Model mode it is written to a temporary file, and the application is started with that file. The
 * mode, the last directory and the last filename are persisted through Write and Read.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using BIMExport;
using Grasshopper;
using System.IO;
using BIMExport.Common;
using System.Windows.Forms;
using static pelrora.CustomControls.UndoRedo.CustomControlUndo;
using BIMExport.ModellerLink;
using BIMExport.LPIWrite;
using static pelrora.CustomControls.CustomControlGraphics;
using static pelrora.Common.Extensions;
using Grasshopper.GUI;
using BIMExport.LPIModelObjects;
using pelrora.CustomControls;
using pelrora.Goos;
using pelrora.Parameters;

namespace pelrora.Components
{
    [Obsolete]
    public class LinkComponent_OBSOLETE1002 : GH_Component
    {
        #region fields

        public static readonly string COMPONENT_LONG_NAME = "Link to LORVILOR";

        /// <summary>
        /// Assigned to the writer settings as encryptionMagicNumber on every export, whichever mode
        /// is selected.
        /// </summary>
        public const uint ENCRYPTED_SCRIPT_FILE_HEADER = 0xE6E4CB9A;

        CustomButtonControl m_linkButton;
        CustomRadioControl m_radioModel;
        CustomRadioControl m_radioLvb;

        /// <summary>
        /// Cached by SolveInstance for use by exportToFile when the button is clicked.
        /// </summary>
        LPIModelData m_lpiModelData;
        string m_prependedScript;
        string m_appendedScript;

        /// <summary>
        /// Remembered between button clicks and saved with the document so the dialog reopens in
        /// the same place with the same name.
        /// </summary>
        string m_lastBrowsedDirectory;
        string m_lastExportFilename;

        readonly string STORED_MODE_IS_MODEL = "Stored_ModeIsModel";
        readonly string STORED_LAST_DIR = "Stored_LastBrowsedDirectory";
        readonly string STORED_LAST_FILENAME = "Stored_LastExportFilename";
        #endregion

        #region constructors

        public LinkComponent_OBSOLETE1002() : base(
            COMPONENT_LONG_NAME,
            "Link",
            "Link a LORVILOR model within the Grasshopper script with LORVILOR either by creating a model or a LVB script.",
            "LORVILOR",
            "5.Model")
        { }

        #endregion
        #region properties

        CustomControlsAttributes attributes => m_attributes as CustomControlsAttributes;

        #endregion
        #region GH_Component overrides

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override Bitmap Icon => Properties.Resources.linktolusas;

        public override Guid ComponentGuid => new Guid("{1942ADFD-E0DE-4FBC-9D8F-C7B602102579}");

        public override void AddedToDocument(GH_Document document)
        {
            if (Instances.ActiveCanvas != null) CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            var modelInputTooltip = ComponentTooltips.buildInputParameterTooltipDescription("LORVILOR model to link with LORVILOR.", false, ModelComponent.COMPONENT_LONG_NAME);

            pManager.AddParameter(new ModelParameter(), "Model", "Mdl", modelInputTooltip, GH_ParamAccess.item);
            pManager.AddTextParameter("Prepend", "Pre", "Supply raw LPI script text to prepend to the link script.", GH_ParamAccess.item);
            pManager.AddTextParameter("Append", "App", "Supply raw LPI script text to append to the link script.", GH_ParamAccess.item);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Output", "Out", "Export script output.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            ModelGoo model = null;

            if (!DA.GetData(0, ref model)) return;

            // Reset before reading, because GetData leaves the variable unchanged when nothing is
            // wired. Without this, text from an earlier solve would leak into later exports.
            m_prependedScript = null;
            m_appendedScript = null;
            DA.GetData(1, ref m_prependedScript);
            DA.GetData(2, ref m_appendedScript);

            if (model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid model specified.");
                return;
            }

            this.m_lpiModelData = model.Value.lpiModelData;

            // The preview uses default LVB-only settings and no prepend or append text, so it can
            // differ from the file produced at export.
            var lpiScriptForPreview = getLpiScriptForPreview(model.Value.lpiModelData);

            var previewOutputTrimWarning = "...\r\nOutput was trimmed due to its large size. Use the LVB output option to save the file directly to the disk.";

            const int maxPreviewLength = 60000;

            // Leaves room for the warning, so truncated text plus warning totals exactly
            // maxPreviewLength characters. A script whose length equals previewTextLimit is output
            // unchanged.
            var previewTextLimit = maxPreviewLength - previewOutputTrimWarning.Length;

            if (lpiScriptForPreview.Length > previewTextLimit)
            {
                var truncatedLpiScriptForPreview = lpiScriptForPreview.Substring(0, previewTextLimit);

                DA.SetData(0, truncatedLpiScriptForPreview + previewOutputTrimWarning);
            }
            else
            {
                DA.SetData(0, lpiScriptForPreview);
            }
        }

        #endregion
        #region serialisation

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean(STORED_MODE_IS_MODEL, m_radioModel.value);
            writer.SetString(STORED_LAST_DIR, m_lastBrowsedDirectory);
            writer.SetString(STORED_LAST_FILENAME, m_lastExportFilename);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            startRecordingUndoActions(attributes.layoutControl);
            try
            {
                var readModeIsModel = reader.GetBoolean(STORED_MODE_IS_MODEL);

                m_lastBrowsedDirectory = reader.GetString(STORED_LAST_DIR);
                m_lastExportFilename = reader.GetString(STORED_LAST_FILENAME);

                updateControls(readModeIsModel);

            }
            catch { }

            startRecordingUndoActions(attributes.layoutControl);
            return base.Read(reader);
        }
        /// <summary>
        /// Only the selected radio has its value set to true here. This method does not clear the
        /// other one.
        /// </summary>
        private void updateControls(bool modeIsModel)
        {
            if (modeIsModel)
            {
                m_radioModel.value = true;
                return;
            }

            m_radioLvb.value = true;
        }
        #endregion

        #region component custom attributes

        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);

            // Rows are added top to bottom and addressed by index: row 0 is the title, rows 1 and
            // 2 are the Model and LVB choices, and row 3 is the button.
            attributes.layoutControl.addRow(1);

            var lblMode = CustomLabelControl.getStandardTitleLabel("lblMode", "Link mode");
            lblMode.tooltip = new CustomControlTooltip("Mode menu", "Link mode settings.");

            attributes.layoutControl.addControl(0, 0, lblMode, TableLayoutJustify.Center);

            attributes.layoutControl.addRow(2, 3, 1);

            var lblModel = new CustomLabelControl("lblModel", 80, 20, "Model")
            {
                fillParent = true,
            };

            lblModel.horizontalAlign = StringAlignment.Near;
            lblModel.tooltip = new CustomControlTooltip("Model radio button", "Select to launch LORVILOR and automatically create the model.");

            m_radioModel = new CustomRadioControl("optModel");
            m_radioModel.tooltip = new CustomControlTooltip("Model radio button", "Select to launch LORVILOR and automatically create the model.");

            attributes.layoutControl.addControl(1, 0, lblModel, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(1, 1, m_radioModel, TableLayoutJustify.Right);

            // Model mode is the default until a stored value is read.
            m_radioModel.value = true;

            attributes.layoutControl.addRow(2, 3, 1);

            var lblLVB = new CustomLabelControl("lblLVB", 80, 20, "Only LVB")
            {
                fillParent = true,
            };

            lblLVB.horizontalAlign = StringAlignment.Near;
            lblLVB.tooltip = new CustomControlTooltip("Lvb radio button", "Select to create a LORVILOR script which can be run to create the model.");

            m_radioLvb = new CustomRadioControl("optLvb");
            m_radioLvb.tooltip = new CustomControlTooltip("Lvb radio button", "Select to create a LORVILOR script which can be run to create the model.");

            attributes.layoutControl.addControl(2, 0, lblLVB, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(2, 1, m_radioLvb, TableLayoutJustify.Right);

            attributes.layoutControl.addRow(1);

            m_linkButton = new CustomButtonControl("btnLink", 20, 20)
            {
                fillParent = true,
            };

            m_linkButton.text = "Link";
            m_linkButton.tooltip = new CustomControlTooltip("Link button", "Click to select a file location to initiate the link with LORVILOR.");
            // Export happens only on this click, never during a solve.
            m_linkButton.Clicked += linkButtonClicked;

            attributes.layoutControl.addControl(3, 0, m_linkButton, TableLayoutJustify.Center);

            startRecordingUndoActions(attributes.layoutControl);
        }

        private void linkButtonClicked(object sender, GH_CanvasMouseEvent e)
        {
            // Without a prior successful solve there is no model data, so the click does nothing.
            if (m_lpiModelData == null) return;

            // An installation is required only in Model mode, because that path launches the
            // application. LVB mode only writes a file.
            if (m_radioModel.value && !LorvilorInstallation.existsValidInstalledLORVILORPath())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not locate a valid LORVILOR installation.");
                return;
            }

            var saveDialog = new SaveFileDialog();

            saveDialog.Filter = m_radioModel.value ? "Model files|*.mdl" : "Script files|*.lvb";
            saveDialog.Title = "Link to LORVILOR";

            var activeDocFilepath = Instances.ActiveDocument.FilePath;

            var initialDirFullname = m_lastBrowsedDirectory;

            // Initial directory precedence: the last browsed directory, then the saved document's
            // folder, then the dialog's own default.
            if (string.IsNullOrEmpty(initialDirFullname) && !string.IsNullOrEmpty(activeDocFilepath))
            {
                initialDirFullname = Path.GetDirectoryName(activeDocFilepath);
            }

            if (!string.IsNullOrEmpty(initialDirFullname))
                saveDialog.InitialDirectory = initialDirFullname;

            var suggestedFilename = getSaveFilename();

            saveDialog.FileName = suggestedFilename;

            // The chosen directory and filename are stored only when the dialog is confirmed with
            // a name.
            if (saveDialog.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(saveDialog.FileName))
            {
                //set file location and store for next time
                m_lastBrowsedDirectory = Path.GetDirectoryName(saveDialog.FileName);
                m_lastExportFilename = Path.GetFileName(saveDialog.FileName);
                exportToFile(saveDialog.FileName);
            }
        }

        /// <summary>
        /// Picks the last export filename, then the document's name without its extension, then a
        /// fixed default, and forces the extension to match the mode. For example, a stored
        /// "tower.mdl" in LVB mode becomes "tower.lvb".
        /// </summary>
        private string getSaveFilename()
        {
            var extension = m_radioModel.value ? "mdl" : "lvb";
            var activeFilepath = Instances.ActiveDocument?.FilePath;
            var suggestedFilename = string.IsNullOrEmpty(m_lastExportFilename) ?
                string.IsNullOrEmpty(activeFilepath) ? $"lorvilor_grasshopper_model" : Path.GetFileNameWithoutExtension(activeFilepath) : m_lastExportFilename;

            return Path.ChangeExtension(suggestedFilename, extension);
        }

        private void exportToFile(string filepath)
        {
            var exportMode = m_radioModel.value ? ExportSettings.ExportMode.CreateModel : ExportSettings.ExportMode.OnlyCreateLVB;

            // In Model mode the script goes to a temporary "elvb" file named from this instance's
            // GUID, and the chosen path reaches the writer only through ExportSettings. In LVB
            // mode the script is written directly to the chosen path.
            string tempScriptFilepath = m_radioModel.value ? TempFileManager.getTempFilename(base.InstanceGuid.toFlattenedString(), "elvb") : filepath;

            // The unit set name comes from the cached model data, so it reflects the model as of
            // the last solve.
            var exportSettings = new ExportSettings(exportMode, filepath, m_lpiModelData.unitSet.LORVILORUnitSetName, m_radioModel.value);
            var lpiWriterSettings = LPIWriterSettings.fromExportSettings(exportSettings);

            lpiWriterSettings.encryptionMagicNumber = ENCRYPTED_SCRIPT_FILE_HEADER;

            var lpiScriptWriter = new LPIWriter(lpiWriterSettings);
            var lpiScript = lpiScriptWriter.getLPIForModel(m_lpiModelData, m_prependedScript, m_appendedScript);

            // The application is launched only when the write succeeds. Otherwise an error is
            // shown instead.
            if (lpiScriptWriter.writeLPIToFile(lpiScript, tempScriptFilepath))
            {
                if (exportMode == ExportSettings.ExportMode.CreateModel)
                {
                    LorvilorInstallation.startLorvilorWithFile(tempScriptFilepath);
                }
            }
            else AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not write script file.");
        }

        private string getLpiScriptForPreview(LPIModelData lpiModelData)
        {
            // A null argument and null prepend/append text give a plain preview script for the
            // SolveInstance output only.
            LPIWriterSettings lpiWriterSettings = LPIWriterSettings.getDefaultOnlyLvbSettings(null);
            lpiWriterSettings.createNewDatabase = false;                                            //these settings will be 
            lpiWriterSettings.checkIfDatabaseExistsAlready = false;                                 //updated at export

            var lpiScriptWriter = new LPIWriter(lpiWriterSettings);
            return lpiScriptWriter.getLPIForModel(lpiModelData, null, null);
        }

        #endregion
    }

}
