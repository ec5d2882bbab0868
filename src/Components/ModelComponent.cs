/*
 * Builds the Grasshopper component that gathers members, analyses, assignments and utilities into
 * a single model output, together with a unit set and an analysis category chosen from two
 * dropdowns drawn on the component. CreateAttributes builds the dropdowns and sets their defaults.
 * SolveInstance reads both selections, checks every input and the unit choice, then hands
 * everything to GHToLpiModelDataConverter and outputs a ModelGoo holding the converted data and
 * the source data. Changing either dropdown forces a new solution. Write and Read store and
 * restore both selections in the document file. SolveInstance, Write and Read all use the dropdown
 * fields, so CreateAttributes must have run before any of them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using pelrora.Common;
using pelrora.Converter;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.DataModels;
using BIMExport;
using BIMExport.LPIModelObjects;
using pelrora.Properties;
using Rhino;


namespace pelrora.Components
{
    public class ModelComponent : LorvilorComponent
    {
        /// <summary>
        /// Public so other components can name this one in their input tooltips.
        /// </summary>
        public static readonly string COMPONENT_LONG_NAME = "LORVILOR Model";

        /// <summary>
        /// Keys under which Write stores the two dropdown selections and Read looks them up;
        /// renaming either makes saved files lose their selection.
        /// </summary>
        private const string STORED_UNITS = "Stored_Units";
        private const string STORED_ANALYSIS_CATEGORY = "Stored_AnalysisCategory";

        /// <summary>
        /// Created in CreateAttributes and null before it runs; every read of the selections goes
        /// through these two controls.
        /// </summary>
        private CustomDropdownListControl m_unitsList;
        private CustomDropdownListControl m_analysisCategoryList;

        /// <summary>
        /// Holds the result of the latest conversion; it is overwritten on each solve that reaches
        /// the converter, even when the converter reports errors.
        /// </summary>
        private LPIModelDataEx m_lpiModelDataEx;

        public ModelComponent()
          : base(COMPONENT_LONG_NAME, "LORVILORModel", "Create a LORVILOR model and define its contents. This component aggregates all members, analyses and assignments for a model and will be placed at the end of the script.", "LORVILOR", "5.Model")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon => Resources.model;

        public override Guid ComponentGuid
        {
            get { return new Guid("90d87a33-2a6f-43ef-924e-7a80938e2e33"); }
        }

        public override string pdfDestinationName => "nd_model";

        /// <summary>
        /// Registers the component with ModelUnitsAwareComponents for this document, and sets the
        /// control scale factor from the active canvas only when a canvas exists.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            ModelUnitsAwareComponents.registerComponent(document, this);

            if (Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
            }

            base.AddedToDocument(document);
        }

        /// <summary>
        /// Deregisters from the same registry used in AddedToDocument, so both calls must stay
        /// paired.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            ModelUnitsAwareComponents.deregisterComponent(document, this);

            // Disposes the layout control built in CreateAttributes before the base removal runs.
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            string memberInputParameterTooltip = ComponentTooltips.buildInputParameterTooltipDescription("Structural members for the model (Use shift to connect multiple members).",
                                                                    false,
                                                                    PointMemberComponent.COMPONENT_LONG_NAME,
                                                                    LineMemberComponent.COMPONENT_LONG_NAME,
                                                                    SurfaceMemberComponent.COMPONENT_LONG_NAME,
                                                                    VolumeMemberComponent.COMPONENT_LONG_NAME,
                                                                    RigidLinkComponent.COMPONENT_LONG_NAME);
            // Index 0. The indices used in SolveInstance and in the Optional flags below depend on
            // this order of registration.
            pManager.AddParameter(new MemberParameter(), "Member", "Mem", memberInputParameterTooltip, GH_ParamAccess.list);

            string analysisInputParameterTooltip = ComponentTooltips.buildInputParameterTooltipDescription("Analyses for the LORVILOR model. At most one analysis may be marked as base analysis. If none are marked, the first analysis in order will be set as the base analysis.",
                                                                    false,
                                                                    AnalysisComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new AnalysisParameter(), "Analyses", "An", analysisInputParameterTooltip, GH_ParamAccess.list);

            string assignmentInputParameterTooltip = ComponentTooltips.buildInputParameterTooltipDescription("Attribute assignments for the LORVILOR model.",
                                                                    false,
                                                                    AssignLoadPointComponent_OBSOLETE2220.COMPONENT_LONG_NAME,
                                                                    AssignLoadLineComponent.COMPONENT_LONG_NAME,
                                                                    AssignLoadAreaComponent.COMPONENT_LONG_NAME,
                                                                    AssignSupportPointComponent.COMPONENT_LONG_NAME,
                                                                    AssignSupportLineComponent_OBSOLETE2100.COMPONENT_LONG_NAME,
                                                                    AssignSupportAreaComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new AssignmentParameter(), "Assignments", "Asg", assignmentInputParameterTooltip, GH_ParamAccess.list);

            string utilityInputParameterTooltip = ComponentTooltips.buildInputParameterTooltipDescription("Utilities for the LORVILOR model.",
                        false,
                        BeamShellSliceResultantsComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new UtilityParameter(), "Utilities", "Util", utilityInputParameterTooltip, GH_ParamAccess.list);

            // Only the member input (index 0) stays required; analyses, assignments and utilities
            // may be left unconnected.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new ModelParameter(), "Model", "Mdl", "LORVILOR model.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Collects the four input lists and both dropdown choices, reports every invalid input
        /// before stopping, then converts the gathered data and sets the model output only when the
        /// converter reports no errors.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<IGH_Goo> members = new List<IGH_Goo>();
            List<AnalysisGoo> analyses = new List<AnalysisGoo>();
            List<IGH_Goo> assignments = new List<IGH_Goo>();
            List<IGH_Goo> utilities = new List<IGH_Goo>();

            // If no member data can be gathered, the solve ends here with no output and no error
            // message of its own.
            if (!DA.GetDataList(0, members))
            {
                return;
            }

            // The return values are ignored, so an unconnected optional input just leaves its list
            // empty.
            DA.GetDataList(1, analyses);
            DA.GetDataList(2, assignments);
            DA.GetDataList(3, utilities);

            string unitsChoice = m_unitsList.selectedItem;
            // The dropdown tag holds the enum values in the same order as the displayed
            // descriptions, so the selected index maps straight to a category; for example,
            // selected index 2 picks analysisCategories[2].
            LPIAnalysisCategory analysisCategoryChoice =
                        (m_analysisCategoryList.tag as List<LPIAnalysisCategory>)[m_analysisCategoryList.selectedIndex];


            // Each check only sets the flag instead of returning, so every problem is reported in
            // one run before the solve stops.
            bool isAnyInputNull = false;
            if (members.Any(lm => lm == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least 1 invalid member has been specified.");
                isAnyInputNull = true;
            }

            if (analyses.Any(a => a == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least 1 invalid analysis has been specified.");
                isAnyInputNull = true;
            }

            if (assignments.Any(a => a == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least 1 invalid assignment has been specified.");
                isAnyInputNull = true;
            }

            if (utilities.Any(a => a == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least 1 invalid utility has been specified.");
                isAnyInputNull = true;
            }

            if (!LPIUnitSet.supportedUnitSets.Contains(unitsChoice))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The specified unit set " + unitsChoice + " is not supported by LORVILOR.");
                isAnyInputNull = true;
            }

            // For example, a unit set whose length unit is "mm" passes only while the active Rhino
            // document uses millimeters; otherwise this error is shown and no model is produced.
            if (!unitsMatchWithRhinoUnits(unitsChoice))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Make sure the selected length units match with Rhino's model units to proceed.");
                isAnyInputNull = true;
            }

            if (isAnyInputNull)
            {
                return;
            }

            GHModelData modelData = new GHModelData(
                analyses,
                members,
                assignments,
                utilities,
                unitsChoice,
                analysisCategoryChoice,
                InstanceGuid);

            GHToLpiModelDataConverter converter = new GHToLpiModelDataConverter();
            // Conversion runs even though errors may follow; its messages are checked afterwards.
            m_lpiModelDataEx = converter.convertLPIModelData(modelData, null);

            // Messages are posted before the error check, so warnings still appear when the output
            // is produced.
            foreach ((GH_RuntimeMessageLevel, string) message in converter.conversionMessages)
            {
                AddRuntimeMessage(message.Item1, message.Item2);
            }

            // When the converter reports errors, the output is left unset.
            if (converter.hasErrors)
            {
                return;
            }

            DA.SetData(0, new ModelGoo(m_lpiModelDataEx, modelData));
        }

        /// <summary>
        /// Saves the displayed text of both selections; Read restores them by matching that same
        /// text.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            // Store User selected project units in the file
            writer.SetString(STORED_UNITS, m_unitsList.selectedItem);
            writer.SetString(STORED_ANALYSIS_CATEGORY, m_analysisCategoryList.selectedItem);
            return base.Write(writer);
        }

        /// <summary>
        /// Restores the saved dropdown selections before the base read, with undo recording paused
        /// so the restore does not create undo steps.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);
            try
            {
                string storedProjectUnits = reader.GetString(STORED_UNITS);

                // The units key is read without an existence check, so a file without it throws
                // and the category restore below is skipped.
                m_unitsList.selectItem(storedProjectUnits);

                // Guarded so that files saved without a category keep the default set in
                // CreateAttributes.
                if (reader.ItemExists(STORED_ANALYSIS_CATEGORY))
                {
                    string storedAnalysisCategory = reader.GetString(STORED_ANALYSIS_CATEGORY);
                    m_analysisCategoryList.selectItem(storedAnalysisCategory);
                }

            }

            // Read method might throw an exception if at version upgrade
            catch { }
            // Placed after the try/catch, so recording resumes whether or not restoring the
            // selections threw.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
            return base.Read(reader);
        }

        /// <summary>
        /// Builds four rows: a units title, the units dropdown, a category title and the category
        /// dropdown. The row indices passed to addControl (0 to 3) must match the order in which
        /// addRow is called.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);

            attributes.layoutControl.addRow(1);

            CustomLabelControl optionsTitle = CustomLabelControl.getStandardTitleLabel("lblUnits", "Units");
            optionsTitle.tooltip = new CustomControlTooltip("Units menu", "Settings for the model units.");
            attributes.layoutControl.addControl(0, 0, optionsTitle, TableLayoutJustify.Center);


            attributes.layoutControl.addRow(1);

            m_unitsList = new CustomDropdownListControl("cboUnits");
            m_unitsList.fillParent = true;
            m_unitsList.tooltip = new CustomControlTooltip("Units droplist", "Select from the list of available unit sets. The length units must match the current units of the Rhino model");
            // Lists the unit sets in the same order as LPIUnitSet.supportedUnitSets, the same list
            // SolveInstance checks the choice against.
            foreach (string unitSet in LPIUnitSet.supportedUnitSets)
            {
                m_unitsList.addItem(unitSet);
            }
            m_unitsList.SelectedIndexChanged += unitsSelectionChanged;

            attributes.layoutControl.addControl(1, 0, m_unitsList, TableLayoutJustify.Center);

            // The default is selected after the handler is attached; whether that triggers a solve
            // depends on selectItem.
            m_unitsList.selectItem(LPIUnitSet.getDefaultMetric().LORVILORUnitSetName);



            attributes.layoutControl.addRow(1);

            CustomLabelControl analysisCategoryTitle = CustomLabelControl.getStandardTitleLabel("lblAnalysis", "Analysis category");
            analysisCategoryTitle.tooltip = new CustomControlTooltip("Analysis category menu", "Settings an analysis category for the model.");
            attributes.layoutControl.addControl(2, 0, analysisCategoryTitle, TableLayoutJustify.Center);


            attributes.layoutControl.addRow(1);

            m_analysisCategoryList = new CustomDropdownListControl("cboAnalysis");
            m_analysisCategoryList.fillParent = true;
            m_analysisCategoryList.tooltip = new CustomControlTooltip("Analysis category droplist", "Select from the list of available analysis categories. The analysis category must be compatible with other LORVILOR attributes e.g. meshes.");
            // Built in step with the dropdown items so that item index and list index stay aligned
            // for the lookup in SolveInstance.
            List<LPIAnalysisCategory> analysisCategories = new List<LPIAnalysisCategory>();
            foreach (LPIAnalysisCategory category in Enum.GetValues(typeof(LPIAnalysisCategory)))
            {
                m_analysisCategoryList.addItem(GlobalHelpers.getDescription(category));
                analysisCategories.Add(category);
            }
            // Stored on the control so SolveInstance can turn the selected index back into the
            // enum value without parsing the description text.
            m_analysisCategoryList.tag = analysisCategories;
            m_analysisCategoryList.SelectedIndexChanged += analysisCategorySelectionChanged;

            attributes.layoutControl.addControl(3, 0, m_analysisCategoryList, TableLayoutJustify.Center);
            // Defaults the category to MECHANICAL by matching its description text.
            m_analysisCategoryList.selectItem(GlobalHelpers.getDescription(LPIAnalysisCategory.MECHANICAL));

            // Recording starts only after the defaults are set, so building the controls leaves no
            // undo history.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        /// <summary>
        /// Both selection handlers re-solve the component, so the output always reflects the
        /// current choices.
        /// </summary>
        private void analysisCategorySelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            Extensions.forceSolution(this);
        }

        private void unitsSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            Extensions.forceSolution(this);
        }

        /// <summary>
        /// Maps the length unit of the chosen unit set to a Rhino unit system and compares it with
        /// the active document's model units. Only the five listed length units can be looked up.
        /// </summary>
        private bool unitsMatchWithRhinoUnits(string lorvilorUnits)
        {
            Dictionary<string, UnitSystem> rhinoUnits = new Dictionary<string, UnitSystem>();
            rhinoUnits["m"] = UnitSystem.Meters;
            rhinoUnits["cm"] = UnitSystem.Centimeters;
            rhinoUnits["mm"] = UnitSystem.Millimeters;
            rhinoUnits["ft"] = UnitSystem.Feet;
            rhinoUnits["in"] = UnitSystem.Inches;

            // The unit-set name is parsed by LPIUnitSet; only its length part is used here.
            LPIUnitSet lorvilorUnitSet = new LPIUnitSet(lorvilorUnits);

            return rhinoUnits[lorvilorUnitSet.lengthUnits] == RhinoDoc.ActiveDoc.ModelUnitSystem;
        }
    }
}
