/*
 * Converts a LORVILOR model input into LPI script text. For each valid model it shows that text,
 * trimmed, on the Output, and when Run turns on it writes the text to disk. In LVB mode the text
 * is saved directly as an .lvb script. In model mode it is saved as a temporary script that an
 * external LORVILOR process runs to save an .mdl. SolveInstance reads the mode from the two radio
 * controls built in CreateAttributes and resolves the target path from the Filename input, the
 * last export filename or a save dialog before calling exportToFile. A cancel on the shared
 * progress window sets m_forceStop, which blocks further exports until Run is toggled from false
 * to true; mode, last directory and last filename are persisted through Write and Read.
 */
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;
using Rhino.FileIO;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Help = pelrora.Common.Helpers;
using Ext = pelrora.Common.Extensions;

using BIMExport.Common;
using BIMExport.LPIModelObjects;
using BIMExport.LPIWrite;
using BIMExport.UI;
using static BIMExport.Common.ExportSettings;
using SWF = System.Windows.Forms;
using SWM = System.Windows.Media;
using SWS = System.Windows;
using SDT = System.Drawing;

namespace pelrora.Components
{
    public class ExportComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Export";
        /// <summary>
        /// Keys under which Write stores, and Read restores, the export mode, last browsed
        /// directory and last export filename.
        /// </summary>
        private readonly string STORED_EXPORT_MODE = "Stored_Mode";
        private readonly string STORED_LAST_DIR = "Stored_LastBrowsedDirectory";
        private readonly string STORED_LAST_FILENAME = "Stored_LastExportFilename";
        /// <summary>
        /// True on this radio means model mode. SolveInstance, Write, browseForFilename,
        /// getSaveFilename and exportToFile all read it, so CreateAttributes must have created it
        /// first.
        /// </summary>
        private CustomRadioControl m_radioModel;
        private CustomRadioControl m_radioLvb;
        /// <summary>
        /// Filled from the Prepend and Append inputs on each solution and consumed by exportToFile,
        /// which passes them to the writer around the generated script.
        /// </summary>
        private string m_prependedScript;
        private string m_appendedScript;
        /// <summary>
        /// Set only when the save dialog returns OK, and used as that dialog's starting folder on
        /// later browses.
        /// </summary>
        private string m_lastBrowsedDirectory;
        /// <summary>
        /// Reused by SolveInstance when the Filename input is empty, as long as that file still
        /// exists on disk, so repeated runs overwrite the same export without prompting.
        /// </summary>
        private string m_lastExportFilename;
        /// <summary>
        /// Set by a progress-window cancel or by adding the component to a disabled document. While
        /// set, no export runs until Run rises from false to true.
        /// </summary>
        private bool m_forceStop = false;
        /// <summary>
        /// Run value from the previous solution, kept so that only a false-to-true change counts as
        /// a fresh start.
        /// </summary>
        private bool m_lastRun = false;

        public ExportComponent() : base(COMPONENT_LONG_NAME, "Exp", "Export a LORVILOR model within the Grasshopper script either to a model file or LVB script.", "LORVILOR", "5.Model")
        { }

        #region UI Component overrides
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon => Resources.linktolusas;

        public override Guid ComponentGuid => new Guid("a3930d46-5dfb-4143-947e-1167e34e638a");

        public override string pdfDestinationName => "nd_export";

        /// <summary>
        /// If the document is disabled when the component is added, exports stay blocked, so a Run
        /// input that is already true does not export on the next solve; a Run toggle clears this.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            if (Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
            }
            if (!document.Enabled)
                m_forceStop = true;

            base.AddedToDocument(document);
        }

        /// <summary>
        /// Releases the custom layout control created in CreateAttributes before the component
        /// leaves the document.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }
        #endregion

        #region Inputs and outputs
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            string modelInputDescription = ComponentTooltips.buildInputParameterTooltipDescription("LORVILOR model to link with LORVILOR.", false, ModelComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new ModelParameter(), "Model", "Mdl", modelInputDescription, GH_ParamAccess.item);
            pManager.AddTextParameter("Prepend", "Pre", "Supply raw LPI script text to prepend to the link script.", GH_ParamAccess.item);
            pManager.AddTextParameter("Append", "App", "Supply raw LPI script text to append to the link script.", GH_ParamAccess.item);
            pManager.AddTextParameter("Filename", "File", "Specify a full path and filename for the exported file. If unspecified, a file browse dialog will be shown.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Run", "Run", "When enabled, the model will be exported to a file with every solution of this component. Note that if a Button component is used to drive this parameter, any error messages that appear during the solution will be lost.", GH_ParamAccess.item, false);

            // Only the Model input is required; Run defaults to false, so nothing is written until
            // it is turned on.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Output", "Out", "Export script output.", GH_ParamAccess.item);
        }
        #endregion

        #region Solve access method
        /// <summary>
        /// Export happens only when a model is supplied, Run is true, no forced stop is pending,
        /// and in model mode a LORVILOR installation is found. The preview output is set for every
        /// valid model, regardless of Run.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            ModelGoo modelGoo = null;
            if (DA.GetData(0, ref modelGoo))
            {
                // Reset before reading, so an unconnected Prepend or Append input does not keep
                // text from the previous solution.
                m_prependedScript = null;
                m_appendedScript = null;
                string filenameInput = null;
                DA.GetData(1, ref m_prependedScript);
                DA.GetData(2, ref m_appendedScript);
                DA.GetData(3, ref filenameInput);

                if (modelGoo == null || modelGoo.Value == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid model specified.");
                }
                else
                {
                    ExportMode exportMode = m_radioModel.value ? ExportMode.Model : ExportMode.Script;
                    // The preview is cut at 60000 characters because large models can make very
                    // long script text; the full text is only written by an export.
                    string scriptOutput = Help.getTrimmedComponentTextualOutput(getLpiScriptForPreview(modelGoo.Value.lpiModelData), "Output was trimmed due to its large size. Use the LVB output option to save the file directly to the disk.", 60000);
                    DA.SetData(0, scriptOutput);

                    bool run = false;
                    DA.GetData(4, ref run);
                    // A rising edge clears a forced stop. A previous Run of false and a current
                    // Run of true gives true. Two true solutions in a row give false, so a
                    // cancelled export is not restarted until Run is switched off and on again.
                    bool forceStartExport = (run && !m_lastRun);
                    m_lastRun = run;

                    if (m_forceStop && forceStartExport)
                    {
                        m_forceStop = false;
                    }

                    if (m_forceStop)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Component was forcefully disabled from running. Toggle the run state to reset it.");
                    }
                    else if (!run)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Component is disabled from automatically running a solution.");
                    }
                    else if (exportMode == ExportMode.Model && !LorvilorInstallation.existsValidInstalledLORVILORPath())
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not locate a valid LORVILOR installation.");
                    }
                    else
                    {
                        string filepath = filenameInput;
                        bool hasFilepath = true;
                        // Path order is the Filename input first, then the last export file if it
                        // exists, then a save dialog. Cancelling the dialog leaves hasFilepath
                        // false, so nothing is exported.
                        if (string.IsNullOrEmpty(filenameInput))
                        {
                            if (!string.IsNullOrEmpty(m_lastExportFilename) && System.IO.File.Exists(m_lastExportFilename))
                            {
                                filepath = m_lastExportFilename;
                            }
                            else
                            {
                                hasFilepath = browseForFilename(out filepath) == DialogResult.OK;
                            }
                        }

                        if (hasFilepath)
                        {
                            // The handler is attached only for this export. It is detached, and
                            // the window closed, at the end of every solution, whichever branch
                            // was taken.
                            OperationProgressWindow.CancelClicked += progressWindowCancelled;
                            OperationProgressWindow.showThreaded(new ExternalApplicationWindow(Instances.DocumentEditor.Handle), true, true, true);
                            string exportModeDescription = exportMode == ExportMode.Model ? "model" : "LVB script";
                            OperationProgressWindow.setMessage(this, $"Exporting {exportModeDescription} file");

                            // exportToFile runs synchronously and does not check m_forceStop. A
                            // cancel during the export only sets the flag, and the flag is
                            // reported here once the export returns.
                            exportToFile(filepath, modelGoo.Value.lpiModelData, exportMode);

                            if (m_forceStop)
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Component was forcefully disabled from running. Toggle the run state to reset it.");
                            }
                        }
                    }
                }
            }

            OperationProgressWindow.CancelClicked -= progressWindowCancelled;
            OperationProgressWindow.close();
        }

        /// <summary>
        /// Runs when the progress window's cancel is clicked. It only updates the message and sets
        /// the stop flag, which SolveInstance checks after the export and on later solutions.
        /// </summary>
        private void progressWindowCancelled(object sender, SWS.RoutedEventArgs e)
        {
            OperationProgressWindow.setMessage(this, "Cancelling");
            
            m_forceStop = true;
        }

        #endregion

        #region Serialization and duplication
        /// <summary>
        /// The mode is stored as the integer value of ExportMode, read from the model radio, so it
        /// round-trips through Read's cast.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            ExportMode exportMode = m_radioModel.value ? ExportMode.Model : ExportMode.Script;
            writer.SetInt32(STORED_EXPORT_MODE, (int)exportMode);
            writer.SetString(STORED_LAST_DIR, m_lastBrowsedDirectory);
            writer.SetString(STORED_LAST_FILENAME, m_lastExportFilename);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // Undo recording is paused so that restoring the radio state from a file is not
            // recorded as a user action. If any read throws, the catch swallows it and the fields
            // not yet read keep their current values.
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);
            try
            {
                ExportMode exportMode = (ExportMode)reader.GetInt32(STORED_EXPORT_MODE);
                m_lastBrowsedDirectory = reader.GetString(STORED_LAST_DIR);
                m_lastExportFilename = reader.GetString(STORED_LAST_FILENAME);
                updateControls(exportMode);
            }
            catch
            {
            }
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
            return base.Read(reader);
        }

        /// <summary>
        /// Selects the radio that matches the restored mode; any mode other than Model selects LVB.
        /// </summary>
        private void updateControls(ExportMode mode)
        {
            if (mode == ExportMode.Model)
                m_radioModel.value = true;
            else
                m_radioLvb.value = true;
        }
        #endregion

        #region Custom UI
        /// <summary>
        /// Builds the three-row layout: a centred title, then a label and radio for Model, then a
        /// label and radio for LVB. Model is selected by default.
        /// </summary>
        override public void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);
            attributes.layoutControl.addRow(1);

            CustomLabelControl lblModeTitle = CustomLabelControl.getStandardTitleLabel("lblMode", "Export mode");
            lblModeTitle.tooltip = new CustomControlTooltip("Mode menu", "Export mode settings.");
            attributes.layoutControl.addControl(0, 0, lblModeTitle, TableLayoutJustify.Center);

            attributes.layoutControl.addRow(2, 3, 1);
            CustomLabelControl lblModel = new CustomLabelControl("lblModel", 80, 20, "Model")
            {
                fillParent = true
            };
            lblModel.horizontalAlign = SDT.StringAlignment.Near;
            CustomControlTooltip radioModelTooltip = new CustomControlTooltip("Model radio button", "Select to export a model file.");
            lblModel.tooltip = radioModelTooltip;
            m_radioModel = new CustomRadioControl("optModel");
            m_radioModel.tooltip = radioModelTooltip;
            attributes.layoutControl.addControl(1, 0, lblModel, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(1, 1, m_radioModel, TableLayoutJustify.Right);
            m_radioModel.value = true;

            attributes.layoutControl.addRow(2, 3, 1);
            CustomLabelControl lblLvb = new CustomLabelControl("lblLVB", 80, 20, "LVB")
            {
                fillParent = true
            };
            lblLvb.horizontalAlign = SDT.StringAlignment.Near;
            CustomControlTooltip radioLvbTooltip = new CustomControlTooltip("Lvb radio button", "Select to export a LORVILOR script which can be run to create the model.");
            lblLvb.tooltip = radioLvbTooltip;
            m_radioLvb = new CustomRadioControl("optLvb");
            m_radioLvb.tooltip = radioLvbTooltip;
            attributes.layoutControl.addControl(2, 0, lblLvb, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(2, 1, m_radioLvb, TableLayoutJustify.Right);

            // Both radios share one handler. It forces a solution only for the radio that became
            // selected, so switching mode triggers one re-solve with the new mode.
            m_radioModel.ValueChanged += exportModeChanged;
            m_radioLvb.ValueChanged += exportModeChanged;

            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        private void exportModeChanged(object sender, RadioValueChangedEventArgs e)
        {
            if (e.value)
                Ext.forceSolution(this);
        }
        #endregion

        /// <summary>
        /// The dialog filter follows the current mode. The starting folder is the last browsed
        /// directory, or failing that the folder of the saved Grasshopper document. Only a
        /// confirmed, non-empty choice updates the remembered directory and filename; otherwise
        /// filename stays null.
        /// </summary>
        private DialogResult browseForFilename(out string filename)
        {
            filename = null;
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = m_radioModel.value ? "Model files|*.mdl" : "Script files|*.lvb";
            dlg.Title = "Export LORVILOR file";
            string scriptFilename = Instances.ActiveDocument.FilePath;
            string dir = m_lastBrowsedDirectory;
            if (string.IsNullOrEmpty(dir) && !string.IsNullOrEmpty(scriptFilename))
            {
                dir = System.IO.Path.GetDirectoryName(scriptFilename);
            }
            if (!string.IsNullOrEmpty(dir))
            {
                dlg.InitialDirectory = dir;
            }
            string suggestedFilename = getSaveFilename();
            dlg.FileName = suggestedFilename;
            DialogResult result = dlg.ShowDialog();
            if (result == DialogResult.OK && !string.IsNullOrEmpty(dlg.FileName))
            {
                m_lastBrowsedDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
                m_lastExportFilename = dlg.FileName;
                filename = dlg.FileName;
            }
            return result;
        }

        /// <summary>
        /// Suggests a name by swapping the extension to match the mode. With no previous export and
        /// a document saved as beam.gh, model mode suggests beam.mdl. An unsaved document gives
        /// lorvilor_grasshopper_model.lvb. A previous export path keeps its folder and only changes
        /// extension.
        /// </summary>
        private string getSaveFilename()
        {
            string ext = m_radioModel.value ? "mdl" : "lvb";
            string scriptFilename = Instances.ActiveDocument?.FilePath;
            return System.IO.Path.ChangeExtension(string.IsNullOrEmpty(m_lastExportFilename) ? (string.IsNullOrEmpty(scriptFilename) ? "lorvilor_grasshopper_model" : System.IO.Path.GetFileNameWithoutExtension(scriptFilename)) : m_lastExportFilename, ext);
        }

        /// <summary>
        /// In LVB mode the script goes straight to filepath. In model mode the writer is set up for
        /// a new model at filepath, db.save is appended, and the script is written to a temp .lvb
        /// named from this instance's GUID. LORVILOR then runs that temp script. The writer
        /// settings follow the radio and the branches follow exportMode; SolveInstance derives both
        /// from the same radio.
        /// </summary>
        private void exportToFile(string filepath, LPIModelData modelData, ExportMode exportMode)
        {
            LPIWriter writer = new LPIWriter(m_radioModel.value ? LPIWriterSettings.getDefaultNewModelSettings(filepath) : LPIWriterSettings.getDefaultOnlyLvbSettings(System.IO.Path.GetFileNameWithoutExtension(filepath)));
            string lpiText = writer.getLPIForModel(modelData, m_prependedScript, m_appendedScript);
            if (exportMode == ExportMode.Model)
            {
                // When exporting as a model, append the command that saves the file as an mdl
                lpiText += "\r\ncall db.save()";
            }
            GH_Canvas canvas = Instances.ActiveCanvas;

            // Model mode writes to a temp file, not to the user's path, because that path is where
            // the .mdl itself will be saved by the script.
            string scriptFilepath = m_radioModel.value ? TempFileManager.getTempFilename(Ext.toFlattenedString(InstanceGuid), "lvb") : filepath;
            if (writer.writeLPIToFile(lpiText, scriptFilepath))
            {
                if (exportMode == ExportMode.Model)
                {
                    // When exporting as a model, run the LORVILOR lvb script
                    try
                    {
                        canvas.Cursor = Cursors.WaitCursor;
                        Process lorvilorProcess = null;
                        try
                        {
                            // Runs LORVILOR headless and non-interactive, with its working
                            // directory set to the target file's folder, so the db.save call in
                            // the script lands the model there.
                            lorvilorProcess = LorvilorInstallation.tryRunLatestLorvilorM($"run=\"{scriptFilepath}\" FEACWD=\"{System.IO.Path.GetDirectoryName(filepath)}\" INTERACT=NO VISIBLE=NO SKIPSCRIPTS=TRUE");
                        }
                        catch
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not run LORVILOR executable. Please make sure LORVILOR is installed and try again.");
                            canvas.Cursor = Cursors.Default;
                            return;
                        }
                        // Waits at most 180000 ms (3 × 60 × 1000). The return value is not
                        // checked, so the component carries on after the wait whether or not the
                        // process has exited.
                        lorvilorProcess.WaitForExit(3 * 60 * 1000); // 3 minutes timeout
                        canvas.Cursor = Cursors.Default;
                    }
                    catch
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not export file.");
                    }
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not export file.");
            }
            // Restores the cursor on every path that does not return early; the early return after
            // a failed launch resets it itself.
            canvas.Cursor = Cursors.Default;
        }

        /// <summary>
        /// The preview uses LVB-only settings with no name and no prepend or append text, so the
        /// Output shows only the model's own script, without the user's text or the db.save line.
        /// </summary>
        private string getLpiScriptForPreview(LPIModelData lpiModelData)
        {
            LPIWriter writer = new LPIWriter(LPIWriterSettings.getDefaultOnlyLvbSettings(null));
            return writer.getLPIForModel(lpiModelData, null, null);
        }
    }
}
