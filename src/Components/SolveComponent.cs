/*
 * A Grasshopper component that solves analyses in a live-linked LORVILOR model and passes the same
 * link on. Analysis names come either from the model's full analysis list, when the "Solve all"
 * checkbox is ticked, or from the Analyses input, which accepts analysis goo or newline-separated
 * text. The local solveAnalyses function checks that every name exists. It then unlocks, updates
 * and saves the mesh, solves each analysis that reports it needs solving, reopens results and
 * restores the mesh lock. CreateAttributes builds the checkbox, so it must run before
 * SolveInstance, Write or Read use m_chkSolveAll. Write and Read persist the checkbox state.
 */
using BIMExport.ModellerLink;
using BIMExport.UI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.Parameters;
using pelrora.Properties;
using pelrora.Common;
using pelrora.Goos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace pelrora.Components
{
    public class SolveComponent : LorvilorComponent
    {
        //-------- Constructor --------//

        public SolveComponent() : base(COMPONENT_LONG_NAME, "Solve", "Solve the specified analyses in a linked LORVILOR model.", "LORVILOR", "5.Model") { }

        //-------- Static --------//

        public static readonly string COMPONENT_LONG_NAME = "Solve";

        /// <summary>
        /// Key for the checkbox state in the saved document; Read only applies it when the key
        /// exists, so files saved without it keep the default of false.
        /// </summary>
        private const string STORED_SOLVE_ALL = "Stored_SolveAll";

        //-------- Custom UI --------//

        private CustomCheckboxControl m_chkSolveAll;

        //-------- Methods --------//

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.tertiary;
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return pelrora.Properties.Resources.solve;
            }
        }

        public override System.Guid ComponentGuid
        {
            get
            {
                return new System.Guid("a53066a1-c2ea-4124-8f9d-bccf31ece50a");
            }
        }

        public override string pdfDestinationName
        {
            get
            {
                return "nd_solve";
            }
        }

        public override void AddedToDocument(GH_Document document)
        {
            if (Grasshopper.Instances.ActiveCanvas != null)
            {
                pelrora.CustomControls.CustomControlGraphics.initScaleFactor(Grasshopper.Instances.ActiveCanvas);
            }
            base.AddedToDocument(document);
        }

        /// <summary>
        /// Disposes the layout control that CreateAttributes built, before the base removal runs.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            string msgLinkedLorvilorInstance = ComponentTooltips.buildInputParameterTooltipDescription(
                "LORVILOR model connected with a live link to this script.",
                false, new string[] { LinkComponent.COMPONENT_LONG_NAME }
            );
            pManager.AddParameter(new LinkedLorvilorInstanceParameter(), "Linked model", "LnkMdl", msgLinkedLorvilorInstance, GH_ParamAccess.item);

            string msgAnalyses = ComponentTooltips.buildInputParameterTooltipDescription(
                "Specify the analyses which will be solved.",
                false, new string[] { "Plain text (e.g. Panel)", AnalysisComponent.COMPONENT_LONG_NAME }
            );
            pManager.AddParameter(new AnalysisInputParameter(), "Analyses", "An", msgAnalyses, GH_ParamAccess.list);

            // Index 1 is the Analyses input; making it optional lets the component run with Solve
            // all ticked and nothing wired, while an unticked, empty input later ends in the "No
            // analyses specified" warning.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new LinkedLorvilorInstanceParameter(), "Linked model", "LnkMdl", "LORVILOR model connected with live link to this script.", GH_ParamAccess.item);
        }     

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            LinkedLorvilorInstanceGoo linkedModel = null;
            List<IGH_Goo> analysesToSolve = new List<IGH_Goo>();

            // Without a linked model nothing else runs and the output stays empty.
            if (!DA.GetData(0, ref linkedModel))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Linked model is invalid.");
                return;
            }

            DA.GetDataList(1, analysesToSolve);

            // Calling db() is a reachability probe; only COMExceptions that
            // isServerUnavailableException accepts are turned into a warning, and any other
            // exception propagates out of SolveInstance.
            try
            {
                // make sure the linked instance is still reachable
                dynamic db = linkedModel.Value.modeller.db();
            }
            catch (COMException e) when (COMExceptions.isServerUnavailableException(e))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Linked LORVILOR instance unavailable. Please re-run the Live link component to connect to a LORVILOR instance.");
                return;
            }

            List<string> analyses = new List<string>();

            // When ticked, the Analyses input is ignored entirely and every analysis name in the
            // model database is used.
            if (m_chkSolveAll.value)
            {
                dynamic db = linkedModel.Value.modeller.db();

                object[] allAnalyses = db.getAnalyses();

                foreach (dynamic analysis in allAnalyses)
                {
                    analyses.Add(analysis.getName());
                }
            }
            else
            {
                // convert analysis Goo and strings to a list of strings to be processed in the link.solveAnalysis method
                foreach (IGH_Goo analysisGoo in analysesToSolve)
                {
                    // Each item is tried as AnalysisGoo first, then as GH_String; items of any
                    // other type are silently skipped.
                    AnalysisGoo gooAnalysis = analysisGoo as AnalysisGoo;

                    if (gooAnalysis != null)
                    {
                        analyses.Add(gooAnalysis.Value.name);
                        continue;
                    }

                    GH_String gooString = analysisGoo as GH_String;

                    if (gooString != null)
                    {
                        // Text is split on Environment.NewLine with empty entries removed, so
                        // "A\r\n\r\nB" gives A and B; a line of only spaces survives the split and
                        // trips the check below.
                        string[] separatedAnalyses = gooString.Value.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                        analyses.AddRange(separatedAnalyses);
                    }
                }

                // This rejects the whole run before the model is touched if any name is null or
                // whitespace, including an empty name coming from AnalysisGoo.
                if (analyses.Any(analysis => String.IsNullOrWhiteSpace(analysis)))
                {
                    // an empty string is an invalid analysis name
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Analysis names cannot be an empty string.");
                    return;
                }

                analyses = analyses.Where(analysis => !string.IsNullOrWhiteSpace(analysis)).ToList();
            }

            // Local function that captures linkedModel and this component; it returns true only
            // when every name exists and every attempted solve returns 0, and it reports any
            // exception as an error instead of throwing.
            bool solveAnalyses(List<string> _analyses)
            {
                try
                {
                    dynamic db = linkedModel.Value.modeller.db();

                    bool _solveSuccess = true;

                    foreach (string analysis in _analyses)
                    {
                        // All names are validated before the model is changed, so one missing name
                        // leaves the mesh lock, mesh and saved file untouched, and each missing
                        // name gets its own error.
                        if (!db.existsAnalysis(analysis))
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Analysis " + analysis + " does not exist in the live model.");
                            _solveSuccess = false;
                        }
                    }

                    if (!_solveSuccess)
                    {
                        return false;
                    }

                    // LORVILOR automatically locks mesh after solution; ensure the mesh is unlocked before solving
                    bool isMeshLocked = db.isMeshLocked();

                    db.setMeshLock(false);

                    // do this in a single update; updating the mesh inside the for loop below will cause any results
                    // lost generation when solving subsequent analyses. However on some machines it has been observed
                    // that solving fails without explicitly updating the mesh; hence keep updateMesh here.
                    db.updateMesh();

                    // Saves the model after the mesh update and before any analysis is solved.
                    db.save();

                    foreach (string analysis in _analyses)
                    {
                        OperationProgressWindow.setMessage(this, String.Format("Solving analysis {0}", analysis));

                        dynamic doc = db.getAnalysis(analysis);

                        // Analyses that do not need solving only get a Blank-level note; they do
                        // not affect the success result.
                        if (doc.needsSolving(true, null))
                        {
                            // Existing results are closed before solving; openAllResults reopens
                            // them after the loop.
                            doc.closeResults();

                            // A nonzero return is treated as failure, but the loop continues with
                            // the remaining analyses.
                            int res = doc.solve(true);

                            if (res != 0)
                            {
                                // do not abort the scripts if a single analysis fails to solve
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Analysis " + analysis + " failed to solve.");
                                _solveSuccess = false;
                            }
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Skipped solution for analysis " + analysis + " (up to date).");
                        }

                    }

                    // These two calls run only when the try block reached this point without an
                    // exception.
                    db.openAllResults(false);
                    db.setMeshLock(isMeshLocked);

                    return _solveSuccess;
                }
                catch (Exception e)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not solve the analyses in the live model: " + e.Message);
                    return false;
                }
            }

            // This also catches the Solve all case when the model has no analyses.
            if (!analyses.Any())
            {
                // make sure there are any analyses left after filtering for whitespace and nulls
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No analyses specified to solve.");
                return;
            }

            // The progress window is shown only outside QA runs and when a document editor exists;
            // setMessage and close are still called in either case.
            if (!BIMExport.GlobalHelpers.isQArun() && Grasshopper.Instances.DocumentEditor != null)
            {
                OperationProgressWindow.showThreaded(new ExternalApplicationWindow(Grasshopper.Instances.DocumentEditor.Handle), true, true, false);
            }

            OperationProgressWindow.setMessage(this, "Connecting to LORVILOR");

            // The output is set only on full success, so any missing name, failed solve or
            // exception leaves the output empty.
            if (solveAnalyses(analyses))
            {
                DA.SetData(0, linkedModel);
            }

            OperationProgressWindow.close();
        }

        /// <summary>
        /// Stores the checkbox state before the base data, under the same key Read looks for.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean(STORED_SOLVE_ALL, m_chkSolveAll.value);
            return base.Write(writer);
        }

        /// <summary>
        /// Undo recording is paused so the restored value is not recorded as a user action; if
        /// reading throws, the checkbox falls back to false and recording still resumes.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);
            try
            {
                if (reader.ItemExists(STORED_SOLVE_ALL))
                {
                    m_chkSolveAll.value = reader.GetBoolean(STORED_SOLVE_ALL);
                }
            }
            catch
            {
                m_chkSolveAll.value = false;
            }
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
            return base.Read(reader);
        }

        /// <summary>
        /// Builds a single row of two columns with width ratio 4:1, holding the label on the left
        /// and the checkbox on the right, both sharing one tooltip.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);

            attributes.layoutControl.addRow(2, new double[] { 4, 1 });

            CustomLabelControl lblSolveAll = new CustomLabelControl("lblSolveAll", 70, 20, "Solve all");

            m_chkSolveAll = new CustomCheckboxControl("chkSolveAll");

            CustomControlTooltip solveAllTooltip = new CustomControlTooltip(
                "Solve all checkbox",
                "Enable to solve all analyses in the live model every time this component runs. When checked, the component will run a solution."
            );

            lblSolveAll.tooltip = solveAllTooltip;
            m_chkSolveAll.tooltip = solveAllTooltip;

            attributes.layoutControl.addControl(0, 0, lblSolveAll, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(0, 1, m_chkSolveAll, TableLayoutJustify.Right);

            // The default is assigned before solveAllChanged is attached, so this assignment
            // cannot trigger a recompute through that handler.
            m_chkSolveAll.value = false;

            m_chkSolveAll.ValueChanged += solveAllChanged;

            // Undo recording starts only after the controls are placed and initialised.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        /// <summary>
        /// Only ticking the checkbox forces a recompute; unticking does not re-run the component.
        /// </summary>
        private void solveAllChanged(object sender, EventArgs e)
        {
            if (m_chkSolveAll.value)
            {
                this.forceSolution();
            }
        }

        private void analysisCategorySelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            this.forceSolution();
        }

        private void unitsSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            this.forceSolution();
        }
    }
}
