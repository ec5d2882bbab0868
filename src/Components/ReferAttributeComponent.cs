/*
 * Defines a Grasshopper component that turns a name, a type and an optional assignment script into
 * a referred-attribute output, and produces nothing when either required text is missing or empty.
 * Its canvas attributes add one button. The click handler shows a threaded progress window and
 * polls for running LORVILOR instances on a background task under two timeouts. It opens the
 * attribute dialog only when exactly one instance is found and it has initialised. A cancel flag,
 * set by the progress window's cancel event and read inside the polling loop, is the state shared
 * between the window and the handler.
 */
using System.Drawing;
using System;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using pelrora.Goos;
using pelrora.UI;
using pelrora.CustomControls;
using BIMExport.LPIModelObjects;
using BIMExport.ModellerLink;
using pelrora.Parameters;
using BIMExport.UI;
using System.Windows;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace pelrora.Components
{


    public class ReferAttributeComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Refer attribute";
        public static readonly string HELPER_BUTTON_TITLE = "Show LORVILOR attributes";

        /// <summary>
        /// Set by the progress window's cancel handler and read once per polling pass; it is reset
        /// to false when the loop acts on it, so the next click starts clear.
        /// </summary>
        bool m_connectionCancelled = false;

        public ReferAttributeComponent() : base(COMPONENT_LONG_NAME, "RefAttr", "Refers to an attribute in the LORVILOR model. The attribute must be created in the model interactively or using prepended script before being referrable.",
            "LORVILOR", "2.Attributes")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.senary;
        protected override Bitmap Icon => Properties.Resources.refer_attribute;

        public override Guid ComponentGuid => new("0be06114-a851-45e8-9939-de2164f14bab");

        protected override bool showManualLink => false;
        protected override string helpDescriptionExtra => $"This is an advanced component and should be used with caution. Guidelines and examples can be " +
            $"found in the <a href=\"{getManualBookmarkedLink()}\" target=\"_blank\">manual page</a> and in the <a href=\"https://www.plugins.example/products/external_plugins/scripts/index.html\" target=\"_blank\">examples page</a>.";


        public override string pdfDestinationName => "nd_refer_attribute";


        public override void AddedToDocument(GH_Document document)
        {
            // Skipped when no canvas is active, leaving the scale factor as it was.
            if (Grasshopper.Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Grasshopper.Instances.ActiveCanvas);
            }

            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Disposes the custom control layout built in CreateAttributes before the base removal
            // runs.
            this.attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Attribute name in LORVILOR.", GH_ParamAccess.item);
            pManager.AddTextParameter("Type", "Type", $"Attribute type as recognised internally by LORVILOR " +
                $"(e.g. \"support\", \"geometric\", \"loading\", \"material\", \"mesh\", \"design\" etc). For further clarification please see the LORVILOR Grasshopper manual.", GH_ParamAccess.item);
            pManager.AddTextParameter("AssignLPI", "AsgLPI", $"Optional LPI script for the assignment of this attribute." +
                $"This script can be found in LORVILOR in the Text Output(LPI Commands) window upon assigning the attribute. For further clarification please see the LORVILOR Grasshopper manual.", GH_ParamAccess.item);

            // Only the assignment script may be left unconnected; a missing Name or Type makes
            // SolveInstance return early with no output.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new OtherAttributeParameter(), "Referred attribute", "RefAttr", "An attribute existing in the model referred by name and type.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = null, type = null, lpiAssign = null;
            // GetData returns false when no data arrives, so the component stops here without
            // adding the empty-text errors below.
            if (!DA.GetData(0, ref name)) return;
            if (!DA.GetData(1, ref type)) return;
            DA.GetData(2, ref lpiAssign);

            // Set to true by either failed check; both checks run before returning, so an empty
            // name and an empty type each add their own message.
            bool isValid = false;
            if (string.IsNullOrEmpty(name))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Name cannot be empty.");
                isValid = true;
            }
            if (string.IsNullOrEmpty(type))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Type cannot be empty.");
                isValid = true;
            }


            if (isValid) { return; }

            // lpiAssign stays null when the optional input is unconnected and is passed on as
            // null.
            LPIReferredAttribute refAttrib = new LPIReferredAttribute(name, type, lpiAssign);

            DA.SetData(0, new ReferredAttributeGoo(refAttrib));
        }



        public override void CreateAttributes()
        {
            // Replaces the default attributes with a custom control layout of one row holding a
            // single button that fills it.
            m_attributes = new CustomControlsAttributes(this);
            attributes.layoutControl.addRow(1);

            CustomButtonControl btnHelper = new CustomButtonControl("btnHelper", 60, 22);
            btnHelper.text = HELPER_BUTTON_TITLE;
            btnHelper.fillParent = true;
            btnHelper.tooltip = new CustomControlTooltip(HELPER_BUTTON_TITLE + " button", "Shows a dialog with all attributes in an open LORVILOR model. Requires a running instance of LORVILOR.");
            attributes.layoutControl.addControl(0, 0, btnHelper, TableLayoutJustify.Center);

            btnHelper.Clicked += helperClicked;
        }



        /// <summary>
        /// Runs on the calling thread and blocks it while polling; the progress window is shown on
        /// its own thread so it can still take the cancel click. The cancel handler is attached
        /// before any work and detached at the end on every path that returns normally.
        /// </summary>
        private void helperClicked(object? sender, GH_CanvasMouseEvent e)
        {
            OperationProgressWindow.showThreaded(new ExternalApplicationWindow(Grasshopper.Instances.DocumentEditor.Handle), true, true, true);
            OperationProgressWindow.CancelClicked += progressWindowCancelled;
            OperationProgressWindow.setMessage(this, "Connecting to LORVILOR");

            // A quick existence check avoids starting the background query when no instance is
            // running at all.
            bool existsModeller = ModellerInstanceManager.existsLorvilorInstance();
            if (!existsModeller)
            {
                showErrorMessageBox("No LORVILOR instance found.");
            }
            else
            {

                double msElapsed = 0;
                bool aborted = false;
                List<ModellerInstance> modellerInstances = new List<ModellerInstance>();
                // Each pass queries all instances again. The loop repeats while exactly one
                // instance is found whose entry is null or not yet initialised; every other
                // outcome either breaks with aborted set or ends the loop with one ready instance.
                do
                {
                    DateTime startingTime = DateTime.Now;

                    Task<List<ModellerInstance>> modellerInstancesTask = tryGetAllModellerInstances();

                    int timeOutSeconds = 30;
                    // Waits for whichever finishes first, the query or a 30 000 ms delay; a query
                    // still running afterwards is treated as a COM timeout and is not waited on
                    // further.
                    Task.WaitAny(Task.Delay(TimeSpan.FromMilliseconds(timeOutSeconds * 1000)), modellerInstancesTask);
                    if (!modellerInstancesTask.IsCompleted)
                    {
                        showErrorMessageBox($"Timeout: could not connect to Modeller via COM. Please make sure LORVILOR is running and try again.");
                        aborted = true;
                        break;
                    }

                    modellerInstances = modellerInstancesTask.Result;
                    if (modellerInstances == null || modellerInstances.Count == 0)
                    {
                        showErrorMessageBox("No running instance of LORVILOR found.");
                        aborted = true;
                        break;
                    }

                    // More than one instance is rejected because only the first entry would be
                    // used below.
                    if (modellerInstances.Count > 1)
                    {
                        showErrorMessageBox($"Multiple LORVILOR instances are running. Ensure that only the one you want to be query is running and try again.");
                        aborted = true;
                        break;
                    }

                    // Cancellation is only noticed after a query returns, so a cancel during a
                    // slow query takes effect after at most the 30 s wait.
                    if (m_connectionCancelled)
                    {
                        m_connectionCancelled = false;
                        aborted = true;
                        break;
                    }

                    // The sleep spaces the retries and is counted in the elapsed time, which is
                    // measured from the start of this pass.
                    Thread.Sleep(100);
                    msElapsed += (DateTime.Now - startingTime).TotalMilliseconds;

                    // The busy timeout is 30 * 1000 + 10 * 1000 = 40 000 ms of time summed across
                    // passes; for example, two passes of 25 000 ms each total 50 000 ms and abort
                    // with the busy message.
                    int timeoutMs = timeOutSeconds * 1000 + 10 * 1000;
                    if (msElapsed > timeoutMs)
                    {
                        showErrorMessageBox("Timeout: running instance of LORVILOR is busy. Please close all open dialogs and try again.");
                        aborted = true;
                        break;
                    }
                    //do not invoke methods while the modeller has not been initialised.
                } while (modellerInstances.Count == 1 && !(modellerInstances[0] != null && modellerInstances[0].hasInitialized));
                // Reaching here without aborting means the loop ended with one initialised
                // instance, so First() returns that instance.
                if (!aborted)
                {
                    //Modeller is fully initialised
                    ReferAttributeHelper.show(modellerInstances.First().modeller);
                }
            }

            //close progress window
            OperationProgressWindow.close();
            // Unsubscribing from the static event stops the window from keeping a reference to
            // this component after the click ends.
            OperationProgressWindow.CancelClicked -= progressWindowCancelled;
        }

        private void showErrorMessageBox(string message)
        {
            // Uses the helper button title as the caption, so every error from the click handler
            // appears under the same heading.
            MessageBox.Show(message, HELPER_BUTTON_TITLE, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Only updates the message and sets the flag; the polling loop in helperClicked decides
        /// when to stop.
        /// </summary>
        private void progressWindowCancelled(object? sender, RoutedEventArgs e)
        {
            OperationProgressWindow.setMessage(this, "Cancelling");
            m_connectionCancelled = true;
        }



        /// <summary>
        /// Runs the blocking instance lookup on a task so the caller can bound it with a timeout.
        /// ConfigureAwait(false) keeps the continuation off the calling context, which matters
        /// because helperClicked blocks that context while reading Result.
        /// </summary>
        internal static async Task<List<ModellerInstance>> tryGetAllModellerInstances()
        {
            return await Task.Factory.StartNew(modellerInstances => ModellerInstanceManager.getAllRunningModellerInstances(), null).ConfigureAwait(false);
        }

    }

}
