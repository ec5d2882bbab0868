/*
 * Hidden Grasshopper component that collects members, analyses and assignments, together with a
 * unit set and an analysis category chosen from two dropdowns. SolveInstance checks these inputs,
 * builds GHModelData, converts it with GHToLpiModelDataConverter and outputs the result as a
 * ModelGoo. While the component is in a document, it is registered with ModelUnitsAwareComponents.
 * Write and Read persist both dropdowns by their displayed text. The analysis category dropdown
 * keeps its enum values in its tag, in item order, so the selected index maps back to a category.
 */
using BIMExport;
using BIMExport.Exporter;
using BIMExport.LPIModelObjects;
using BIMExport.ModellerLink;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.Converter;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelrora.Components
{
    public class ModelComponent_OBSOLETE2220 : GH_Component
    {
        private const string STORED_UNITS = "Stored_Units";
        private const string STORED_ANALYSIS_CATEGORY = "Stored_AnalysisCategory";

        private CustomDropdownListControl m_unitsList;
        private CustomDropdownListControl m_analysisCategoryList;
        /// <summary>
        /// Holds the model data from the last successful conversion in SolveInstance.
        /// </summary>
        private LPIModelDataEx m_lpiModelDataEx;

        public static readonly string COMPONENT_LONG_NAME = "LORVILOR Model";

        public ModelComponent_OBSOLETE2220()
          : base(COMPONENT_LONG_NAME,
                 "LORVILORModel",
                 "Create a LORVILOR model and define its contents. This component aggregates all members, analyses and assignments for a model and will be placed at the end of the script.",
                 "LORVILOR", "5.Model")
        {
        }

        /// <summary>
        /// Typed view of m_attributes; it stays null until CreateAttributes has run, so every
        /// member that touches the layout control depends on that call.
        /// </summary>
        private CustomControlsAttributes attributes
        {
            get { return m_attributes as CustomControlsAttributes; }
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.model; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("d66c671f-29f9-40db-a2da-a10b83d20f69"); }
        }

        /// <summary>
        /// Registration here is paired with deregistration in RemovedFromDocument.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            //Track units-aware components
            ModelUnitsAwareComponents.registerComponent(document, this);

            if (Grasshopper.Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Grasshopper.Instances.ActiveCanvas);
            }
            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            //Track units-aware components
            ModelUnitsAwareComponents.deregisterComponent(document, this);

            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            string memberParamTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Structural members for the model (Use shift to connect multiple members).",
                false,
                new[] {
                    PointMemberComponent.COMPONENT_LONG_NAME,
                    LineMemberComponent.COMPONENT_LONG_NAME,
                    SurfaceMemberComponent.COMPONENT_LONG_NAME,
                    VolumeMemberComponent.COMPONENT_LONG_NAME,
                    RigidLinkComponent.COMPONENT_LONG_NAME }
            );
            pManager.AddParameter(new MemberParameter(), "Member", "Mem", memberParamTooltip, GH_ParamAccess.list);

            string analysisParamTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Analyses for the LORVILOR model. At most one analysis may be marked as base analysis. If none are marked, the first analysis in order will be set as the base analysis.",
                false,
                new[] { AnalysisComponent.COMPONENT_LONG_NAME }
            );
            pManager.AddParameter(new AnalysisParameter(), "Analyses", "An", analysisParamTooltip, GH_ParamAccess.list);

            string assignmentParamTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Attribute assignments for the LORVILOR model.",
                false,
                new[]
                {
                    AssignLoadPointComponent_OBSOLETE2220.COMPONENT_LONG_NAME,
                    AssignLoadLineComponent.COMPONENT_LONG_NAME,
                    AssignLoadAreaComponent.COMPONENT_LONG_NAME,
                    AssignSupportPointComponent.COMPONENT_LONG_NAME,
                    AssignSupportLineComponent_OBSOLETE2100.COMPONENT_LONG_NAME,
                    AssignSupportAreaComponent.COMPONENT_LONG_NAME
                }
            );
            pManager.AddParameter(new AssignmentParameter(), "Assignments", "Asg", assignmentParamTooltip, GH_ParamAccess.list);

            // Only members are required; missing analyses or assignments leave empty lists for the
            // converter.
            pManager[1].Optional = true; //Analyses
            pManager[2].Optional = true; //Assignments
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new ModelParameter(), "Model", "Mdl", "LORVILOR model.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<IGH_Goo> memberGoos = new List<IGH_Goo>();
            List<AnalysisGoo> analysisGoos = new List<AnalysisGoo>();
            List<IGH_Goo> assignmentGoos = new List<IGH_Goo>();

            // The member list is the only mandatory input; without it the solve ends with no
            // message.
            if (!DA.GetDataList(0, memberGoos)) { return; }

            DA.GetDataList(1, analysisGoos);
            DA.GetDataList(2, assignmentGoos);

            string selectedUnits = m_unitsList.selectedItem;
            // The dropdown shows descriptions rather than enum names, so the parallel list in the
            // tag is used to map selectedIndex back to the enum value.
            LPIAnalysisCategory selectedAnalysisCategory = (m_analysisCategoryList.tag as List<LPIAnalysisCategory>)[m_analysisCategoryList.selectedIndex];

            // Every check below runs and adds its own error before a single return, so the user
            // sees all problems at once.
            bool anyErrors = false;

            if (memberGoos.Any(lm => lm == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least 1 invalid member has been specified.");
                anyErrors = true;
            }

            if (analysisGoos.Any(a => a == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least 1 invalid analysis has been specified.");
                anyErrors = true;
            }

            if (assignmentGoos.Any(a => a == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least 1 invalid assignment has been specified.");
                anyErrors = true;
            }

            // The units dropdown is filled from supportedUnitSets, yet the selection is still
            // checked against that list here.
            if (!LPIUnitSet.supportedUnitSets.Contains(selectedUnits))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The specified unit set " + selectedUnits + " is not supported by LORVILOR.");
                anyErrors = true;
            }

            // Stops the solve when the unit set's length unit differs from the active Rhino
            // document's model units.
            if (!unitsMatchWithRhinoUnits(selectedUnits))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Make sure the selected length units match with Rhino's model units to proceed.");
                anyErrors = true;
            }

            if (anyErrors)
            {
                return;
            }

            GHModelData ghModelData = new GHModelData(analysisGoos, memberGoos, assignmentGoos, new List<IGH_Goo>(), selectedUnits, selectedAnalysisCategory, this.InstanceGuid);

            GHToLpiModelDataConverter converter = new GHToLpiModelDataConverter();
            m_lpiModelDataEx = converter.convertLPIModelData(ghModelData);
            // Conversion messages are forwarded whatever the outcome; output is set only when the
            // converter reports no errors.
            foreach ((GH_RuntimeMessageLevel severity, string message) in converter.conversionMessages)
            {
                AddRuntimeMessage(severity, message);
            }
            if (converter.hasErrors)
            {
                return;
            }

            DA.SetData(0, new ModelGoo(m_lpiModelDataEx, ghModelData));
        }
        /// <summary>
        /// Stores displayed text rather than indices; Read restores each choice by selecting the
        /// item with that text.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString(STORED_UNITS, m_unitsList.selectedItem);
            writer.SetString(STORED_ANALYSIS_CATEGORY, m_analysisCategoryList.selectedItem);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Undo recording is paused while stored selections are restored, then resumed.
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);
            try
            {
                // The units entry is read without an existence check. If it is missing or reading
                // fails, the empty catch keeps the defaults chosen in CreateAttributes.
                string storedUnits = reader.GetString(STORED_UNITS);
                m_unitsList.selectItem(storedUnits);

                // The analysis category is restored only when stored, so files without it keep the
                // StaticAnalysis default.
                if (reader.ItemExists(STORED_ANALYSIS_CATEGORY))
                {
                    m_analysisCategoryList.selectItem(reader.GetString(STORED_ANALYSIS_CATEGORY));
                }
            }
            catch
            {
            }
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
            return base.Read(reader);
        }

        /// <summary>
        /// Builds four layout rows: the units label, the units dropdown, the analysis category
        /// label and the analysis category dropdown. It then selects the default metric unit set
        /// and StaticAnalysis. Undo recording starts only after these defaults are set.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);

            attributes.layoutControl.addRow(1);

            var lblUnits = CustomLabelControl.getStandardTitleLabel("lblUnits", "Units");
            lblUnits.tooltip = new CustomControlTooltip("Units menu", "Settings for the model units.");
            attributes.layoutControl.addControl(0, 0, lblUnits);

            attributes.layoutControl.addRow(1);
            m_unitsList = new CustomDropdownListControl("cboUnits") { fillParent = true };
            m_unitsList.tooltip = new CustomControlTooltip("Units droplist", "Select from the list of available unit sets. The length units must match the current units of the Rhino model");
            foreach (string unitSetName in LPIUnitSet.supportedUnitSets)
            {
                m_unitsList.addItem(unitSetName);
            }
            m_unitsList.SelectedIndexChanged += unitsSelectionChanged;
            attributes.layoutControl.addControl(1, 0, m_unitsList);
            m_unitsList.selectItem(LPIUnitSet.getDefaultMetric().LORVILORUnitSetName);

            attributes.layoutControl.addRow(1);

            var lblAnalysis = CustomLabelControl.getStandardTitleLabel("lblAnalysis", "Analysis category");
            lblAnalysis.tooltip = new CustomControlTooltip("Analysis category menu", "Settings an analysis category for the model.");
            attributes.layoutControl.addControl(2, 0, lblAnalysis);

            attributes.layoutControl.addRow(1);
            m_analysisCategoryList = new CustomDropdownListControl("cboAnalysis") { fillParent = true };
            m_analysisCategoryList.tooltip = new CustomControlTooltip("Analysis category droplist", "Select from the list of available analysis categories. The analysis category must be compatible with other LORVILOR attributes e.g. meshes.");
            List<LPIAnalysisCategory> analysisCategoryVals = new List<LPIAnalysisCategory>();
            // Items and analysisCategoryVals are appended together in enum declaration order, so
            // index i in both refers to the same category.
            foreach (LPIAnalysisCategory catEnum in Enum.GetValues(typeof(LPIAnalysisCategory)))
            {
                m_analysisCategoryList.addItem(BIMExport.GlobalHelpers.getDescription(catEnum));
                analysisCategoryVals.Add(catEnum);
            }
            m_analysisCategoryList.tag = analysisCategoryVals;
            m_analysisCategoryList.SelectedIndexChanged += analysisCategorySelectionChanged;
            attributes.layoutControl.addControl(3, 0, m_analysisCategoryList);
            m_analysisCategoryList.selectItem(LPIAnalysisCategory.StaticAnalysis.getDescription());

            //Start undo recording
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        private void analysisCategorySelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            // Re-solves after a category change so the output model reflects the new selection.
            Common.Extensions.forceSolution(this);
        }

        private void unitsSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            // Re-solves after a units change, which also re-runs the Rhino units check.
            Common.Extensions.forceSolution(this);
        }

        /// <summary>
        /// Maps the length unit of the chosen unit set to a Rhino UnitSystem and compares it with
        /// the active document's model units; for example, a set with length unit "mm" matches only
        /// when Rhino uses Millimeters.
        /// </summary>
        private bool unitsMatchWithRhinoUnits(string lorvilorUnits)
        {
            Dictionary<string, UnitSystem> allowedUnitSets = new Dictionary<string, UnitSystem>();
            allowedUnitSets["m"] = UnitSystem.Meters;
            allowedUnitSets["cm"] = UnitSystem.Centimeters;
            allowedUnitSets["mm"] = UnitSystem.Millimeters;
            allowedUnitSets["ft"] = UnitSystem.Feet;
            allowedUnitSets["in"] = UnitSystem.Inches;

            LPIUnitSet lorvilorUnitSet = new LPIUnitSet(lorvilorUnits);
            // A length unit outside the five keys above makes the dictionary indexer throw
            // KeyNotFoundException.
            UnitSystem rhinoUnitSystem = allowedUnitSets[lorvilorUnitSet.lengthUnits];
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            return rhinoUnitSystem == doc.ModelUnitSystem;
        }
    }
}
