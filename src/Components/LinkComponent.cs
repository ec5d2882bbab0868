/*
 * Links a Grasshopper model to a running modeller process: when Run is true, each solve pushes the
 * model into that process over COM. SolveInstance makes sure exactly one modeller instance is
 * running, offering to create or open a model and launching one if none exists. It then polls
 * until that instance has initialised, checks that its scripting language is VBScript, checks the
 * model's attributes, and hands the model to ModelUpdater. Cancelling from the progress window, or
 * adding the component to a disabled document, sets m_forceStop, which blocks every solve until
 * Run is switched off and on again. Every path inside the solve ends at the EXIT label, which
 * unhooks the cancel handler and closes the progress window. The link-mode radio buttons and the
 * last browsed file location are saved with the document through Write and Read.
 */
using BIMExport;
using BIMExport.Common;
using BIMExport.LPIModelObjects;
using BIMExport.LPIWrite;
using BIMExport.ModellerLink;
using BIMExport.UI;
using Grasshopper;
using Grasshopper.Kernel;
using pelrora.Common;
using static pelrora.Common.Exceptions;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.LiveUpdate;
using pelrora.Logging;
using pelrora.Parameters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace pelrora.Components
{
    /// <summary>
    /// Solves synchronously on the Grasshopper thread, so the polling and sleeps in SolveInstance
    /// block the canvas until the link finishes, fails or times out.
    /// </summary>
    public class LinkComponent : LorvilorComponent
    {
        /// <summary>
        /// Public so that other components can name this one in their tooltips, the same way
        /// ModelComponent.COMPONENT_LONG_NAME is used below.
        /// </summary>
        public static readonly string COMPONENT_LONG_NAME = "Live link";

        /// <summary>
        /// Used only to save the radio selection as an integer: WholeModel is stored as 0 and
        /// ModificationsOnly as 1, so reordering the members changes what saved documents mean.
        /// </summary>
        private enum LinkMode
        {
            WholeModel,
            ModificationsOnly
        }

        /// <summary>
        /// Keys for the values in the saved document; renaming one makes older documents lose that
        /// value silently, because Read swallows read failures.
        /// </summary>
        private const string STORED_LAST_DIR = "Stored_LastBrowsedDirectory";
        private const string STORED_LAST_FILENAME = "Stored_LastExportFilename";
        private const string STORED_LINK_MODE = "Stored_LinkMode";

        /// <summary>
        /// Remembered between browse dialogs and saved with the document, so the next dialog opens
        /// in the same folder with the same file name.
        /// </summary>
        private string m_lastBrowsedDirectory;
        private string m_lastExportFilename;
        /// <summary>
        /// Created in CreateAttributes; Write and SolveInstance read m_updateWholeModel.value, so
        /// both rely on the attributes having been built first.
        /// </summary>
        private CustomRadioControl m_updateWholeModel;
        private CustomRadioControl m_updateOnlyModifiedGroups;

        /// <summary>
        /// Once true, every solve jumps to FORCE_STOP until the Run input goes from false to true;
        /// it is set by the progress window's cancel button and by AddedToDocument.
        /// </summary>
        private bool m_forceStop = false;
        /// <summary>
        /// Null until the first solve, so the first solve after loading can never clear a pending
        /// force stop; a real false-to-true change of Run is needed.
        /// </summary>
        private bool? m_lastRun = null;
        /// <summary>
        /// Becomes true after the first successful connection; later solves then wait 18 s instead
        /// of 30 s for each COM enumeration attempt.
        /// </summary>
        private bool m_comConnectionEstablished = false;

        /// <summary>
        /// Passes the long name, nickname, description, tab and panel to the base component.
        /// </summary>
        public LinkComponent()
          : base(COMPONENT_LONG_NAME, "Link", "Link the Grasshopper script to a live model in an open LORVILOR instance.",
                "LORVILOR", "5.Model")
        {}
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.live_link; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("54b95c69-8270-49c9-bdb8-e3ef83088a88"); }
        }
        public override string pdfDestinationName
        {
            get { return "nd_live_link"; }
        }

        /// <summary>
        /// Sets up the custom-control scale factor before the base call. If the document is
        /// disabled, the link is held back until the user toggles Run, so enabling the document
        /// cannot start a link on its own.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            if (Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
            }


            //set forcestop if component is added to a disabled document
            if (!document.Enabled)
            {
                m_forceStop = true;
            }
            base.AddedToDocument(document);
        }

        /// <summary>
        /// Disposes the layout control built in CreateAttributes before the base class detaches the
        /// component.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            attributes.layoutControl.Dispose();

            base.RemovedFromDocument(document);
        }

        /// <summary>
        /// SolveInstance reads these inputs by index: 0 model, 1 prepend text, 2 append text, 3
        /// Run. Adding or reordering parameters requires changing those indices.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            var modelDescription = ComponentTooltips.buildInputParameterTooltipDescription(
                    "LORVILOR model to link with LORVILOR.", false, new string[] { ModelComponent.COMPONENT_LONG_NAME });

            pManager.AddParameter(new ModelParameter(), "Model", "Mdl", modelDescription, GH_ParamAccess.item);
            pManager.AddTextParameter("Prepend", "Pre", "Supply raw LPI script text to prepend to the link script.", GH_ParamAccess.item);
            pManager.AddTextParameter("Append", "App", "Supply raw LPI script text to append to the link script.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Run", "Run", "When enabled, the live model will be updated with every solution of this component. When disabled, this component will do nothing. Note that if a Button component is used to drive this parameter, any error messages that appear during the solution will be lost.", GH_ParamAccess.item, false);

            // Only the model is required; Run also has a default of false, so an unconnected Run
            // input leaves the component idle.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        /// <summary>
        /// Output 0 is set only when the update finishes without errors; every other path leaves it
        /// empty.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new LinkedLorvilorInstanceParameter(), "Linked model", "LnkMdl", "LORVILOR model connected with live link to this script.", GH_ParamAccess.item);
        }

        /// <summary>
        /// The early returns before the try block happen before any window or event hook is set up,
        /// so they need no cleanup. From the try block onwards, every path ends at EXIT, either
        /// directly or through FORCE_STOP.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool runThisSolution = false;
            DA.GetData(3, ref runThisSolution);

            //check if forcestop should be reset due to toggling the component off and on
            bool resetForceStop = runThisSolution && m_lastRun.HasValue && !m_lastRun.Value;
            // m_lastRun is updated before the force-stop check, so it tracks Run on every solve,
            // including solves that end at FORCE_STOP.
            m_lastRun = runThisSolution;

            // Example: the user cancels while Run is true. The next solve with Run true goes to
            // FORCE_STOP because m_lastRun is still true. A solve with Run false also goes to
            // FORCE_STOP but records false. The following solve with Run true sees false-to-true,
            // clears the flag and links.
            if (m_forceStop)
            {
                if (resetForceStop)
                {
                    m_forceStop = false;
                }
                else
                {
                    goto FORCE_STOP;
                }
            }

            // A disabled run only leaves a remark and returns, without touching the progress
            // window or the cancel handler.
            if (!runThisSolution)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Component is disabled from automatically running a solution.");
                return;
            }


            string preScript = null;
            string appendScript = null;
            ModelGoo model = null;
            // No model data means nothing to link, so the solve ends without adding a message of
            // its own.
            if (!DA.GetData(0, ref model))
                return;

            DA.GetData(1, ref preScript);
            DA.GetData(2, ref appendScript);

            // GetData can succeed yet still give a null goo; the later code dereferences
            // model.Value, so it stops here.
            if (model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid model specified.");
                return;
            }

            GhLogger.appendLineWithTimestamp(GetType().Name + ": Starting model update...");

            // The cancel handler is subscribed as the first step inside the try block and
            // unsubscribed at EXIT. A cancel click then sets m_forceStop, which the checks further
            // down act on.
            try
            {
                //register callback
                OperationProgressWindow.CancelClicked += progressWindowCancelled;

                // True only when a fresh modeller was started with an empty model.
                // getSettingsForLink then lets the link overwrite existing analyses and load
                // cases.
                bool newModel = false;
                // When no modeller is running, the user chooses Yes to create a new model file, No
                // to open an existing one, or Cancel to stop.
                if (!ModellerInstanceManager.existsLorvilorInstance(null))
                {
                    //modeller instance does not exist - create
                    LinkActionChoice linkChoice = new LinkActionChoice();
                    DialogResult choiceResult = linkChoice.ShowDialog(Instances.DocumentEditor);
                    if (choiceResult == DialogResult.Cancel)
                    {
                        //cancelled -> do nothing
                        goto EXIT;
                    }
                    else if (choiceResult == DialogResult.Yes)
                    {
                        //create new model
                        string filename;
                        if (browseForSaveFilename(out filename) != DialogResult.OK)
                            goto EXIT;

                        // Writes an empty model script and launches the modeller with it; the
                        // polling below then waits for that process to appear.
                        if (!startFreshLorvilorAndCreateEmptyModel(filename, model.Value))
                            goto EXIT;
                        newModel = true;
                    }
                    else if (choiceResult == DialogResult.No)
                    {
                        //open existing model
                        string filename;
                        if (browseForOpenFilename(out filename) != DialogResult.OK)
                            goto EXIT;

                        // The path is wrapped in quotes so that a path containing spaces reaches
                        // the modeller as a single argument.
                        LorvilorInstallation.tryRunLatestLorvilorM(new string[] { $"\"{filename}\"" });
                    }

                    // Polls every 500 ms. Because the test is greater than 20000, the wait times
                    // out only when the counter reaches 20500, that is after 41 sleeps, or about
                    // 20.5 s.
                    int timeElapsedMs = 0;
                    ExternalApplicationWindow documentEditorWindow = new ExternalApplicationWindow(Instances.DocumentEditor.Handle);
                    // The progress window is shown before polling so that its cancel button can
                    // set m_forceStop, which each poll iteration checks.
                    OperationProgressWindow.showThreaded(documentEditorWindow, true, true, true);
                    OperationProgressWindow.setMessage(this, "Waiting for LORVILOR to start");

                    //continously poll at 500ms intervals 20s time in total.
                    GhLogger.appendLineWithTimestamp(GetType().Name + ": Waiting for LORVILOR to start.");
                    while (!ModellerInstanceManager.existsLorvilorInstance(null))
                    {
                        if (m_forceStop)
                            goto FORCE_STOP;
                        //Wait 500ms
                        Thread.Sleep(500);
                        timeElapsedMs += 500;
                        if (timeElapsedMs > 20000)
                        {
                            GhLogger.appendLineWithTimestamp($"{GetType().Name}: Timeout reached while waiting for LORVILOR instance to start: {20000}ms.");
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Timeout: failed to start LORVILOR instance.");
                            goto EXIT;
                        }
                    }
                }

                // QA runs do not open the progress window here; outside QA it is shown for the
                // connection and update steps.
                if (!GlobalHelpers.isQArun())
                {
                    if (Instances.DocumentEditor != null)
                    {
                        ExternalApplicationWindow documentEditorWindow = new ExternalApplicationWindow(Instances.DocumentEditor.Handle);
                        OperationProgressWindow.showThreaded(documentEditorWindow, true, true, true);
                    }
                }

                // Adds up the wall-clock time of every connection attempt, including the 100 ms
                // settle sleep, toward a 40 s overall limit. This is separate from the per-attempt
                // timeout.
                double timeElapsedMs2 = 0;
                // Example: on the first link of a session each enumeration attempt may take up to
                // 30 s; after m_comConnectionEstablished is set, the limit is 18 s.
                int liveLinkInitialisationTimeoutMs = m_comConnectionEstablished ? (18 * 1000) : (30 * 1000);

                List<ModellerInstance> modellerInstances = new List<ModellerInstance>();
                OperationProgressWindow.setMessage(this, "Connecting to LORVILOR");
                //Wait until application is authenticated
                GhLogger.appendLineWithTimestamp(GetType().Name + ": Single Modeller instance exists. Try to connect to it via ROT.");
                
                //occasionally getting a LORVILOR instance can never resolve - run in new thread
                do
                {
                    DateTime before = DateTime.Now;
                    // Enumerating instances through the Running Object Table can hang, so it runs
                    // as a task raced against a delay. No cancellation is passed, so a timed-out
                    // enumeration is not stopped.
                    Task<List<ModellerInstance>> task = WaitForRunningModellerInstanceAsync();
                    Task timerTask = Task.Delay(TimeSpan.FromMilliseconds(liveLinkInitialisationTimeoutMs));
                    Task.WaitAny(timerTask, task);
                    if (!task.IsCompleted)
                    {
                        GhLogger.appendLineWithTimestamp($"{GetType().Name}: Timeout reached while waiting for COM communication to be established: {liveLinkInitialisationTimeoutMs}ms.");
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Timeout: could not connect to Modeller via COM.");
                        goto EXIT;
                    }

                    // The task has completed here; if it faulted, Result throws an
                    // AggregateException, which the general catch below reports as an unexpected
                    // error.
                    modellerInstances = task.Result;

                    //some logging
                    logInstances(modellerInstances);

                    // Finding no instance after launching or detecting one ends the link with an
                    // error rather than retrying.
                    if (modellerInstances == null || modellerInstances.Count == 0)
                    {
                        //This should not happen as we have already confirmed that either:
                        //- there is already an instance of LORVILOR or
                        //- we started a new instance of LORVILOR with a new/existing file.
                        //Note that brough the Revit Live link it can happen that another LORVILOR instance exists that belongs to Revit. 
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No running instance of LORVILOR found.");
                        goto EXIT;
                    }
                    else if (modellerInstances.Count > 1)
                    {
                        // The link needs exactly one target; the user has to close the other
                        // instances before linking again.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Multiple LORVILOR instances are running. Ensure that only the one you want to be updated is running and try to link again.");
                        goto EXIT;
                    }

                    // Checked after each enumeration so that a cancel during a long COM wait takes
                    // effect before the loop repeats.
                    if (m_forceStop)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Link operation was cancelled.");
                        goto FORCE_STOP;
                    }

                    // Ensure that initialisation is complete before proceeding
                    Thread.Sleep(100);
                    // Example: with the 18 s limit, three attempts of about 14 s each bring the
                    // total to about 42 s, which is over 40 s, so the link stops with the
                    // busy-instance error.
                    timeElapsedMs2 += DateTime.Now.Subtract(before).TotalMilliseconds;
                    // Prevents an instance that stays busy, for example behind an open dialog,
                    // from keeping the loop going forever even though each attempt returns in
                    // time.
                    if (timeElapsedMs2 > (40 * 1000))
                    {
                        GhLogger.appendLineWithTimestamp($"{GetType().Name}: Timeout reached while waiting for active LORVILOR instance to initialise: {40000}ms.");
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Timeout: running instance of LORVILOR is busy. Please close all open dialogs and try again.");
                        goto EXIT;
                    }

                }
                while (modellerInstances.Count == 1 && (modellerInstances[0] == null || !modellerInstances[0].hasInitialized));

                // The loop ends only when the single listed instance is non-null and has
                // initialised, so First() returns an instance that is ready.
                ModellerInstance modellerInstance = modellerInstances.First();
                GhLogger.appendLineWithTimestamp($"{GetType().Name}: Connected to LORVILOR instance (v{modellerInstance.versionMajor}.{modellerInstance.versionMinor}).");

                // The scripting-language setting is looked up for the connected instance's major
                // and minor version.
                var languageConfiguration = LorvilorInstallation.getConfiguredScriptingLanguage(modellerInstance.versionMajor, modellerInstance.versionMinor);
                // The link only goes ahead when the configured language is VBScript; any other
                // setting aborts with a message.
                if (languageConfiguration != LorvilorInstallation.LPIScriptingLanguage.VBSCRIPT)
                {
                    GhLogger.appendLineWithTimestamp($"{GetType().Name}: LORVILOR is not configured for VBscript. Aborting link.");
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "LORVILOR scripting language is not set to VBscript. Use the configuration utility to change the scripting language and try again.");
                    goto EXIT;
                }

                //Check if LORVILOR already has a model
                if (String.IsNullOrEmpty(modellerInstance.modelFilename))
                {
                    // An instance with no model loaded is an error in QA runs; otherwise the user
                    // is asked to pick a model file to open in it.
                    if (GlobalHelpers.isQArun())
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Modeller initialised with no model, illegal for QA.");
                        goto EXIT;
                    }

                    string filename;
                    if (browseForOpenFilename(out filename) != DialogResult.OK)
                        goto EXIT;

                    // openProject is bound late through dynamic, so a missing member or a failure
                    // on the COM side shows up as an exception here, which is caught just below.
                    dynamic modeller = modellerInstance.modeller;
                    try
                    {
                        modeller.openProject(filename, false); //false=disable read only     
                    }
                    catch (Exception ex)
                    {
                        GhLogger.appendLineWithTimestamp($"{GetType().Name}: LORVILOR failed to open file {filename}.");
                        GhLogger.appendLineWithTimestamp("Exception message: " + ex.Message);
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "LORVILOR failed to open the specified file.");
                        goto EXIT;
                    }
                }
                
                // Set once the instance is usable, even when the update below later fails, so the
                // next solve uses the shorter COM timeout.
                m_comConnectionEstablished = true;

                if (m_forceStop)
                {
                    goto FORCE_STOP;
                }

                //Look for issues in attributes
                OperationProgressWindow.setMessage(this, "Verifying attributes");
                // verifyAttributes adds its own error messages, so this step only needs to jump to
                // EXIT when it returns false.
                if (!verifyAttributes(model.Value.lpiModelData, modellerInstance))
                    goto EXIT;

                //convert source model to LPI
                OperationProgressWindow.setMessage(this, "Updating model in LORVILOR");
                // The writer settings depend on whether this solve created the model.
                LPIWriterSettings settings = getSettingsForLink(newModel);

                ModelUpdateSettings updateSettings = new ModelUpdateSettings()
                {
                    newModel = newModel
                };

                // The updater receives both the raw model data and the LPI model data, together
                // with the connected instance.
                ModelUpdater updater = new ModelUpdater(modellerInstance, model.rawModelData, model.Value.lpiModelData, settings, updateSettings);
                // Forwards each operation description from the updater to the progress window.
                updater.OperationChanged += updaterOperationUpdate;
                // The whole-model radio value chooses between a full update and a
                // modifications-only update; the flattened instance GUID is passed as this
                // component's identifier.
                bool updateSuccess = updater.updateModel(preScript, appendScript, m_updateWholeModel.value, InstanceGuid.toFlattenedString());
                // The updater's messages are added before the success check, so warnings and
                // remarks appear even when the update fails.
                foreach (var message in updater.updateMessages)
                {
                    AddRuntimeMessage(message.Item1, message.Item2);
                }

                //check errors
                if (!updateSuccess || updater.hasErrors)
                {
                    // The update counts as failed if updateModel returns false or the updater
                    // recorded any errors, even when the other result looks fine.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The link operation could not complete due to one or multiple errors.");
                    goto EXIT;
                }

                // The linked-instance output is set only after a clean update.
                DA.SetData(0, new LinkedLorvilorInstanceGoo(modellerInstance));

                // A cancel that arrives during the update still lets the output be set, but the
                // solve ends with the force-stop remark and later solves stay blocked.
                if (m_forceStop)
                {
                    goto FORCE_STOP;
                }

            }
            catch (LiveLinkUserReadableException ex)
            {
                // These exceptions carry text meant for the user, so it is shown as it is, without
                // logging a stack trace.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                goto EXIT;
            }
            catch (Exception ex)
            {
                // Any other exception is logged with its stack trace, and the user sees only a
                // generic message.
                GhLogger.appendLineWithTimestamp(GetType().Name + ": Exception occured: " + ex.Message);
                GhLogger.appendLineWithTimestamp(GetType().Name + ": Exception stacktrace: " + ex.StackTrace);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unexpected error occurred. Please contact support.");
                goto EXIT;
            }

            // Reached only when the try block completes without a jump, so the error list is
            // logged only after a run that got through every step.
            GhLogger.appendLineWithTimestamp(GetType().Name + ": Finished model update.");
            if (RuntimeMessages(GH_RuntimeMessageLevel.Error).Any())
            {
                GhLogger.appendLine("Error list:");
                foreach (var error in RuntimeMessages(GH_RuntimeMessageLevel.Error))
                {
                    GhLogger.appendLine(error);
                }
            }


        //common exit point for all return cases
        EXIT:

            OperationProgressWindow.CancelClicked -= progressWindowCancelled;
            // Runs on every exit path; the progress window is closed even when it was never opened
            // in this solve.
            OperationProgressWindow.close();
            return;

        //exit point when the component was forcefully stopped
        FORCE_STOP:
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Component was forcefully disabled from running. Toggle" +
                                                             " the run state to reset it.");
            // After adding its remark, the forced stop goes through the same cleanup as every
            // other exit.
            goto EXIT;
        }

        /// <summary>
        /// Passes the updater as the message owner to the progress window.
        /// </summary>
        private void updaterOperationUpdate(object sender, ModelUpdaterOperationEventArgs e)
        {
            OperationProgressWindow.setMessage(sender, e.description);
        }

        /// <summary>
        /// Runs four checks in order and returns false at the first one that finds problems, so
        /// later checks are not reported until earlier ones pass. Returns true only when all four
        /// come back empty.
        /// </summary>
        private bool verifyAttributes(LPIModelData lpiModelData, ModellerInstance instance)
        {
            // Maps an attribute type to a label; the first type check that matches wins. Geometric
            // line types return null, so they are left out of messages. Unknown types throw
            // NotSupportedException, which SolveInstance reports as an unexpected error.
            string getAttributeUserFriendlyDescription(Type attributeType)
            {
                if (typeof(LPIMaterial).IsAssignableFrom(attributeType))
                    return "Material";
                else if (typeof(LPISection).IsAssignableFrom(attributeType))
                    return "Section";
                else if (typeof(LPILineMesh).IsAssignableFrom(attributeType))
                    return "Line mesh";
                else if (typeof(LPISurfaceMesh).IsAssignableFrom(attributeType))
                    return "Surface mesh";
                else if (typeof(LPIVolumeMesh).IsAssignableFrom(attributeType))
                    return "Volume mesh";
                else if (typeof(LPIGeometricSurface).IsAssignableFrom(attributeType))
                    return "Surface section";
                else if (typeof(LPIGeometricLine).IsAssignableFrom(attributeType))
                    return null;
                else if (typeof(LPILoad).IsAssignableFrom(attributeType))
                    return "Load";
                else if (typeof(LPISupport).IsAssignableFrom(attributeType))
                    return "Support";
                else if (typeof(LPIActivate).IsAssignableFrom(attributeType) ||
                    typeof(LPIDeactivate).IsAssignableFrom(attributeType))
                {
                    return "Activate/deactivate";
                }
                else
                    throw new NotSupportedException();
            }


            AttributeVerifier attributeVerifier = new AttributeVerifier(lpiModelData);

            // Each type in the list counts once. Example: [LPIMaterial, LPIMaterial, LPISection]
            // produces "2 material attributes have not been explicitly named." and "1 section
            // attributes have not been explicitly named." The method returns false even when every
            // entry was a geometric line type and no message was added.
            List<Type> attributeNames = attributeVerifier.getEmptyAttributeNames();
            if (attributeNames.Any())
            {
                var problematicTypesUserString = new List<string>();
                foreach (Type t in attributeNames)
                {
                    string desc = getAttributeUserFriendlyDescription(t);
                    if (!String.IsNullOrEmpty(desc))
                        problematicTypesUserString.Add(desc);
                }

                var grouped = from d in problematicTypesUserString group d by d;
                foreach (var group in grouped)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{group.Count()} {group.Key.ToLower()} attributes have not been explicitly named.");
                }
                return false;
            }

            // Each conflict pairs a name with the attribute types that use it; only the first type
            // decides the label in the message.
            var conflicts = attributeVerifier.getConflictingOutgoingAttributeNames();
            if (conflicts.Any())
            {
                foreach (var conflict in conflicts)
                {
                    string desc = getAttributeUserFriendlyDescription(conflict.Item2.First());
                    if (!String.IsNullOrEmpty(desc))
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, desc + " name " + conflict.Item1 + " cannot appear in more than 1 " + desc.ToLower() + " attribute.");
                }
                return false;
            }

            // Flags attributes that the model refers to by name but that the connected modeller
            // does not contain.
            var referredAttributes = attributeVerifier.getReferredAttributesNotInLiveModel((object)instance.modeller);
            if (referredAttributes.Any())
            {
                foreach (var att in referredAttributes)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Referred attribute " + att.name + " of type " + att.type + " does not exist in the live model.");
                }
                return false;
            }

            // Each result pairs the local attribute with its name; the label comes from the
            // attribute object's runtime type.
            var conflictingAttributes = attributeVerifier.findConflictingAttributesWithLiveModel((object)instance.modeller);
            if (conflictingAttributes.Any())
            {
                foreach (var att in conflictingAttributes)
                {
                    string desc = getAttributeUserFriendlyDescription(att.Item1.GetType());
                    if (!String.IsNullOrEmpty(desc))
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "A " + desc.ToLower() + " attribute named " + att.Item2 + " already exists in the model with a different type.");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only sets the flag; SolveInstance reacts at its next m_forceStop check, and later solves
        /// stay blocked until Run is toggled.
        /// </summary>
        private void progressWindowCancelled(Object sender, RoutedEventArgs e)
        {
            OperationProgressWindow.setMessage(this, "Cancelling");
            m_forceStop = true;
        }

        /// <summary>
        /// Builds an empty model that keeps the input model's unit set and analysis category,
        /// writes it as a script to a temporary file named after this component's GUID, and
        /// launches the modeller with that script. Returns false, with an error message, if the
        /// file cannot be written or the launch throws.
        /// </summary>
        private bool startFreshLorvilorAndCreateEmptyModel(string filename, LPIModelDataEx model)
        {
            //This is the easiest way to initialise a new model in this way.
            //There seems to be an issue when the model is initialised after the first openProject event.
            var tempLVBFilePath = TempFileManager.getTempFilename($"{this.InstanceGuid.toFlattenedString()}_init", "elvb");

            //create a new model with all of the settings from the prototype, then strip out the model content and write given
            var emptyModel = new LPIModelData(model.lpiModelData.unitSet, model.lpiModelData.analysisCategory);
            // The new-model settings carry the chosen file name, so the launched modeller creates
            // its model under that file.
            var settings = LPIWriterSettings.getDefaultNewModelSettings(filename);
            settings.encryptOutput = true;
            var writer = new LPIWriter(settings);
            var script = writer.getLPIForModel(emptyModel, null, null);

            if (writer.writeLPIToFile(script, tempLVBFilePath))
            {
                try
                {
                    LorvilorInstallation.tryRunLatestLorvilorM(new string[] { $"\"{tempLVBFilePath}\"" });
                }
                catch
                {

                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not run LORVILOR executable. Please make sure LORVILOR is installed and try again.");
                    return false;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not write LVB output file.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a title row, then two rows that each hold a label and a radio button. The default
        /// is set before the ValueChanged handlers and undo recording are attached, so it neither
        /// triggers a solution nor becomes an undo step.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);

            //Link mode stuff
            attributes.layoutControl.addRow(1);
            var lblMode = CustomLabelControl.getStandardTitleLabel("lblMode", "Link mode");
            lblMode.tooltip = new CustomControlTooltip("Mode menu", "Link mode settings.");
            attributes.layoutControl.addControl(0, 0, lblMode, TableLayoutJustify.Center);

            // Row 1 holds the whole-model label in column 0 and its radio button in column 1; row
            // 2 repeats this layout for modifications only.
            attributes.layoutControl.addRow(2, 3, 1);
            var lblModel = new CustomLabelControl("lblModel", 140, 20, "Whole model") { fillParent = true };
            lblModel.horizontalAlign = StringAlignment.Near;
            var tooltip = new CustomControlTooltip("Whole model radio button", "Use this mode if you want the" +
                " script to update the whole model in LORVILOR.");
            lblModel.tooltip = tooltip;
            m_updateWholeModel = new CustomRadioControl("optWholeModel");
            m_updateWholeModel.tooltip = tooltip;
            attributes.layoutControl.addControl(1, 0, lblModel, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(1, 1, m_updateWholeModel, TableLayoutJustify.Right);

            attributes.layoutControl.addRow(2, 3, 1);
            var lblModifications = new CustomLabelControl("lblModifications", 120, 20, "Modifications only") { fillParent = true };
            lblModifications.horizontalAlign = StringAlignment.Near;
            tooltip = new CustomControlTooltip("Modifications only radio button", "Use this mode if you want the script to update only the objects that were modified since the last link to LORVILOR. This may considerably speed up the linking process for large models.");
            lblModifications.tooltip = tooltip;
            m_updateOnlyModifiedGroups = new CustomRadioControl("optModificationsOnly");
            m_updateOnlyModifiedGroups.tooltip = tooltip;
            attributes.layoutControl.addControl(2, 0, lblModifications, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(2, 1, m_updateOnlyModifiedGroups, TableLayoutJustify.Right);

            // Modifications only is the default link mode; Read switches to whole model only when
            // that mode was saved.
            m_updateOnlyModifiedGroups.value = true;

            m_updateWholeModel.ValueChanged += linkModeChanged;
            m_updateOnlyModifiedGroups.ValueChanged += linkModeChanged;
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        /// <summary>
        /// Ignores the event for a button being turned off, so only the newly selected button
        /// triggers a new solution.
        /// </summary>
        private void linkModeChanged(object sender, RadioValueChangedEventArgs e)
        {
            if (e.value)
            {
                this.forceSolution();
            }
        }

        /// <summary>
        /// Starts from the default live-link settings. For a model this solve just created, it also
        /// allows existing analyses and load cases to be overwritten.
        /// </summary>
        internal static LPIWriterSettings getSettingsForLink(bool newModel)
        {
            var writerSettings = LPIWriterSettings.getDefaultLiveLinkSettings();
            if (newModel)
            {
                writerSettings.overwriteExistingAnalyses = true;
                writerSettings.overwriteExistingLoadcases = true;
            }
            return writerSettings;
        }

        /// <summary>
        /// The radio selection is saved as a LinkMode integer; the directory and file name may
        /// still be null if the user has not browsed yet.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            LinkMode mode = (m_updateWholeModel.value) ? LinkMode.WholeModel : LinkMode.ModificationsOnly;

            writer.SetString(STORED_LAST_DIR, m_lastBrowsedDirectory);
            writer.SetString(STORED_LAST_FILENAME, m_lastExportFilename);
            writer.SetInt32(STORED_LINK_MODE, (int)mode);

            return base.Write(writer);
        }
        /// <summary>
        /// Undo recording is paused so that restoring the saved mode is not recorded as a user
        /// action. Any exception from these reads is swallowed, and the values after the one that
        /// failed keep their current settings.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            //suspend recording of undos during read
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);
            try
            {
                m_lastBrowsedDirectory = reader.GetString(STORED_LAST_DIR);
                m_lastExportFilename = reader.GetString(STORED_LAST_FILENAME);
                LinkMode mode = (LinkMode)reader.GetInt32(STORED_LINK_MODE);

                if (mode.Equals(LinkMode.WholeModel))
                {
                    m_updateWholeModel.value = true;
                }
            }
            catch { }

            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
            return base.Read(reader);
        }

        #region browse for file
        /// <summary>
        /// Both dialogs filter for .mdl files and share the same initial-location logic.
        /// </summary>
        private DialogResult browseForSaveFilename(out string filename)
        {
            SaveFileDialog dialog = new SaveFileDialog()
            {
                Filter = "Model files|*.mdl",
                Title = "Save LORVILOR model"
            };

            return _browseForFilename(dialog, out filename);
        }

        private DialogResult browseForOpenFilename(out string filename)
        {
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Filter = "Model files|*.mdl",
                Title = "Open LORVILOR model"
            };

            return _browseForFilename(dialog, out filename);
        }

        /// <summary>
        /// The initial folder is the last browsed folder, otherwise the folder of the saved
        /// Grasshopper document, otherwise the dialog's own default. The directory and file name
        /// are remembered only when the user confirms a non-empty name; in every other case
        /// filename stays null.
        /// </summary>
        private DialogResult _browseForFilename(FileDialog dialog, out string filename)
        {
            filename = null;

            string grasshopperDocumentFilePath = Instances.ActiveDocument.FilePath;

            string initialLocation = m_lastBrowsedDirectory;
            if (String.IsNullOrEmpty(initialLocation) &&
                !String.IsNullOrEmpty(grasshopperDocumentFilePath))
            {
                initialLocation = Path.GetDirectoryName(grasshopperDocumentFilePath);
            }
            if (!String.IsNullOrEmpty(initialLocation))
            {
                dialog.InitialDirectory = initialLocation;
            }

            string initialFileName = String.IsNullOrEmpty(m_lastExportFilename) ? "" : m_lastExportFilename;
            dialog.FileName = initialFileName;
            DialogResult result = dialog.ShowDialog();

            if (result == DialogResult.OK && !String.IsNullOrEmpty(dialog.FileName))
            {
                m_lastBrowsedDirectory = Path.GetDirectoryName(dialog.FileName);
                m_lastExportFilename = Path.GetFileName(dialog.FileName);

                filename = dialog.FileName;
            }

            return result;
        }
        #endregion

        #region some async methods for modeller link
        
        /// <summary>
        /// Runs instance enumeration on a thread-pool task. ConfigureAwait(false) lets the method
        /// finish without returning to the UI thread, which SolveInstance is blocking in
        /// Task.WaitAny; resuming on that thread could not happen while it waits.
        /// </summary>
        internal static async Task<List<ModellerInstance>> WaitForRunningModellerInstanceAsync()
        {
            return await Task<List<ModellerInstance>>.Factory.StartNew(modellerInstances =>
                        ModellerInstanceManager.getAllRunningModellerInstances(GhLogger.logger), null).ConfigureAwait(false);
        }
        #endregion

        /// <summary>
        /// Logs a count that treats a null list as 0, then one line per instance: null entries and
        /// instances that have not initialised are logged as placeholders without version or file
        /// details.
        /// </summary>
        private void logInstances(List<ModellerInstance> instances)
        {
            GhLogger.appendLineWithTimestamp($"{GetType().Name}: Got info for {instances?.Count ?? 0} instances of LORVILOR.");
            if (instances != null && instances.Any())
            {
                GhLogger.appendLineWithTimestamp(GetType().Name + ": Instance list:");
                foreach (var instance in instances)
                {
                    if (instance == null)
                    {
                        GhLogger.appendLineWithTimestamp(GetType().Name + ": <null> instance");
                        continue;
                    }

                    if (!instance.hasInitialized)
                    {
                        GhLogger.appendLineWithTimestamp(GetType().Name + ": LORVILOR <busy>");
                        continue;
                    }

                    GhLogger.appendLineWithTimestamp($"{GetType().Name}: LORVILOR v{instance.versionMajor}.{instance.versionMinor} dbFile={instance.modelFilename} initialised={instance.hasInitialized}");
                }
            }
            else if (instances == null)
            {
                GhLogger.appendLineWithTimestamp(GetType().Name + ": Instances is null.");
            }
        }
    }
}
