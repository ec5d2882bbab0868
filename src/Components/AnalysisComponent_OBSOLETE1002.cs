/*
 * Builds an analysis object from a name input, a list of loadcase name texts and a checkbox on the
 * component face that marks it as the base analysis. SolveInstance validates the name and splits
 * each loadcase text into lines. It collects warnings instead of stopping at the first problem,
 * and it outputs the analysis only if no warning was raised. The checkbox state is saved in the
 * document under a fixed key, and undo recording is paused while it is read back. Toggling the
 * checkbox forces a new solution, and SolveInstance, Write, Read and RemovedFromDocument all rely
 * on the controls created in CreateAttributes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;
using BIMExport.Common;

namespace pelrora.Components
{
    public class AnalysisComponent_OBSOLETE1002 : GH_Component
    {
        /// <summary>
        /// Created in CreateAttributes; its value is passed to each new analysis as the base flag
        /// and is persisted by Write and Read.
        /// </summary>
        private CustomCheckboxControl m_chkBaseAnalysis;
        /// <summary>
        /// Key for the checkbox state in the document archive; Write and Read must use the same
        /// string.
        /// </summary>
        private readonly String STORED_IS_BASE = "Stored_IsBaseAnalysis";

        public static readonly string COMPONENT_LONG_NAME = "Analysis";
        /// <summary>
        /// Initializes a new instance of the Analysis component class.
        /// </summary>
        public AnalysisComponent_OBSOLETE1002() : base(COMPONENT_LONG_NAME, "Analysis", "Define a structural analysis with its loadcases.", "LORVILOR", "5.Model") { }

        /// <summary>
        /// Typed view of the base attributes; it yields null unless m_attributes holds a
        /// CustomControlsAttributes, which CreateAttributes assigns.
        /// </summary>
        private CustomControlsAttributes attributes
        {
            get { return m_attributes as CustomControlsAttributes; }
        }

        public override GH_Exposure Exposure
        {
            // Hidden exposure keeps the component off the toolbar, while instances already placed
            // still load and solve.
            get { return GH_Exposure.hidden; }
        }

        /// <summary>
        /// Provides the component icon.
        /// </summary>
        protected override Bitmap Icon
        {
            get
            {
                return Resources.analysis;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("22832f04-c384-49fe-a262-d2ccacdf9661"); }
        }

        public override void AddedToDocument(GH_Document document)
        {
            // The scale factor for the drawn controls is initialised from the canvas only when one
            // is active.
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
            pManager.AddTextParameter("Name", "N", "Analysis descriptive name. Must be unique per model.", GH_ParamAccess.item);
            pManager.AddTextParameter("Loadcases", "LC", "List of loadcase names to be associated with the analysis.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new AnalysisParameter(), "Analysis", "An", "Analysis for a LORVILOR model.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string analysisName = null;
            List<string> loadCaseNames = new List<string>();
            bool hasErrors = false;

            if (!DA.GetData(0, ref analysisName))
            {
                return;
            }
            if (!DA.GetDataList(1, loadCaseNames))
            {
                return;
            }

            // First() is reached only when the name is not blank, so it cannot throw here; for
            // example "2D frame" is rejected because '2' is a digit.
            if (string.IsNullOrWhiteSpace(analysisName) || Char.IsDigit(analysisName.First()))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Analysis name cannot be an empty string or start with a number.");
                hasErrors = true;
            }
            if (analysisName.Contains(Environment.NewLine))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Analysis name cannot have multiple lines of text.");
                hasErrors = true;
            }

            // Each input item may hold several names on separate lines; for example an item with
            // the lines "Dead" and "Live" yields two names, and empty lines are dropped.
            List<string> loadcaseNames = new List<string>();
            foreach (var lc in loadCaseNames)
            {
                loadcaseNames.AddRange(lc.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            }
            // Drops whitespace-only entries such as "  ", which RemoveEmptyEntries keeps, so
            // First() below always sees a non-empty string.
            List<string> realLoadcaseNames = loadcaseNames.Where(n => !string.IsNullOrWhiteSpace(n))
                                                            .ToList();

            // Warns when any remaining name starts with a digit, or when nothing is left at all,
            // for example when the inputs hold only blank lines.
            if (!realLoadcaseNames.All(n => !Char.IsDigit(n.First())) || !realLoadcaseNames.Any())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Loadcase names cannot be an empty string or start with a number.");
                hasErrors = true;
            }

            // The analysis is built even after earlier warnings, so duplicate loadcase names are
            // still reported in the same run.
            GHAnalysis analysis = new GHAnalysis(analysisName, m_chkBaseAnalysis.value, false);
            foreach (var lcName in realLoadcaseNames)
            {
                // A RestrictedByLPIException from addLoadcase is reported as a duplicate-name
                // warning and the loop goes on, so each offending name adds its own warning.
                try
                {
                    analysis.addLoadcase(lcName);
                }
                catch (RestrictedByLPIException)
                {

                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Loadcase names must be unique within an analysis.");
                    hasErrors = true;
                }
            }

            // Any warning above leaves the output empty, so downstream components never receive a
            // partly valid analysis.
            if (hasErrors)
            {
                return;
            }

            // The goo carries this component's instance id and the current tick count alongside
            // the analysis.
            var analysisGoo = new AnalysisGoo(analysis, InstanceGuid, DateTime.Now.Ticks);
            DA.SetData(0, analysisGoo);
        }

        #region serialising component specific data

        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean(STORED_IS_BASE, m_chkBaseAnalysis.value);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // Pausing undo recording keeps the value restored from the file from becoming an undo
            // step; recording resumes even when the key is missing, because the catch swallows the
            // failure.
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);

            try
            {
                // A document saved without this key leaves the checkbox at its current value.
                m_chkBaseAnalysis.value = reader.GetBoolean(STORED_IS_BASE);
            }
            catch { }

            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);

            return base.Read(reader);
        }
        #endregion

        #region custom component layout
        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);

            // One row with two cells weighted 4:1, holding the label on the left and the checkbox
            // on the right.
            attributes.layoutControl.addRow(2, new double[] { 4f, 1f });

            CustomLabelControl lblBase = new CustomLabelControl("lblBase", 70, 20, "Base analysis");

            m_chkBaseAnalysis = new CustomCheckboxControl("chkBase");

            CustomControlTooltip baseTooltip = new CustomControlTooltip("Base analysis checkbox", "Enable to set this as the base analysis for the model. Attributes assigned to the base analysis (e.g. materials, sections etc) are automatically assigned to all analyses. Only one analysis can be base in a model.");

            lblBase.tooltip = baseTooltip;
            m_chkBaseAnalysis.tooltip = baseTooltip;

            attributes.layoutControl.addControl(0, 0, lblBase, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(0, 1, m_chkBaseAnalysis, TableLayoutJustify.Right);

            // The default is set before the handler is attached, so initialising it does not
            // trigger a solution.
            m_chkBaseAnalysis.value = false;
            m_chkBaseAnalysis.ValueChanged += baseAnalysisChanged;

            // Recording starts only after all controls and their defaults are in place.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        private void baseAnalysisChanged(Object sender, EventArgs e)
        {
            // Recomputes so that the output analysis reflects the new base flag.
            Common.Extensions.forceSolution(this);
        }

        #endregion
    }
}
