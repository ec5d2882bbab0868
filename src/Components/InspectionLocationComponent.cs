/*
 * Builds an inspection location, meaning lists of distances along a line, across a surface or
 * through a volume, and outputs it wrapped in an InspectionLocationGoo. A target dropdown picks
 * the geometry type. The target decides which items the distance-type dropdown lists, whether the
 * exclude-rigid checkbox is enabled, and how many number inputs (U, V, W)
 * VariableParameterMaintenance keeps on the component. SolveInstance reads the controls and checks
 * the distances, either against [0,1] for parametric types or for non-negative actual values, and
 * also checks that all lists have equal counts. It then picks the GHInspectionLocation constructor
 * for the target. Control state is saved in Write and restored in Read. Input names follow the
 * canvas full-names setting through an event subscription.
 */
using BIMExport;
using BIMExport.Logging;
using BIMExport.ModellerLink;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using pelrora.Common;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Parameters;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace pelrora.Components
{
    public class InspectionLocationComponent : LorvilorComponent, IGH_VariableParameterComponent
    {
        //=========================================================================================
        // Members

        const string STORED_TARGET = "Stored_Target";
        /// <summary>
        /// Keys under which Write stores control state; Read falls back to defaults when a key is
        /// absent, so renaming one makes older files load with default settings.
        /// </summary>
        const string STORED_DISTANCE_TYPE = "Stored_Distance_Type";
        const string STORED_EXCLUDE_RIGID = "Stored_Exclude_Rigid";

        public static readonly string COMPONENT_LONG_NAME = "Inspection location";

        /// <summary>
        /// Its selectedIndex is cast directly to GeometryType, so the items must stay in the enum's
        /// order, as CreateAttributes fills them from Enum.GetValues.
        /// </summary>
        private CustomDropdownListControl m_targetList;

        private CustomLabelControl m_lblExcludeRigid;
        private CustomCheckboxControl m_chkExcludeRigid;

        /// <summary>
        /// The same index is read as an InspectionDistanceTypeLines value for lines and as an
        /// InspectionDistanceTypeSurfaceVolumes value for surfaces and volumes.
        /// </summary>
        private CustomDropdownListControl m_distanceTypeList;

        /// <summary>
        /// True only while base.Read restores the saved parameters, so VariableParameterMaintenance
        /// leaves the inputs alone during that time.
        /// </summary>
        private bool m_wasCalledFromRead = false;


        //=========================================================================================
        // Constructors

        public InspectionLocationComponent() : base(COMPONENT_LONG_NAME, "InspLoc", "Enables getting results for the specified members created on a linked LORVILOR model by dedicated LORVILOR member components.", "LORVILOR", "6.Results") { }


        //=========================================================================================
        // Properties

        public override GH_Exposure Exposure { get => GH_Exposure.secondary; }

        protected override Bitmap Icon { get { return Properties.Resources.inspection_location; } }

        public override Guid ComponentGuid { get { return new Guid("8d431c84-2146-4237-9601-858c45f1cc92"); } }

        public override string pdfDestinationName { get { return "nd_inspection_location"; } }

        //=========================================================================================
        // Setup

        public override void AddedToDocument(GH_Document document)
        {
            // The scale factor is initialised only when a canvas exists.
            if (Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
            }

            CentralSettings.CanvasFullNamesChanged -= OnCanvasFullNamesChanged; // once, also when a removal is undone
            CentralSettings.CanvasFullNamesChanged += OnCanvasFullNamesChanged;
            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // The custom layout controls are disposed and the full-names handler is detached when
            // the component leaves the document.
            attributes.layoutControl.Dispose();
            CentralSettings.CanvasFullNamesChanged -= OnCanvasFullNamesChanged;
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Only the U input is registered at first; V and W are added by
            // VariableParameterMaintenance when the target requires them.
            pManager.AddNumberParameter(getParameterName(0), getParameterNickname(0), getParameterDescription(0), GH_ParamAccess.list);

            // This subscription is made when the component is built; AddedToDocument then removes
            // one and adds one, which leaves a single handler attached.
            CentralSettings.CanvasFullNamesChanged += OnCanvasFullNamesChanged;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new InspectionLocationParameter(), "Inspection location", "InspLoc", "Inspection location for results extraction.", GH_ParamAccess.item);
        }


        //=========================================================================================
        // Solution

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Both distance-type variables start at defaults; only the one matching the target is
            // overwritten from the dropdown further down.
            var target = (Results.Common.GeometryType)m_targetList.selectedIndex;
            var distanceTypeLines = InspectionDistanceTypeLines.ParametricStart;
            var distanceTypeSurfaceVolumes = InspectionDistanceTypeSurfaceVolumes.Parametric;

            // Every value in the list must pass, and an empty list passes. In parametric mode 1.2
            // fails and 0.5 passes; in actual mode 1.2 passes and -0.1 fails. The local functions
            // read target and the distance-type variables, so they give correct answers only after
            // those are assigned below.
            bool isValidDistances(List<double> distances)
            {
                Func<double, bool> isValidParametric = x => x >= 0.0 && x <= 1.0;
                Func<double, bool> isValidActual = x => x >= 0.0;
                var testFunction = isParametric() ? isValidParametric : isValidActual;

                for (int i = 0; i < distances.Count; i++)
                {
                    if (!testFunction(distances[i]))
                        return false;
                }

                return true;
            }

            // For lines, every enum member ordered before ActualStart counts as parametric; for
            // surfaces and volumes only the Parametric member does.
            bool isParametric()
            {
                if (target == Results.Common.GeometryType.Line)
                    return distanceTypeLines < InspectionDistanceTypeLines.ActualStart;
                else
                    return distanceTypeSurfaceVolumes == InspectionDistanceTypeSurfaceVolumes.Parametric;
            }

            if (target == Results.Common.GeometryType.Line)
                distanceTypeLines = (InspectionDistanceTypeLines)m_distanceTypeList.selectedIndex;
            else
                distanceTypeSurfaceVolumes = (InspectionDistanceTypeSurfaceVolumes)m_distanceTypeList.selectedIndex;

            bool excludeRigid = m_chkExcludeRigid.value;

            var setEndpoints_u = new List<double>();
            var setEndpoints_v = new List<double>();
            var setEndpoints_w = new List<double>();

            // U is always read, V only for targets after Line and W only for targets after
            // Surface. These comparisons treat the targets as ordered Line, Surface, Volume. A
            // missing list ends the solution without a message.
            if (!DA.GetDataList<double>(0, setEndpoints_u))
                return;

            if (target > Results.Common.GeometryType.Line)
            {
                if (!DA.GetDataList<double>(1, setEndpoints_v))
                    return;
            }

            if (target > Results.Common.GeometryType.Surface)
            {
                if (!DA.GetDataList<double>(2, setEndpoints_w))
                    return;
            }

            // All required lists are checked before reporting, so one message covers any failure,
            // and its wording follows the current parametric or actual mode.
            var isInvalid = false;
            if (!isValidDistances(setEndpoints_u))
                isInvalid = true;

            if (target > Results.Common.GeometryType.Line)
            {
                if (!isValidDistances(setEndpoints_v))
                    isInvalid = true;
            }

            if (target > Results.Common.GeometryType.Surface)
            {
                if (!isValidDistances(setEndpoints_w))
                    isInvalid = true;
            }

            if (isInvalid)
            {
                if (isParametric())
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Parametric distances must be in the range [0,1].");
                else
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Actual distances must be positive numbers.");
                return;
            }


            // Counts are compared pairwise, U against V and V against W; for example 3, 3 and 2
            // values for a volume fail on the V/W check.
            var hasInvalidLengths = false;
            if (target > Results.Common.GeometryType.Line)
            {
                if (setEndpoints_u.Count != setEndpoints_v.Count)
                    hasInvalidLengths = true;
            }

            if (target > Results.Common.GeometryType.Surface)
            {
                if (setEndpoints_v.Count != setEndpoints_w.Count)
                    hasInvalidLengths = true;
            }

            if (hasInvalidLengths)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Distances must be of the same count for all directions.");
                return;
            }

            GHInspectionLocation outputSetLocationAsGHProxy;

            // Only the line constructor takes the exclude-rigid flag; surface and volume locations
            // ignore the checkbox, which is disabled for them anyway.
            if (target == Results.Common.GeometryType.Line)
                outputSetLocationAsGHProxy = new GHInspectionLocation(distanceTypeLines, excludeRigid, setEndpoints_u.ToArray());
            else if (target == Results.Common.GeometryType.Surface)
                outputSetLocationAsGHProxy = new GHInspectionLocation(distanceTypeSurfaceVolumes, setEndpoints_u.ToArray(), setEndpoints_v.ToArray());
            else if (target == Results.Common.GeometryType.Volume)
                outputSetLocationAsGHProxy = new GHInspectionLocation(distanceTypeSurfaceVolumes, setEndpoints_u.ToArray(), setEndpoints_v.ToArray(), setEndpoints_w.ToArray());
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unexpected target type. Please contact LORVILOR support.");
                return;
            }

            DA.SetData(0, new InspectionLocationGoo(outputSetLocationAsGHProxy));
        }


        //=========================================================================================
        // UI

        public override void CreateAttributes()
        {
            // The controls are laid out in three rows: the target dropdown, the distance-type
            // dropdown, and a label with the exclude-rigid checkbox.
            m_attributes = new CustomControlsAttributes(this);

            //Geometry
            attributes.layoutControl.addRow(1);
            m_targetList = new CustomDropdownListControl("cboType") { fillParent = true };
            m_targetList.tooltip = new CustomControlTooltip("Type droplist", "Select type of geometry.");

            // Items are added in enum order, so item index n maps back to the nth GeometryType
            // when SolveInstance casts it.
            foreach (Results.Common.GeometryType target in Enum.GetValues(typeof(Results.Common.GeometryType)))
                m_targetList.addItem(target.ToString());

            attributes.layoutControl.addControl(0, 0, m_targetList, TableLayoutJustify.Center);

            m_targetList.SelectedIndexChanged += typeSelectionChanged;


            //Distance type
            attributes.layoutControl.addRow(1);
            m_distanceTypeList = new CustomDropdownListControl("cboDistanceType") { fillParent = true };
            m_distanceTypeList.tooltip = new CustomControlTooltip("Distrance type droplist", "Choose how the specified distances will be measured on the members.");

            attributes.layoutControl.addControl(1, 0, m_distanceTypeList, TableLayoutJustify.Center);


            //Rigid support option
            attributes.layoutControl.addRow(2, 6d, 1d);

            m_lblExcludeRigid = new CustomLabelControl("lblExcludeRigid", 100, 16, "Exclude rigid zones");
            m_chkExcludeRigid = new CustomCheckboxControl("chkExcludeRigid");

            var toolTip = new CustomControlTooltip("Exclude rigid zones checkbox", "Exludes rigid end zones from the specified distances.");
            m_lblExcludeRigid.tooltip = toolTip;
            m_chkExcludeRigid.tooltip = toolTip;

            attributes.layoutControl.addControl(2, 0, m_lblExcludeRigid, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(2, 1, m_chkExcludeRigid, TableLayoutJustify.Right);

            // Defaults to true, the same value Read uses when no stored value exists.
            m_chkExcludeRigid.value = true;

            m_chkExcludeRigid.ValueChanged += excludeRigidChanged;


            //Finalise UI setup
            m_targetList.selectedIndex = 0;
            // The distance-type handler is attached only after the initial target selection has
            // been made and the distance list filled.
            m_distanceTypeList.SelectedIndexChanged += distanceTypeSelectionChanged;

            // Undo recording begins only once the controls hold their initial state.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        /// <summary>
        /// Changing the distance type or the checkbox only needs a new solution, because neither
        /// affects the input parameters.
        /// </summary>
        private void distanceTypeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            Common.Extensions.forceSolution(this);
        }

        private void excludeRigidChanged(object sender, CheckboxValueChangedEventArgs e)
        {
            Common.Extensions.forceSolution(this);
        }

        /// <summary>
        /// When the target really changes, the distance-type list is refilled with the line or
        /// surface/volume items (index 0 is the line target), and the rigid-zone controls are
        /// enabled only for lines. The distance selection is reset to 0 with its handler detached,
        /// so the reset triggers no extra solution. Parameter maintenance and one forced solution
        /// run in every case.
        /// </summary>
        private void typeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            if (e.previousSelectedIndex != e.selectedIndex)
            {
                m_distanceTypeList.clearItems();

                if (e.selectedIndex == 0)
                {
                    foreach (InspectionDistanceTypeLines type in Enum.GetValues(typeof(InspectionDistanceTypeLines)))
                        m_distanceTypeList.addItem(GlobalHelpers.getDescription(type));

                    m_chkExcludeRigid.enabled = true;
                    m_lblExcludeRigid.enabled = true;
                }
                else if (e.selectedIndex > 0)
                {
                    foreach (InspectionDistanceTypeSurfaceVolumes type in Enum.GetValues(typeof(InspectionDistanceTypeSurfaceVolumes)))
                        m_distanceTypeList.addItem(GlobalHelpers.getDescription(type));

                    m_chkExcludeRigid.enabled = false;
                    m_lblExcludeRigid.enabled = false;
                }

                m_distanceTypeList.SelectedIndexChanged -= distanceTypeSelectionChanged;
                m_distanceTypeList.selectedIndex = 0;
                m_distanceTypeList.SelectedIndexChanged += distanceTypeSelectionChanged;
            }

            VariableParameterMaintenance();
            Common.Extensions.forceSolution(this);
        }


        //=========================================================================================
        // Save and read

        public override bool Write(GH_IWriter writer)
        {
            // State is stored as dropdown indices, so the enum orders must stay stable for saved
            // files to read back correctly.
            writer.SetInt32(STORED_TARGET, m_targetList.selectedIndex);
            writer.SetInt32(STORED_DISTANCE_TYPE, m_distanceTypeList.selectedIndex);
            writer.SetBoolean(STORED_EXCLUDE_RIGID, m_chkExcludeRigid.value);

            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // Undo recording is paused so that restoring saved values does not create undo
            // entries.
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);

            try
            {
                if (reader.ItemExists(STORED_TARGET))
                {
                    int target = reader.GetInt32(STORED_TARGET);
                    m_targetList.selectedIndex = target;
                }
                else
                {
                    m_targetList.selectedIndex = 0;
                }

                // The distance type is restored after the target, because a target change clears
                // and refills the distance list and resets it to index 0.
                if (reader.ItemExists(STORED_DISTANCE_TYPE))
                {
                    int distanceType = reader.GetInt32(STORED_DISTANCE_TYPE);
                    m_distanceTypeList.selectedIndex = distanceType;
                }
                else
                {
                    m_distanceTypeList.selectedIndex = 0;
                }

                if (reader.ItemExists(STORED_EXCLUDE_RIGID))
                {
                    bool excludeRigid = reader.GetBoolean(STORED_EXCLUDE_RIGID);
                    m_chkExcludeRigid.value = excludeRigid;
                }
                else
                {
                    m_chkExcludeRigid.value = true;
                }
            }
            catch
            {
                // If reading fails, only the target is reset; the other controls keep whatever
                // values they had reached.
                m_targetList.selectedIndex = 0;
            }

            // The flag covers base.Read, which restores the saved input parameters itself, so
            // maintenance must not add or remove inputs at the same time.
            m_wasCalledFromRead = true;
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
            var read = base.Read(reader);
            m_wasCalledFromRead = false;
            return read;
        }


        //=========================================================================================
        // IGH_VariableParameterComponent

        public bool CanInsertParameter(GH_ParameterSide side, int index) { return false; }

        public bool CanRemoveParameter(GH_ParameterSide side, int index) { return false; }

        /// <summary>
        /// Every created input is a required Number list, named U, V or W by its index.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            var param = new Param_Number();
            param.Name = getParameterName(index);
            param.NickName = getParameterNickname(index);
            param.MutableNickName = false;
            param.Description = getParameterDescription(index);
            param.Access = GH_ParamAccess.list;
            param.Optional = false;

            return param;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index) { return true; }

        /// <summary>
        /// Surplus inputs are removed from the end backwards so the remaining indices stay valid,
        /// with their wires disconnected first. Missing V and W inputs are then appended. For
        /// example, switching from Line (one input) to Volume adds V and then W, switching from
        /// Volume to Surface removes only W, and a Volume that already has three inputs is left
        /// unchanged.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            if (!m_wasCalledFromRead)
            {
                var target = (Results.Common.GeometryType)m_targetList.selectedIndex;

                var paramsChanged = false;
                if (target == Results.Common.GeometryType.Line)
                {
                    for (int i = Params.Input.Count - 1; i >= 1; i--)
                    {
                        Params.Input[i].RemoveAllSources();
                        Params.UnregisterInputParameter(Params.Input[i]);
                        paramsChanged = true;
                    }
                }
                else if (target == Results.Common.GeometryType.Surface)
                {
                    for (int i = Params.Input.Count - 1; i >= 2; i--)
                    {
                        Params.Input[i].RemoveAllSources();
                        Params.UnregisterInputParameter(Params.Input[i]);
                        paramsChanged = true;
                    }
                }


                var addVParam = target >= Results.Common.GeometryType.Surface;
                var addWParam = target == Results.Common.GeometryType.Volume;

                if (Params.Input.Count == 1)
                {
                    if (addVParam)
                    {
                        Params.RegisterInputParam(CreateParameter(GH_ParameterSide.Input, 1));
                        paramsChanged = true;
                    }

                    if (addWParam)
                    {
                        Params.RegisterInputParam(CreateParameter(GH_ParameterSide.Input, 2));
                        paramsChanged = true;
                    }
                }
                else if (Params.Input.Count == 2)
                {
                    if (addWParam)
                    {
                        Params.RegisterInputParam(CreateParameter(GH_ParameterSide.Input, 2));
                        paramsChanged = true;
                    }
                }

                if (paramsChanged)
                {
                    // After a change, the parameter layout is refreshed and the names are
                    // reapplied so new inputs follow the full-names setting.
                    Params.OnParametersChanged();
                    updateParamNames();
                }
            }
        }

        /// <summary>
        /// Each input gets the full name, and its nickname also shows the full name when canvas
        /// full names are switched on.
        /// </summary>
        protected void updateParamNames()
        {
            for (int i = 0; i < Params.Input.Count; i++)
            {
                Params.Input[i].Name = getParameterName(i);
                Params.Input[i].NickName = CentralSettings.CanvasFullNames ? getParameterName(i) : getParameterNickname(i);
            }
        }

        private void OnCanvasFullNamesChanged()
        {
            updateParamNames();
        }

        /// <summary>
        /// Index 0 maps to U, 1 to V and any other index to W.
        /// </summary>
        private string getParameterName(int index)
        {
            var d = index == 1 ? "V" : index == 0 ? "U" : "W";
            return d + " distances";
        }

        private string getParameterNickname(int index)
        {
            return index == 1 ? "V" : index == 0 ? "U" : "W";
        }

        private string getParameterDescription(int index)
        {
            // The direction label pairs each parametric axis with its Cartesian counterpart.
            var d = index == 1 ? "v/y" : index == 0 ? "u/x" : "w/z";
            return "Distances in the " + d + " direction. The provided list of values must be of equal size to the other distance parameters.";
        }


        //=========================================================================================
        // Help button

        public static readonly string HELPER_BUTTON_TITLE = "Show components";
    }
}
