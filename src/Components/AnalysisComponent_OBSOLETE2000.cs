/*
 * Validates an analysis name and a list of loadcase names, then outputs an AnalysisGoo that wraps
 * a GHAnalysis built from them together with the state of a "Base analysis" checkbox drawn on the
 * component. The gravity list is read only so it can be validated, and a warning says it is not
 * applied. The name and raw loadcase list from the last successful solve are kept in fields, so
 * the timestamp handed to the goo changes only when those inputs change. The checkbox is created
 * in CreateAttributes and its value is saved in Write and restored in Read. Read and SolveInstance
 * both dereference that checkbox and the layout control, so they depend on CreateAttributes having
 * run first.
 */
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static pelrora.CustomControls.UndoRedo.CustomControlUndo;
using Grasshopper.Kernel.Special;
using System.Linq.Expressions;
using System.Drawing.Text;
using pelrora.DataModels;
using pelrora.Goos;
using Rhino;
using pelrora.CustomControls;
using static pelrora.Common.Extensions;

namespace pelrora.Components
{
    public class AnalysisComponent_OBSOLETE2000 : GH_Component
    {
        #region fields

        public static readonly string COMPONENT_LONG_NAME = "Analysis";

        CustomCheckboxControl m_chkBaseAnalysis;

        /// <summary>
        /// Snapshot of the inputs from the last solve that produced output. m_lastModified holds
        /// DateTime ticks. On the first successful solve m_lastName is still null and the name is
        /// never blank, so ticks are always assigned before any goo is emitted.
        /// </summary>
        string m_lastName;
        List<string> m_lastLoadcases = new List<string>();
        long m_lastModified = -1;

        /// <summary>
        /// Archive key for the checkbox value, shared by Write and Read.
        /// </summary>
        readonly string STORED_IS_BASE = "Stored_IsBaseAnalysis";

        #endregion
        #region constructors

        public AnalysisComponent_OBSOLETE2000() : base(
            COMPONENT_LONG_NAME,
            "Analysis",
            "Define a structural analysis with its loadcases.",
            "LORVILOR",
            "5.Model")
        { }

        #endregion
        #region properties

        CustomControlsAttributes attributes => m_attributes as CustomControlsAttributes;

        #endregion
        #region GH_Component overrides

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override Bitmap Icon => Properties.Resources.analysis;

        public override Guid ComponentGuid => new Guid("{2600F01D-B196-4967-83F1-414C7F7CF82F}");

        public override void AddedToDocument(GH_Document document)
        {
            // Scaling is initialised only when a canvas exists, so a document loaded without one
            // skips this step.
            if (Instances.ActiveCanvas != null) CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // The layout control belongs to the custom attributes and is released here when the
            // component leaves the document.
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Analysis descriptive name. Must be unique per model.", GH_ParamAccess.item);
            pManager.AddTextParameter("Loadcases", "LC", "List of loadcase names to be associated with the analysis.", GH_ParamAccess.list);

            var gravityTooltip = ComponentTooltips.buildInputParameterTooltipDescription("Add gravity to specific loadcases or the entire analysis.", false, GravityComponent_OBSOLETE2000.COMPONENT_LONG_NAME);

            pManager.AddParameter(new Parameters.GravityParameter(), "Gravity", "Grav", gravityTooltip, GH_ParamAccess.list);
            // Because gravity is optional, GetDataList at index 2 returns false when nothing is
            // wired, and the null check below is skipped.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Parameters.AnalysisParameter(), "Analysis", "An", "Analysis for a LORVILOR model.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = null;
            var loadcases = new List<string>();
            var gravities = new List<GravityGoo>();

            // A missing name or loadcase list ends the solve without output or error messages.
            if (!DA.GetData<string>(0, ref name)) return;
            if (!DA.GetDataList(1, loadcases)) return;

            var validationErrors = false;

            var hasGravityInput = DA.GetDataList(2, gravities);

            // Null entries are gravity items that could not be read as GravityGoo.
            if (hasGravityInput && gravities.Any(g => g == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least 1 of the gravity loads is invalid.");
                validationErrors = true;
            }

            // IsNullOrWhiteSpace short-circuits first, so First() only runs on a non-empty string.
            // For example, "1st floor" is rejected and "Floor 1" passes.
            if (string.IsNullOrWhiteSpace(name) || char.IsDigit(name.First()))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Analysis name cannot be an empty string or start with a number.");
                validationErrors = true;
            }

            if (name.Contains(Environment.NewLine))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Analysis name cannot have multiple lines of text.");
                validationErrors = true;
            }

            var splitLoadcases = new List<string>();

            // A single text item may hold several names separated by Environment.NewLine, so "DL"
            // + NewLine + "LL" becomes two loadcases. RemoveEmptyEntries drops blank segments that
            // come from doubled separators.
            foreach (var loadcase in loadcases)
            {
                splitLoadcases.AddRange(loadcase.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            }

            var loadcaseNameList = splitLoadcases
                .Where(n => !string.IsNullOrWhiteSpace(n)).ToList();

            // Whitespace-only names were filtered out above, so First() is safe. An empty list
            // also fails. For example, ["DL", "2LL"] is rejected.
            if (!loadcaseNameList.All(n => !char.IsDigit(n.First())) || !loadcaseNameList.Any())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loadcase names cannot be an empty string or start with a number.");
                validationErrors = true;
            }

            // Compares against the raw, unsplit loadcase list using count plus membership, so
            // reordering the same items does not count as a modification.
            bool inputsWereModified()
            {
                if (!string.Equals(name, m_lastName))
                    return true;

                if (m_lastLoadcases.Count != loadcases.Count)
                    return true;

                foreach (var loadcase in loadcases)
                {
                    if (!m_lastLoadcases.Contains(loadcase))
                        return true;
                }

                return false;
            }

            // The validation checks above each add their own message before this single return, so
            // the user sees every error from one solve at once.
            if (validationErrors) return;

            // Duplicates are detected by comparing the list size with its set size, using
            // case-sensitive string equality. For example, ["DL", "LL", "DL"] gives 3 against 2
            // and is rejected.
            if (loadcaseNameList.Count != loadcaseNameList.ToHashSet().Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loadcase names must be unique within an analysis.");
                return;
            }

            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Obsolete component does not process gravity loads. Please upgrade the component to a later version.");

            var analysis = new GHAnalysis(name, m_chkBaseAnalysis.value, false);

            foreach (var loadcaseName in loadcaseNameList.ToHashSet())
            {
                analysis.addLoadcase(loadcaseName);
            }

            // Only a change to the name or loadcases refreshes the timestamp. Toggling the base
            // checkbox re-solves but keeps the previous value.
            if (inputsWereModified())
                m_lastModified = DateTime.Now.Ticks;

            var goo = new AnalysisGoo(analysis, InstanceGuid, m_lastModified);

            DA.SetData(0, goo);

            // The snapshot is updated only after output is set, so failed solves leave the
            // previous state for the next comparison.
            m_lastName = name;
            m_lastLoadcases = loadcases;
        }

        #endregion
        #region serialisation

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean(STORED_IS_BASE, m_chkBaseAnalysis.value);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Setting the checkbox from the archive is kept out of the undo history by pausing
            // recording around it.
            stopRecordingUndoActions(attributes.layoutControl);

            // The catch leaves the checkbox at its default of false when the archive has no stored
            // value.
            try
            {
                m_chkBaseAnalysis.value = reader.GetBoolean(STORED_IS_BASE);
            }
            catch { }

            startRecordingUndoActions(attributes.layoutControl);
            return base.Read(reader);
        }

        #endregion
        #region component custom attributes

        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);

            // One row with two controls: the label in column 0 and the checkbox in column 1.
            attributes.layoutControl.addRow(2, 4, 1);

            var lblBase = new CustomLabelControl("lblBase", 70, 20, "Base analysis");

            m_chkBaseAnalysis = new CustomCheckboxControl("chkBaseAnalysis");
            var baseCheckboxTip = new CustomControlTooltip("Base analysis checkbox", "Enable to set this as the base analysis for the model. Attributes assigned to the base analysis (e.g. materials, sections etc) are automatically assigned to all analyses. Only one analysis can be base in a model.");

            lblBase.tooltip = baseCheckboxTip;
            m_chkBaseAnalysis.tooltip = baseCheckboxTip;

            attributes.layoutControl.addControl(0, 0, lblBase, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(0, 1, m_chkBaseAnalysis, TableLayoutJustify.Right);

            m_chkBaseAnalysis.value = false;

            // Toggling the checkbox triggers a new solution so the output goo picks up the new
            // base flag.
            m_chkBaseAnalysis.ValueChanged += baseAnalysisChanged;

            startRecordingUndoActions(attributes.layoutControl);
        }

        private void baseAnalysisChanged(object sender, EventArgs e)
        {
            this.forceSolution();
        }
        #endregion
    }

}
