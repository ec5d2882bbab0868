/*
 * Grasshopper component that builds a loadcase assignment scope for load assignments from three
 * optional inputs and an on-canvas checkbox. SolveInstance picks one of three scope kinds. An
 * analysis alone gives a scope over all its loadcases, and a loadcase alone gives a single
 * loadcase. A loadcase plus either an end loadcase or the ticked checkbox gives a range. The
 * checkbox is built in CreateAttributes, saved by Write and restored by Read, and toggling it
 * forces a new solution. SolveInstance reads the checkbox, so the attributes must exist before it
 * runs.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BIMExport.LPIModelObjects;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.Common;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;


namespace pelrora.Components
{
    public class LoadcaseAssignmentScopeComponent : LorvilorComponent
    {
        /// <summary>
        /// Assigned in CreateAttributes, not in the constructor. Until then it is null, and
        /// SolveInstance, Write and Read all dereference it.
        /// </summary>
        private CustomCheckboxControl m_chkUntilEnd;
        /// <summary>
        /// Archive key under which the checkbox state is saved and looked up.
        /// </summary>
        private const string STORED_UNTIL_END = "Stored_UntilEndOfAnalysis";

        public static readonly string COMPONENT_LONG_NAME = "Assignment scope";

        /// <summary>
        /// Represents the type of assignment scope require.
        /// </summary>
        enum ScopeType
        {
            Specific,
            /// <summary>
            /// Range covers both an explicit end loadcase and an open-ended range running to the
            /// end of the analysis.
            /// </summary>
            Range,
            All
        }

        public LoadcaseAssignmentScopeComponent()
            : base(
                COMPONENT_LONG_NAME, "AssignScope",
                "Create a loadcase assignment scope for load assignment. Enables advanced definition of loadcases for load assignment (loadcase range, all loadcases of analysis).",
                "LORVILOR", "3.Assignments"
            )
        { 
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Resources.loadcase_assignment_scope;
        public override Guid ComponentGuid => new Guid("83058148-b694-4d5d-a405-23a1230948da");

        public override string pdfDestinationName => "nd_assignment_scope";

        public override void AddedToDocument(GH_Document document)
        {
            // The scale factor for the custom control graphics is initialised only when a canvas
            // is active.
            if (Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
            }

            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Disposes the custom layout control held by this component's attributes before the
            // base removal runs.
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            var tooltipLoadcase = ComponentTooltips.buildInputParameterTooltipDescription(
                "Specifies a loadcase for load assignment. In case of loadcase range, this will be the starting loadcase.",
                false,
                new string[] { "Plain text (e.g. Panel)", LoadcaseComponent.COMPONENT_LONG_NAME }
            );

            var tooltipToLoadcase = ComponentTooltips.buildInputParameterTooltipDescription(
                "Ends a loadcase range that starts with the \"Loadcase\" parameter input.",
                false,
                new string[] { "Plain text (e.g. Panel)", LoadcaseComponent.COMPONENT_LONG_NAME }
            );

            var tooltipAnalysis = ComponentTooltips.buildInputParameterTooltipDescription(
                "Analysis name for assignments to all loadcases of an analysis.",
                false,
                new string[] { "Plain text (e.g. Panel)", AnalysisComponent.COMPONENT_LONG_NAME }
            );

            pManager.AddParameter(new LoadcaseInputParameter(), "Loadcase", "LC", tooltipLoadcase, GH_ParamAccess.item);
            pManager.AddParameter(new LoadcaseInputParameter(), "Loadcase to", "LCto", tooltipToLoadcase, GH_ParamAccess.item);
            pManager.AddParameter(new AnalysisInputParameter(), "Analyses", "An", tooltipAnalysis, GH_ParamAccess.item);

            // Every input is optional, so SolveInstance itself must report empty or conflicting
            // combinations.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(
                new LoadcaseAssignmentParameter(),
                "Assignment scope", "AssignSc",
                "Loadcase assignment scope for load assignments.",
                GH_ParamAccess.item
            );
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo loadcaseArg = null;
            IGH_Goo loadcaseToArg = null;
            IGH_Goo analysisArg = null;

            // Each input is read as IGH_Goo because it may be dedicated goo or plain text. Only
            // the presence flags drive the scope choice; conversion happens later.
            bool isLoadcase = DA.GetData<IGH_Goo>(0, ref loadcaseArg);
            bool isLoadcaseTo = DA.GetData<IGH_Goo>(1, ref loadcaseToArg);
            bool isAnalysis = DA.GetData<IGH_Goo>(2, ref analysisArg);
            // The checkbox acts as a fourth input and only matters when a start loadcase is
            // present.
            bool isUntilEnd = m_chkUntilEnd.value;

            ScopeType type = ScopeType.Specific;

            // An analysis combined with either loadcase input is an error. An analysis with the
            // checkbox ticked gives All, and the checkbox is ignored. With all three inputs empty,
            // even a ticked checkbox ends in the empty-input warning.
            if (isAnalysis)
            {
                if (isLoadcase || isLoadcaseTo)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Analysis cannot be specified simultaneously with other loadcase inputs.");
                    return;
                }

                type = ScopeType.All;
            }
            else if (isLoadcase)
            {
                if (isLoadcaseTo || isUntilEnd)
                {
                    type = ScopeType.Range;
                }
                else
                {
                    type = ScopeType.Specific;
                }
            }
            else if (isLoadcaseTo)
            {
                // This branch is reached only when Loadcase is empty, so the condition holds and
                // the error is always reported.
                if (!isLoadcase)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "\"Loadcase to\" can only be specified together with \"Loadcase\" to form a loadcase range.");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "All inputs are empty.");
                return;
            }

            LPILoadcaseAssignmentScope assignmentScope;
            switch (type)
            {
                case ScopeType.Specific:

                    // Conversion fails for goo that is neither loadcase data nor text.
                    if (!tryGetLoadcaseName(loadcaseArg, out string loadcaseName))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not convert loadcase.");
                        return;
                    }

                    // IsNullOrWhiteSpace also covers null and empty, so a name made only of spaces
                    // is refused as well.
                    if (string.IsNullOrEmpty(loadcaseName) || string.IsNullOrWhiteSpace(loadcaseName))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Loadcase name cannot be empty.");
                        return;
                    }

                    assignmentScope = new LPILoadcaseAssignmentScopeSpecific(loadcaseName);

                    break;

                case ScopeType.All:

                    string analysisName = null;

                    // An analysis may arrive as analysis data, whose name is used, or as text. Any
                    // other goo type leaves the name null and falls into the empty-name warning
                    // below.
                    if (analysisArg is AnalysisGoo analysisGoo)
                    {
                        if (analysisGoo is null)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid analysis specified.");
                            return;
                        }

                        analysisName = analysisGoo.Value.name;
                    }
                    else if (analysisArg is GH_String str)
                    {
                        analysisName = str.Value;
                    }

                    if (string.IsNullOrEmpty(analysisName))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Analysis name cannot be empty.");
                        return;
                    }

                    assignmentScope = new LPILoadcaseAssignmentScopeAll(analysisName);

                    break;

                case ScopeType.Range:

                    if (!tryGetLoadcaseName(loadcaseArg, out string loadcaseNameFrom))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not convert loadcase.");
                        return;
                    }

                    if (string.IsNullOrEmpty(loadcaseNameFrom))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Loadcase name cannot be empty.");
                        return;
                    }

                    // When the checkbox is ticked, a supplied end loadcase is ignored and the
                    // range is open-ended from the start loadcase.
                    if (isUntilEnd)
                    {
                        assignmentScope = new LPILoadcaseAssignmentScopeRange(loadcaseNameFrom);
                    }
                    else
                    {
                        // Reached only when "Loadcase to" was supplied, because Range without the
                        // checkbox is chosen only in that case.
                        if (!tryGetLoadcaseName(loadcaseToArg, out string loadcaseTo))
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not convert loadcase to.");
                            return;
                        }

                        if (string.IsNullOrEmpty(loadcaseTo) || string.IsNullOrWhiteSpace(loadcaseTo))
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Loadcase to name cannot be empty.");
                            return;
                        }

                        assignmentScope = new LPILoadcaseAssignmentScopeRange(loadcaseNameFrom, loadcaseTo);
                    }
                    break;

                default:
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unable to create loadcase scope. Please contact LORVILOR support.");
                    return;
            }
            
            DA.SetData(0, new LoadcaseAssignmentScopeGoo(assignmentScope));
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The checkbox state is written under its own key before the component's base data.
            writer.SetBoolean(STORED_UNTIL_END, m_chkUntilEnd.value);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Undo recording is paused so that restoring the saved value does not become an
            // undoable step. Because the catch swallows read errors, recording always resumes
            // below.
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);

            try
            {
                // Documents saved without the key, and any read error, reset the checkbox to
                // unticked.
                if (reader.ItemExists(STORED_UNTIL_END))
                {
                    m_chkUntilEnd.value = reader.GetBoolean(STORED_UNTIL_END);
                }
                else
                {
                    m_chkUntilEnd.value = false;
                }
            }
            catch
            {
                m_chkUntilEnd.value = false;
            }

            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);

            return base.Read(reader);
        }

        public override void CreateAttributes()
        {
            // Replaces the default attributes with ones that host a custom control layout. The
            // checkbox field is created here.
            m_attributes = new CustomControlsAttributes(this);

            // One row with two cells sized 4 to 1: the label goes on the left and the checkbox on
            // the right.
            attributes.layoutControl.addRow(2, new double[] { 4, 1 });

            CustomLabelControl lblControl = new CustomLabelControl("lblUntilEnd", 120, 20, "Until the end of analysis");
            m_chkUntilEnd = new CustomCheckboxControl("chkUntilEnd");

            var tooltip = new CustomControlTooltip("Until the end of analysis checkbox",
                "If checked, will create a loadcase range scope with the input from the \"Loadcase\" parameter as a starting loadcase until the end of the analysis.");

            // Label and checkbox share one tooltip object, so hovering either shows the same text.
            lblControl.tooltip = tooltip;
            m_chkUntilEnd.tooltip = tooltip;

            attributes.layoutControl.addControl(0, 0, lblControl, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(0, 1, m_chkUntilEnd, TableLayoutJustify.Right);

            // The default is set before the ValueChanged handler is attached, so this
            // initialisation does not trigger a solution.
            m_chkUntilEnd.value = false;

            m_chkUntilEnd.ValueChanged += untilEndChanged;

            // Recording starts only after the controls are built and initialised.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        private void untilEndChanged(object sender, EventArgs e)
        {
            // Each toggle re-runs SolveInstance. With a start loadcase and no end loadcase, this
            // switches the output between Specific and Range.
            this.forceSolution();
        }

        /// <summary>
        /// Tries to get the loadcase name from an input argument.
        /// </summary>
        /// <param name="goo"></param>
        /// <param name="loadcaseName"></param>
        /// <returns></returns>
        internal static bool tryGetLoadcaseName(IGH_Goo goo, out string loadcaseName)
        {
            // Loadcase goo gives its name and text gives its value, and both return true even if
            // the name is null or empty, so callers check emptiness themselves. Any other goo
            // type, including a null argument, returns false.
            loadcaseName = null;

            if (goo is LoadcaseGoo lcGoo)
            {
                if (lcGoo is null)
                {
                    return false;
                }

                loadcaseName = lcGoo.Value.name;
            }
            else if (goo is GH_String str)
            {
                loadcaseName = str.Value;
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
