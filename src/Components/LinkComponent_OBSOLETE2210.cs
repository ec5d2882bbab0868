/*
 * Runs a Grasshopper component that pushes a script's model into a running LORVILOR modeller
 * instance whenever its Run input is true. SolveInstance checks the Run toggle and a force-stop
 * flag, can launch LORVILOR through dialogs, and waits until exactly one initialised instance can
 * be reached. It then checks attribute names with verifyAttributes and passes the data to
 * ModelUpdater, using writer settings from getSettingsForLink and the whole-model radio choice.
 * The progress window's cancel event sets m_forceStop, which the solve polls between steps. Once
 * that handler is attached, every exit runs through the done label, which detaches it and closes
 * the window. Write and Read persist the last browsed directory, the last file name and the link
 * mode.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Grasshopper;
using System.Threading.Tasks;
using BIMExport.LPIModelObjects;
using BIMExport.ModellerLink;
using BIMExport.Common;
using pelrora.Logging;
using static BIMExport.Logging.Logger;
using BIMExport.LPIWrite;
using System.Windows.Forms;
using BIMExport.UI;

using static pelrora.Components.ComponentTooltips;
using static pelrora.Common.Extensions;
using pelrora.Common;
using pelrora.CustomControls;
using static pelrora.Common.Exceptions;
using pelrora.LiveUpdate;
using System.Windows.Threading;
using pelrora.Parameters;
using System.Drawing;
using pelrora.Goos;
using static pelrora.CustomControls.CustomControlGraphics;
using pelrora.CustomControls.UndoRedo;
using pelrora.DataModels;
using BIMExport.GlobalStaticData;
using BIMExport;
using System.IO;
using GH_IO.Serialization;

namespace pelrora.Components
{
    /// <summary>
    /// Hidden from the component toolbar through Exposure. Keeps its link-mode radio controls, the
    /// remembered dialog paths and a cancel flag across solutions.
    /// </summary>
    public class LinkComponent_OBSOLETE2210 : GH_Component
    {
        /// <summary>
        /// Passed to the base constructor as the component's full name.
        /// </summary>
        public static readonly string COMPONENT_LONG_NAME = "Live link";

        /// <summary>
        /// Keys under which Write stores values in the document archive and Read reads them back.
        /// Renaming a key makes values saved under the old name unreadable.
        /// </summary>
        private const string STORED_LAST_DIR = "Stored_LastBrowsedDirectory";
        private const string STORED_LAST_FILENAME = "Stored_LastExportFilename";
        private const string STORED_LINK_MODE = "Stored_LinkMode";

        /// <summary>
        /// Used to seed the save and open dialogs. Updated after each successful browse in
        /// _browseForFilename and persisted by Write.
        /// </summary>
        private string m_lastBrowsedDirectory;
        private string m_lastExportFilename;

        /// <summary>
        /// Created in CreateAttributes, so they are null until attributes exist. Only
        /// m_updateWholeModel.value is read when solving and saving. Modifications-only is the
        /// default selection.
        /// </summary>
        private CustomRadioControl m_updateWholeModel;
        private CustomRadioControl m_updateOnlyModifiedGroups;

        /// <summary>
        /// Set when the component is added to a disabled (loading) document, or when Cancel is
        /// clicked in the progress window. Cleared only when Run goes from false to true.
        /// </summary>
        private bool m_forceStop;
        /// <summary>
        /// Holds the Run value from the previous solution, and is null before the first one. A null
        /// value never counts as a false-to-true toggle, so a file loaded with Run already true
        /// stays stopped.
        /// </summary>
        private bool? m_lastRun;

        /// <summary>
        /// Becomes true after the first successful connection. From then on, each COM enumeration
        /// wait is 18000 ms instead of 30000 ms.
        /// </summary>
        private bool m_comConnectionEstablished;

        public LinkComponent_OBSOLETE2210() : base(COMPONENT_LONG_NAME, "Link", "Link the Grasshopper script to a live model in an open LORVILOR instance.", "LORVILOR", "5.Model")
        {
        }

        /// <summary>
        /// Null if m_attributes is not a CustomControlsAttributes. Callers here dereference it
        /// without checking.
        /// </summary>
        private CustomControlsAttributes attributes
        {
            get
            {
                return m_attributes as CustomControlsAttributes;
            }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.live_link;
            }
        }

        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("5e928097-fb11-4792-9bfd-3fef806a4680");
            }
        }

        #region Callbacks
        /// <summary>
        /// Sets up the canvas scale factor when a canvas is active, and arms m_forceStop when the
        /// hosting document is disabled during loading.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            if (Instances.ActiveCanvas != null)
            {
                initScaleFactor(Instances.ActiveCanvas);
            }

            if (!document.Enabled)
            {
                // the Script_GH document has been loaded. To prevent the code from being autorun on document load,
                // we disable the component from being run until the next solution.
                // Works for when sticky or grouped parameters drive this component's inputs.
                m_forceStop = true;
            }

            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Disposes the custom layout control before the base removal runs.
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        /// <summary>
        /// SolveInstance reads inputs by index (0 Model, 1 Prepend, 2 Append, 3 Run), so reordering
        /// these registrations breaks it. Run defaults to false.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            string modelInputDescription = buildInputParameterTooltipDescription(
                "LORVILOR model to link with LORVILOR.",
                false,
                new[] { ModelComponent.COMPONENT_LONG_NAME });

            pManager.AddParameter(new ModelParameter(), "Model", "Mdl", modelInputDescription, GH_ParamAccess.item);
            pManager.AddTextParameter("Prepend", "Pre", "Supply raw LPI script text to prepend to the link script.", GH_ParamAccess.item);
            pManager.AddTextParameter("Append", "App", "Supply raw LPI script text to append to the link script.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Run", "Run", "When enabled, the live model will be updated with every solution of this component. When disabled, this component will do nothing. Note that if a Button component is used to drive this parameter, any error messages that appear during the solution will be lost.", GH_ParamAccess.item, false);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new ModelParameter(), "Model", "Model", "Linked model.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Performs one link attempt. Setup failures, timeouts, instance-count problems, failed
        /// verification and updater errors all end at done, with a runtime message in most cases.
        /// The model is only passed to the output after a successful update.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Check whether Run=False but it used to equal True on the current or previous solution.
            var runCurrVal = false;
            DA.GetData(3, ref runCurrVal);
            // True only on a false-to-true toggle. For example, previous false and current true
            // gives true. Previous true and current true gives false, and so does a previous value
            // of null.
            var retainRun = runCurrVal && m_lastRun.HasValue && !m_lastRun.Value;
            m_lastRun = runCurrVal;

            // A stopped component stays stopped on every solution until the user toggles Run off
            // and on again.
            if (m_forceStop)
            {
                if (retainRun)
                {
                    // Allow re-enable when 'run' value is toggled from F to T.
                    m_forceStop = false;
                }
                else
                {
                    goto forcestop;
                }
            }

            // Leaves before any dialog or connection attempt, so a Run of false costs nothing.
            if (!runCurrVal)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Component is disabled from automatically running a solution.");
                return;
            }

            string prepend = null;
            string append = null;
            ModelGoo model = null;

            // No data on the Model input ends the solution silently. A null item is reported
            // separately below.
            if (!DA.GetData(0, ref model))
            {
                return;
            }

            DA.GetData(1, ref prepend);
            DA.GetData(2, ref append);

            if (model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid model specified.");
                return;
            }

            GhLogger.appendLineWithTimestamp(GetType().Name + ": Starting model update...");
            try
            {
                // Detached again at done. Without that, every solve would add another handler.
                OperationProgressWindow.CancelClicked += progressWindowCancelled;

                var newModel = false; // new LORVILOR model being created?

                // No LORVILOR instance exists at all. We cannot connect.
                if (!ModellerInstanceManager.existsLorvilorInstance())
                {
                    // Cancel aborts. Yes creates a blank model in a new LORVILOR process. No opens
                    // an existing model file. Any other result falls through to the startup wait.
                    var linkActionChoice = new LinkActionChoice();
                    var choice = linkActionChoice.ShowDialog(Instances.DocumentEditor);

                    if (choice == DialogResult.Cancel)
                    {
                        goto done;
                    }
                    else if (choice == DialogResult.Yes)
                    {
                        // The user wants to start a new LORVILOR instance, therefore we create a new blank LPI model and pass it to a new LORVILOR Modeller instance.
                        var result = browseForSaveFilename(out string filename);
                        if (result != DialogResult.OK)
                        {
                            goto done;
                        }

                        // Launches LORVILOR with an empty model file, after browsing for the save
                        // target.
                        if (!startFreshLorvilorAndCreateEmptyModel(filename, model.Value))
                        {
                            goto done;
                        }

                        // Makes getSettingsForLink allow overwriting existing analyses and load
                        // cases.
                        newModel = true;
                    }
                    else if (choice == DialogResult.No)
                    {
                        // Open an existing LORVILOR model in LORVILOR. We will later update this model with our Grasshopper script's model.
                        var result = browseForOpenFilename(out string filename);
                        if (result != DialogResult.OK)
                        {
                            goto done;
                        }

                        // Wraps the path in quotes so that a path containing spaces reaches the
                        // executable as one argument.
                        LorvilorInstallation.tryRunLatestLorvilorM(@"""" + filename + @"""");
                    }

                    // Polls every 500 ms, checking for cancellation on each pass. The check runs
                    // after adding, so the timeout fires at 20500 ms, after the 41st sleep.
                    var timeSoFar = 0d;
                    // Cannot continue until we know that LORVILOR has started properly
                    OperationProgressWindow.showThreaded(new ExternalApplicationWindow(Instances.DocumentEditor.Handle));
                    OperationProgressWindow.setMessage(this, "Waiting for LORVILOR to start");
                    while (!ModellerInstanceManager.existsLorvilorInstance())
                    {
                        if (m_forceStop)
                        {
                            goto forcestop;
                        }
                        System.Threading.Thread.Sleep(500);
                        timeSoFar += 500;
                        if (timeSoFar > 20000d)
                        {
                            GhLogger.appendLineWithTimestamp(string.Format("{0}: Timeout reached while waiting for LORVILOR instance to start: {1}ms.", GetType().Name, 20000d));
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Timeout: failed to start LORVILOR instance.");
                            goto done;
                        }
                    }
                } // else: if at least one instance has been found, then continue the code even if some other instances exist as well.
                // This allows us to show an error later basically telling users to ensure that only 1 instance is running.

                if (!GlobalHelpers.isQArun() && Instances.DocumentEditor != null)
                {
                    // Shows the progress window for the connection and update steps. This is
                    // skipped in QA runs or when there is no document editor.
                    OperationProgressWindow.showThreaded(new ExternalApplicationWindow(Instances.DocumentEditor.Handle));
                }

                // Total elapsed time across all enumeration passes, compared with the 40000 ms
                // limit below.
                var comConnectionTimeSoFar = 0d;

                // if we haven't already established COM object at least once, then wait for the LORVILOR instance even longer.
                var comConnectionTimeout = m_comConnectionEstablished ?
                    18000d :
                    30000d;

                // Filled from the ROT enumeration. The loop below repeats while exactly one
                // instance is found but is null or not yet initialised.
                var modellerInstances = new List<ModellerInstance>();

                OperationProgressWindow.setMessage(this, "Connecting to LORVILOR");
                GhLogger.appendLineWithTimestamp(GetType().Name + ": Single Modeller instance exists. Try to connect to it via ROT.");

                // Wait for the LORVILOR instance to load into ROT (although it's running)
                do
                {
                    // Each pass runs the enumeration on a background task and waits for it or for
                    // the per-call timeout, whichever finishes first. If the task is still
                    // running, the link gives up instead of waiting longer.
                    var t0 = DateTime.Now;
                    var instanceTask = getModellerInstancesAsync();
                    Task.WaitAny(Task.Delay(TimeSpan.FromMilliseconds(comConnectionTimeout)), instanceTask);

                    if (!instanceTask.IsCompleted)
                    {
                        GhLogger.appendLineWithTimestamp(string.Format("{0}: Timeout reached while waiting for COM communication to be established: {1}ms.", GetType().Name, comConnectionTimeout));
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Timeout: could not connect to Modeller via COM.");
                        goto done;
                    }

                    // Reading Result cannot block here, because the task is known to be complete.
                    modellerInstances = instanceTask.Result;
                    GhLogger.appendLineWithTimestamp(string.Format("{0}: Found {1} instances of LORVILOR.", GetType().Name, modellerInstances?.Count ?? 0));
                    // Both zero and multiple instances abort. The link only proceeds with exactly
                    // one instance, so it is never ambiguous which model gets updated.
                    if (modellerInstances == null || modellerInstances.Count == 0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No running instance of LORVILOR found.");
                        goto done;
                    }
                    else if (modellerInstances.Count > 1)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Multiple LORVILOR instances are running. Ensure that only the one you want to be updated is running and try to link again.");
                        goto done;
                    }

                    if (m_forceStop)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Link operation was cancelled.");
                        goto forcestop;
                    }

                    System.Threading.Thread.Sleep(100);

                    // Adds wall time for this pass, including the enumeration and the 100 ms
                    // sleep. For example, three passes of about 15 s each exceed 40000 ms on the
                    // third.
                    comConnectionTimeSoFar += DateTime.Now.Subtract(t0).TotalMilliseconds;
                    if (comConnectionTimeSoFar > 40000d)
                    {
                        GhLogger.appendLineWithTimestamp(string.Format("{0}: Timeout reached while waiting for active LORVILOR instance to initialise: {1}ms.", GetType().Name, comConnectionTimeout));
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Timeout: running instance of LORVILOR is busy. Please close all open dialogs and try again.");
                        goto done;
                    }
                }
                while (modellerInstances.Count == 1 && (modellerInstances[0] == null || !modellerInstances[0].hasInitialized));

                // At this point there is exactly one instance, and it has initialised.
                var instance = modellerInstances.First();

                // The convoluted code below guards when user starts LORVILOR from the Grasshopper component UI (so that only 1 instance is running)
                // but that instance has no model loaded. Fortunately Modeller allows us to instruct the instance to load a model after it's already started:
                if (string.IsNullOrEmpty(instance.modelFilename))
                {
                    // An instance with no model file cannot be updated. QA runs fail outright
                    // instead of showing a dialog.
                    if (GlobalHelpers.isQArun())
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Modeller initialised with no model, illegal for QA.");
                        goto done;
                    }
                    else
                    {
                        var result = browseForOpenFilename(out string filename);
                        if (result != DialogResult.OK)
                        {
                            goto done;
                        }

                        // Late-bound COM call that asks the already running modeller to load the
                        // chosen project.
                        dynamic modeller = instance.modeller;
                        modeller.openProject(filename, false);
                    }
                }

                // Set before the remaining checks, so later solves use the shorter COM timeout
                // even if this one fails afterwards.
                m_comConnectionEstablished = true;

                if (m_forceStop)
                {
                    goto forcestop;
                }

                OperationProgressWindow.setMessage(this, "Verifying attributes");
                // Stops the link before any write if attribute names are missing, duplicated,
                // refer to nothing in the live model or clash by type.
                var attributesVerified = verifyAttributes(model.Value.lpiModelData, instance);
                if (!attributesVerified)
                {
                    goto done;
                }

                OperationProgressWindow.setMessage(this, "Updating model in LORVILOR");
                // The settings change only for a freshly created model, as done in
                // getSettingsForLink.
                var writerSettings = getSettingsForLink(newModel);
                var updateSettings = new ModelUpdateSettings()
                {
                    newModel = newModel
                };
                // The raw script data and the LPI model data both go to the updater. Its progress
                // events update the window text through updaterOperationUpdate.
                var updater = new ModelUpdater(instance, model.rawModelData, model.Value.lpiModelData, writerSettings, updateSettings);
                updater.OperationChanged += updaterOperationUpdate;

                // The whole-model radio value selects a full update over a modifications-only
                // update. The flattened instance GUID is the same string used to name this
                // component's temporary files.
                var success = updater.updateModel(
                    prepend,
                    append,
                    m_updateWholeModel.value,
                    InstanceGuid.toFlattenedString());

                // Updater messages are reported whether or not the update succeeded.
                foreach (var tuple in updater.updateMessages)
                {
                    AddRuntimeMessage(tuple.Item1, tuple.Item2);
                }

                if (!success || updater.hasErrors)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The link operation could not complete due to one or multiple errors.");
                    goto done;
                }

                // Pass the model forwards
                DA.SetData(0, model);

                // Cancellation during the update still reports the force-stop message, even though
                // the output has already been set.
                if (m_forceStop)
                {
                    goto forcestop;
                }
            }
            catch (LiveLinkUserReadableException e)
            {
                // These exceptions carry messages meant for users, so they are shown on the
                // component as warnings.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message);
                goto done;
            }
            catch (Exception e)
            {
                // Any other exception is only logged, so no runtime message appears on the
                // component.
                GhLogger.appendLineWithTimestamp(GetType().Name + ": Exception occured: " + e.Message);
                GhLogger.appendLineWithTimestamp(GetType().Name + ": Exception stacktrace: " + e.StackTrace);
                goto done;
            }

            GhLogger.appendLineWithTimestamp(GetType().Name + ": Finished model update");

        done:
            OperationProgressWindow.CancelClicked -= progressWindowCancelled;
            // Closes the progress window after the cancel handler is detached, so a late click
            // cannot set m_forceStop for a later solve.
            OperationProgressWindow.close();
            return;

        // Reports the stopped state, then goes to done so the window is still closed.
        forcestop:
            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Component was forcefully disabled from running. Toggle the run state to reset it.");
            goto done;
        }

        /// <summary>
        /// Forwards each ModelUpdater operation description to the progress window.
        /// </summary>
        private void updaterOperationUpdate(object sender, ModelUpdaterOperationEventArgs e)
        {
            OperationProgressWindow.setMessage(sender, e.description);
        }

        /// <summary>
        /// Runs four checks in a fixed order: unnamed attributes, duplicate names, references
        /// missing from the live model, and type clashes with the live model. The first check that
        /// finds anything reports warnings and returns false without running the rest.
        /// </summary>
        private bool verifyAttributes(LPIModelData lpiModelData, ModellerInstance instance)
        {
            // Maps an attribute type to a label for messages. The first assignable base in the
            // chain decides the label. Null means the type is left out of messages. An unlisted
            // type throws NotSupportedException, which SolveInstance's general catch only logs.
            string getAttributeUserFriendlyDescription(Type attributeType)
            {
                if (typeof(LPIMaterial).IsAssignableFrom(attributeType))
                {
                    return "Material";
                }
                else if (typeof(LPISection).IsAssignableFrom(attributeType))
                {
                    return "Section";
                }
                else if (typeof(LPILineMesh).IsAssignableFrom(attributeType))
                {
                    return "Line mesh";
                }
                else if (typeof(LPISurfaceMesh).IsAssignableFrom(attributeType))
                {
                    return "Surface mesh";
                }
                else if (typeof(LPIVolumeMesh).IsAssignableFrom(attributeType))
                {
                    return "Volume mesh";
                }
                else if (typeof(LPIGeometricSurface).IsAssignableFrom(attributeType))
                {
                    return "Surface section";
                }
                else if (typeof(LPIGeometricLine).IsAssignableFrom(attributeType))
                {
                    // Exclude line sections from error messages, since we cannot meaningfully verify that material properties apply to LORVILOR model B matrix properties.
                    return null;
                }
                else if (typeof(LPILoad).IsAssignableFrom(attributeType))
                {
                    return "Load";
                }
                else if (typeof(LPISupport).IsAssignableFrom(attributeType))
                {
                    return "Support";
                }
                else if (typeof(LPIActivate).IsAssignableFrom(attributeType) ||
                    typeof(LPIDeactivate).IsAssignableFrom(attributeType))
                {
                    return "Activate/deactivate";
                }
                throw new NotSupportedException();
            }

            var verifier = new AttributeVerifier(lpiModelData);

            // This check still fails when every empty type maps to null, even though no warning is
            // then shown.
            var emptyTypeNames = verifier.getEmptyAttributeNames();

            if (emptyTypeNames.Any())
            {
                var attributeNames = new List<string>();

                foreach (var type in emptyTypeNames)
                {
                    var typeName = getAttributeUserFriendlyDescription(type);
                    if (!string.IsNullOrEmpty(typeName))
                    {
                        attributeNames.Add(typeName);
                    }
                }

                // Emits one warning per label with its count. For example, three unnamed materials
                // and one section give two warnings, one counting 3 and one counting 1.
                foreach (var group in attributeNames.GroupBy(d => d))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, string.Format("{0} {1} attributes have not been explicitly named.", group.Count(), group.Key.ToLower()));
                }

                return false;
            }

            var conflicting = verifier.getConflictingOutgoingAttributeNames();

            if (conflicting.Any())
            {
                // error, two or more attributes with same name
                foreach (var a in conflicting)
                {
                    // Only the first type listed for a conflicting name decides the label in the
                    // message.
                    var typeName = getAttributeUserFriendlyDescription(a.Item2.First());
                    if (!string.IsNullOrEmpty(typeName))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, typeName + " name " + a.Item1 + " cannot appear in more than 1 " + typeName.ToLower() + " attribute.");
                    }
                }

                return false;
            }

            // The live modeller COM object is passed as object, so the verifier receives it
            // without late binding.
            var referredAttributesNotInLiveModel = verifier.getReferredAttributesNotInLiveModel((object)instance.modeller);

            if (referredAttributesNotInLiveModel.Any())
            {
                // error, referred attributes that do not exist in the live model
                foreach (var attr in referredAttributesNotInLiveModel)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Referred attribute " + attr.name + " of type " + attr.type + " does not exist in the live model.");
                }

                return false;
            }

            // Finds names that already exist in the live model with a different attribute type.
            var attributesWithConflictingTypesInLiveModel = verifier.findConflictingAttributesWithLiveModel((object)instance.modeller);

            if (attributesWithConflictingTypesInLiveModel.Any())
            {
                foreach (var attr in attributesWithConflictingTypesInLiveModel)
                {
                    var typeName = getAttributeUserFriendlyDescription(attr.Item1.GetType());
                    if (!string.IsNullOrEmpty(typeName))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "A " + typeName.ToLower() + " attribute named " + attr.Item2 + " already exists in the model with a different type.");
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Only raises the flag and updates the text. The solve loop notices the flag at its next
        /// check.
        /// </summary>
        private void progressWindowCancelled(object sender, RoutedEventArgs e)
        {
            OperationProgressWindow.setMessage(this, "Cancelling");
            m_forceStop = true;
        }

        /// <summary>
        /// Writes an encrypted LPI file for an empty model that copies the unit set and analysis
        /// category. The file goes to a temporary path keyed by this component's GUID, and LORVILOR
        /// is then started with it. The chosen filename only feeds the writer settings. Returns
        /// false with a warning if writing fails or the launch throws.
        /// </summary>
        private bool startFreshLorvilorAndCreateEmptyModel(string filename, LPIModelDataEx model)
        {
            var relativePathWithoutExtension = InstanceGuid.toFlattenedString() + "_init";
            var tempPath = TempFileManager.getTempFilename(relativePathWithoutExtension, "elvb");

            var initialModel = new LPIModelData(model.lpiModelData.unitSet, model.lpiModelData.analysisCategory);
            var writerSettings = LPIWriterSettings.getDefaultNewModelSettings(filename);
            writerSettings.encryptOutput = true;
            var writer = new LPIWriter(writerSettings);

            var lpiContent = writer.getLPIForModel(initialModel);

            // write LVB file and start Modeller with it
            if (writer.writeLPIToFile(lpiContent, tempPath))
            {
                try
                {
                    LorvilorInstallation.tryRunLatestLorvilorM(@"""" + tempPath + @"""");
                }
                catch
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not run LORVILOR executable. Please make sure LORVILOR is installed and try again.");
                    return false;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not write LVB output file.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the ROT enumeration on a task. ConfigureAwait(false) matters because SolveInstance
        /// blocks its thread in Task.WaitAny. A continuation that needed that thread's context
        /// could never run.
        /// </summary>
        internal static async Task<List<ModellerInstance>> getModellerInstancesAsync() =>
            await Task.Factory.StartNew(modellerInstances => { return ModellerInstanceManager.getAllRunningModellerInstances(); }, null).ConfigureAwait(false);
        #endregion

        #region Attributes
        /// <summary>
        /// Builds three rows: a title, then the whole-model option, then the modifications-only
        /// option. Modifications-only is selected by default before change handlers are attached.
        /// Undo recording then starts on the layout.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);

            attributes.layoutControl.addRow(1);
            var linkModeLabel = CustomLabelControl.getStandardTitleLabel("lblMode", "Link mode");
            linkModeLabel.tooltip = new CustomControlTooltip("Mode menu", "Link mode settings.");
            attributes.layoutControl.addControl(0, 0, linkModeLabel, TableLayoutJustify.Center);

            // Two columns weighted 3:1, with the label on the left and the radio button on the
            // right.
            attributes.layoutControl.addRow(2, new[] { 3.0, 1.0 });
            var labelModels = new CustomLabelControl("lblModel", 140, 20, "Whole model") { fillParent = true };
            labelModels.horizontalAlign = StringAlignment.Near;
            var wholeModelTooltip = new CustomControlTooltip("Whole model radio button", "Use this mode if you want the script to update the whole model in LORVILOR.");
            labelModels.tooltip = wholeModelTooltip;
            m_updateWholeModel = new CustomRadioControl("optWholeModel");
            m_updateWholeModel.tooltip = wholeModelTooltip;
            attributes.layoutControl.addControl(1, 0, labelModels, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(1, 1, m_updateWholeModel, TableLayoutJustify.Right);

            attributes.layoutControl.addRow(2, new[] { 3.0, 1.0 });
            var labelModifications = new CustomLabelControl("lblModifications", 120, 20, "Modifications only") { fillParent = true };
            labelModifications.horizontalAlign = StringAlignment.Near;
            var modificationsTooltip = new CustomControlTooltip("Modifications only radio button", "Use this mode if you want the script to update only the objects that were modified since the last link to LORVILOR. This may considerably speed up the linking process for large models.");
            labelModifications.tooltip = modificationsTooltip;
            m_updateOnlyModifiedGroups = new CustomRadioControl("optModificationsOnly");
            m_updateOnlyModifiedGroups.tooltip = modificationsTooltip;
            attributes.layoutControl.addControl(2, 0, labelModifications, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(2, 1, m_updateOnlyModifiedGroups, TableLayoutJustify.Right);

            m_updateOnlyModifiedGroups.value = true;

            m_updateWholeModel.ValueChanged += linkModeChanged;
            m_updateOnlyModifiedGroups.ValueChanged += linkModeChanged;
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        /// <summary>
        /// Re-solves only when a control becomes selected. A switch between the two radios
        /// therefore triggers one solution, not two.
        /// </summary>
        private void linkModeChanged(object sender, RadioValueChangedEventArgs e)
        {
            if (e.value)
            {
                this.forceSolution();
            }
        }

        /// <summary>
        /// The integer values are what Write stores, so changing them changes how saved files are
        /// read.
        /// </summary>
        private enum LinkMode { WholeModel = 0, ModificationsOnly = 1 };

        /// <summary>
        /// New models get overwrite permission for analyses and load cases on top of the default
        /// live-link settings.
        /// </summary>
        internal static LPIWriterSettings getSettingsForLink(bool newModel)
        {
            var settings = LPIWriterSettings.getDefaultLiveLinkSettings();

            if (newModel)
            {
                settings.overwriteExistingAnalyses = true;
                settings.overwriteExistingLoadcases = true;
            }
            return settings;
        }
        #endregion

        #region IO

        /// <summary>
        /// Stores the link mode derived from the whole-model radio, together with the remembered
        /// dialog path and filename.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            var linkModeChoice = m_updateWholeModel.value ? LinkMode.WholeModel : LinkMode.ModificationsOnly;

            // info boxes
            writer.SetString(STORED_LAST_DIR, m_lastBrowsedDirectory);
            writer.SetString(STORED_LAST_FILENAME, m_lastExportFilename);
            writer.SetInt32(STORED_LINK_MODE, (int)linkModeChoice);

            return base.Write(writer);
        }

        /// <summary>
        /// Undo recording is paused while the saved state is applied. Only WholeModel is set
        /// explicitly, and ModificationsOnly relies on the default from CreateAttributes. Any
        /// exception while reading is swallowed, which skips the remaining reads in the block.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);

            try
            {
                m_lastBrowsedDirectory = reader.GetString(STORED_LAST_DIR);
                m_lastExportFilename = reader.GetString(STORED_LAST_FILENAME);

                var linkModeChoice = (LinkMode)reader.GetInt32(STORED_LINK_MODE);
                if (linkModeChoice == LinkMode.WholeModel)
                {
                    m_updateWholeModel.value = true;
                }
            }
            catch { }

            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
            return base.Read(reader);
        }

        /// <summary>
        /// Offers a save dialog filtered to .mdl files.
        /// </summary>
        private DialogResult browseForSaveFilename(out string filename)
        {
            var sfd = new SaveFileDialog();
            sfd.Filter = "Model files|*.mdl";
            sfd.Title = "Save LORVILOR model";

            return _browseForFilename(sfd, out filename);
        }

        /// <summary>
        /// Offers an open dialog filtered to .mdl files.
        /// </summary>
        private DialogResult browseForOpenFilename(out string filename)
        {
            var sfd = new OpenFileDialog();
            sfd.Filter = "Model files|*.mdl";
            sfd.Title = "Open LORVILOR model";

            return _browseForFilename(sfd, out filename);
        }

        /// <summary>
        /// Shared by both dialogs. The filename stays null unless the user confirms a non-empty
        /// name.
        /// </summary>
        private DialogResult _browseForFilename(FileDialog dialog, out string filename)
        {
            filename = null;

            // get Grasshopper's .gh filename if any, and default browse location to its folder.
            var ghFilePath = Instances.ActiveDocument.FilePath;

            // Starting folder order: the last browsed folder, then the folder of the saved .gh
            // file, then the dialog's own default.
            var directory = m_lastBrowsedDirectory;
            if (string.IsNullOrEmpty(directory) && !string.IsNullOrEmpty(ghFilePath))
            {
                directory = Path.GetDirectoryName(ghFilePath);
            }
            if (!string.IsNullOrEmpty(directory))
            {
                dialog.InitialDirectory = directory;
            }

            // Pre-fills the name box with the last chosen filename, or leaves it empty.
            var filenameToSave = string.IsNullOrEmpty(m_lastExportFilename) ? "" : m_lastExportFilename;
            dialog.FileName = filenameToSave;

            var result = dialog.ShowDialog();

            // Remembers the folder and file name only after a confirmed choice. These values seed
            // later dialogs and are saved by Write.
            if (result == DialogResult.OK && !string.IsNullOrEmpty(dialog.FileName))
            {
                m_lastBrowsedDirectory = Path.GetDirectoryName(dialog.FileName);
                m_lastExportFilename = Path.GetFileName(dialog.FileName);
                filename = dialog.FileName;
            }

            return result;
        }

        #endregion
    }
}
