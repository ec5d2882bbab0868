/*
 * Grasshopper component that fetches beam/shell slice results from a linked model for one slice
 * utility and one loadcase, with an optional primary component. Six checkboxes (Fx to Mz) choose
 * which result components to request. SolveInstance passes these inputs to a
 * BeamShellSliceResultsExtractor and forwards its messages. If extraction succeeded, it writes one
 * branch per component into five aligned data trees, plus a trimmed text table. The checkboxes
 * exist only after CreateAttributes has filled m_checkboxes, and getCheckboxValues, Write, Read
 * and the change handler all rely on that array.
 */
using BIMExport.Logging;
using BIMExport.LPIModelObjects;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.Common;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;
using pelrora.Results;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace pelrora.Components
{
    public class BeamShellSliceResultsComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Beam/Shell Slice Results";
        private const string STORED_ENVELOPE_TYPE = "Stored_EnvelopeType";
        private readonly string STORED_CONDITIONS = "Stored_FixedConditions";
        /// <summary>
        /// Slot i holds the checkbox for header i (Fx, Fy, Fz, Mx, My, Mz) and is matched by index
        /// to Results.Common.beamShellSliceComponentNames[i]; the slots are filled in
        /// CreateAttributes.
        /// </summary>
        private CustomCheckboxControl[] m_checkboxes = new CustomCheckboxControl[6];

        public BeamShellSliceResultsComponent()
          : base(COMPONENT_LONG_NAME,
                "Supp",
                "Enables getting results for Beam/Shell Slice Resultants utilities from linked LORVILOR model.",
                "LORVILOR", "6.Results")
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }

        protected override System.Drawing.Bitmap Icon { get { return Resources.beam_shell_slice_results; } }

        public override System.Guid ComponentGuid
        {
            get { return new System.Guid("2d1fe4d2-bd49-4640-ad62-b3bb3323ec1a"); }
        }

        public override string pdfDestinationName
        {
            get { return "nd_beam_shell_slice_results"; }
        }

        public override void AddedToDocument(GH_Document document)
        {
            // The scale factor is only initialised when a canvas exists, so the component can
            // still be added to a document with no active canvas.
            if (Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
            }
            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Disposes the layout control built in CreateAttributes before the base removal runs.
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            string linkedInstanceParamTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "LORVILOR model connected with a live link to this script.",
                false,
                new[] { LinkComponent.COMPONENT_LONG_NAME, SolveComponent.COMPONENT_LONG_NAME }
            );
            pManager.AddParameter(new LinkedLorvilorInstanceParameter(), "Linked model", "LnkMdl", linkedInstanceParamTooltip, GH_ParamAccess.item);
            
            string sliceResultantParamTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Beam/Shell slice utilities to get results for.",
                false,
                new[] { BeamShellSliceResultantsComponent.COMPONENT_LONG_NAME }
            );
            pManager.AddParameter(new BeamShellSliceResultantsParameter(), "Slice", "Sl", sliceResultantParamTooltip, GH_ParamAccess.item);

            string loadcaseParamTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Loadcase to get results for. For envelopes/smart combinations, the full loadcase name including Min/Max must be defined.",
                false,
                new[] { "Plain text (e.g. Panel)", LoadcaseComponent.COMPONENT_LONG_NAME }
            );
            pManager.AddParameter(new LoadcaseInputParameter(), "Loadcase", "LC", loadcaseParamTooltip, GH_ParamAccess.item);
            pManager.AddTextParameter("Primary component", "PrComp", "Primary component for envelopes/smart combinations. If left empty, max/min for each component individually will be assumed.", GH_ParamAccess.item);
            // Index 3 is the primary component; being optional, an unconnected input leaves
            // primaryFaceComponent null in SolveInstance.
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Slice", "Sl", "Slice utility names as a data tree with 2 paths {a;b}. The paths correspond to the results output.", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Locations", "Loc", "Results locations as a data tree with 2 paths {a;b}. The paths correspond to the results output.", GH_ParamAccess.tree);
            pManager.AddTextParameter("Loadcases", "LC", "Loadcases as a data tree with 2 paths {a;b}. The paths correspond to the results output.", GH_ParamAccess.tree);
            pManager.AddTextParameter("Components", "Sl", "Results components as a data tree with 2 paths {a;b}. The paths correspond to the results output.", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Results", "Res", "Results as a data tree with 2 paths {a;b}. Path a contains the results for all slice locations for each results component and b is the component's iteration index (i.e. when multiple inputs are connected to parameters that expect one e.g Loadcase).", GH_ParamAccess.tree);
            pManager.AddTextParameter("Table", "Tab", "Results in readable tabular form.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Builds the path {idBranch;iteration} shared by all five output trees; for example,
            // the third component in the second iteration lands on {2;1}.
            Grasshopper.Kernel.Data.GH_Path getResultsTreePath(int idBranch) { return new Grasshopper.Kernel.Data.GH_Path(new[] { idBranch, DA.Iteration }); }

            LinkedLorvilorInstanceGoo instanceGoo = null;
            BeamShellSliceResultantsGoo sliceUtility = null;
            IGH_Goo loadcaseInput = null;
            string primaryFaceComponent = null;

            // The linked model is mandatory: without it an error is raised and nothing is output.
            if (!DA.GetData(0, ref instanceGoo)) 
            { 
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Linked model is invalid.");
                return;
            }

            if (!DA.GetData(1, ref sliceUtility)) 
            { 
                if (sliceUtility == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid slice utility.");
                }
                return; 
            }

            // A missing loadcase ends the solve silently, with no runtime message.
            if(!DA.GetData(2, ref loadcaseInput)) { return; }

            // The return value is ignored on purpose, so an empty input keeps the value null,
            // which the extractor receives as "no primary component".
            DA.GetData(3, ref primaryFaceComponent);

            string resultsLoadcase;

            // The loadcase may come as a LoadcaseGoo, whose name is used, or as plain text used
            // verbatim; any other goo type is reported as an error.
            if (loadcaseInput is LoadcaseGoo loadCaseGoo)
            {
                if (loadCaseGoo == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one of the loadcases specified is invalid.");
                    return;
                }
                resultsLoadcase = loadCaseGoo.Value.name;
            }
            else if (loadcaseInput is GH_String ghStr)
            {
                resultsLoadcase = ghStr.Value;
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Could not convert { typeof(LoadcaseComponent).Name } to a loadcase.");
                return;
            }

            // Turns ticked checkboxes into component names in checkbox order; for example, Fx and
            // Mz ticked gives the names at indices 0 and 5. With nothing ticked, an empty array is
            // passed on.
            bool[] fixedConditions = getCheckboxValues();
            List<string> selectedComponents = new List<string>();

            for (int i = 0; i < fixedConditions.Length; i++)
            {
                if (fixedConditions[i] == true)
                {
                    selectedComponents.Add(Results.Common.beamShellSliceComponentNames[i]);
                }
            }
            
            BeamShellSliceResultsExtractor extractor = new BeamShellSliceResultsExtractor(
                instanceGoo.Value.modeller, 
                sliceUtility.Value.name, 
                resultsLoadcase, 
                selectedComponents.ToArray(), 
                primaryFaceComponent //may be null if not specified
            );

            BeamShellSliceResultsStorage allLocationResults = extractor.getResults();
            // Messages are forwarded before the success check, so a failed extraction still shows
            // its reasons on the component.
            if (extractor.hasMessages)
            {
                foreach ((MessageSeverity severity, string message) in extractor.getMessages())
                {
                    AddRuntimeMessage(Helpers.messageSeverityToGHMessageLevel(severity), message);
                }
            }

            // Returning here leaves every output unset for this iteration.
            if (!extractor.succeeded) return;
            //Exactly one location result is expected here
            BeamShellSliceResults locationResults = allLocationResults.getAllResults().First();

            var slUtilTree = new Grasshopper.DataTree<string>();
            var locTree = new Grasshopper.DataTree<double>();
            var loadCaseTree = new Grasshopper.DataTree<string>();
            var compTree = new Grasshopper.DataTree<string>();
            var resTree = new Grasshopper.DataTree<double>();

            int iBranch = 0;

            // Each requested component gets its own branch index, and the same path is used in all
            // five trees so items line up across outputs. For example, two components at 5
            // locations give branches {0;k} and {1;k}, each with 5 locations and 5 values.
            foreach (string compName in allLocationResults.components)
            {
                List<double> componentValues = new List<double>();
                // Reads the component's value at each location index, so each component's result
                // array must have at least locations.Length entries.
                for (int i = 0; i < locationResults.locations.Length; i++)
                {
                    componentValues.Add(locationResults.locationResultsPerComponent[compName][i]);
                }

                Grasshopper.Kernel.Data.GH_Path treePath = getResultsTreePath(iBranch);
                slUtilTree.Add(allLocationResults.sliceUtilityName, treePath);
                locTree.AddRange(locationResults.locations, treePath);
                loadCaseTree.Add(allLocationResults.loadcase, treePath);
                compTree.Add(compName, treePath);
                resTree.AddRange(componentValues, treePath);

                iBranch ++;
            }

            if (extractor.succeeded)
            {
                DA.SetDataTree(0, slUtilTree);
                DA.SetDataTree(1, locTree);
                DA.SetDataTree(2, loadCaseTree);
                DA.SetDataTree(3, compTree);
                DA.SetDataTree(4, resTree);
                // The text table is capped at 60000 characters, with a trim notice added when it
                // is cut.
                string tabularResults = Helpers.getTrimmedComponentTextualOutput(allLocationResults.getTabularResults(), "Output was trimmed due to its large size.", 60000);
                DA.SetData(5, tabularResults);
            }
        }

        /// <summary>
        /// Checkbox states are stored as one byte per checkbox, 1 for ticked and 0 for unticked, in
        /// checkbox order.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            //Store components
            byte[] checkboxValues = this.getCheckboxValues().Select(c => System.Convert.ToByte(c ? 1 : 0)).ToArray();
            writer.SetByteArray(STORED_CONDITIONS, checkboxValues);

            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Undo recording is paused so that restoring checkbox values does not become user undo
            // steps. It is resumed after either branch.
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);
            try
            {
                byte[] conditions;
                if (reader.ItemExists(STORED_CONDITIONS)){
                    conditions = reader.GetByteArray(STORED_CONDITIONS);
                }
                else
                {
                    // Older files without the stored key fall back to six zeros, meaning every
                    // checkbox is unticked.
                    conditions = new byte[6];
                }
                updateControls(conditions);
            }
            catch
            {
                // Any failure while reading also resets every checkbox to unticked, rather than
                // stopping the load.
                byte[] conditions = new byte[6];
                updateControls(conditions);
            }
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
            return base.Read(reader);
        }

        /// <summary>
        /// Index i of the array sets checkbox i, and any nonzero byte counts as ticked. The array
        /// must have no more than six entries, one per checkbox.
        /// </summary>
        private void updateControls(byte[] fixedConditions)
        {
            for (int i = 0; i < fixedConditions.Length; ++i)
                m_checkboxes[i].value = fixedConditions[i] == 0 ? false : true;
        }

        /// <summary>
        /// Builds three layout rows: the title label in row 0, the six header labels in row 1 and
        /// the six checkboxes in row 2. Column i of rows 1 and 2 shares the same header text. Undo
        /// recording starts only after all controls are added.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);
            attributes.layoutControl.addRow(1);

            var lblFixedDOFs = CustomLabelControl.getStandardTitleLabel("lblComponents", "Components");
            lblFixedDOFs.tooltip = new CustomControlTooltip("Components menu", "Select the components to get results for.");
            attributes.layoutControl.addControl(0, 0, lblFixedDOFs);

            attributes.layoutControl.addRow(6);
            List<string> headers = new List<string>{ "Fx", "Fy", "Fz", "Mx", "My", "Mz"};

            for (int i = 0; i < headers.Count; ++i)
            {
                var lblHeader = new CustomLabelControl("lbl" + headers[i], 24, 20, headers[i]);
                lblHeader.horizontalAlign = System.Drawing.StringAlignment.Center;
                lblHeader.tooltip = new CustomControlTooltip(headers[i] + " checkbox", headers[i] + " component.");
                attributes.layoutControl.addControl(1, i, lblHeader, TableLayoutJustify.Center);
            }

            attributes.layoutControl.addRow(6);
            for (int i = 0; i < 6; ++i)
            {
                var chkDOF = new CustomCheckboxControl("chk" + headers[i]);
                chkDOF.tooltip = new CustomControlTooltip(headers[i] + " checkbox", headers[i] + " component.");
                // Any checkbox change forces a new solution, so outputs follow the selection
                // straight away.
                chkDOF.ValueChanged += this.supportConditionsValueChanged;
                attributes.layoutControl.addControl(2, i, chkDOF, TableLayoutJustify.Center);
                m_checkboxes[i] = chkDOF;
            }

            //Start undo recording
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        private void envelopeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            Extensions.forceSolution(this);
        }

        private void supportConditionsValueChanged(object sender, System.EventArgs e)
        {
            Extensions.forceSolution(this);
        }

        /// <summary>
        /// Returns the current checkbox states in m_checkboxes order; the checkboxes must already
        /// have been created by CreateAttributes.
        /// </summary>
        private bool[] getCheckboxValues()
        {
            bool[] conds = new bool[6];
            for (int i = 0; i < m_checkboxes.Length; ++i)
                conds[i] = m_checkboxes[i].value;
            return conds;
        }
    }
}
