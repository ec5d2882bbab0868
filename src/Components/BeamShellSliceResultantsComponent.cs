/*
 * Builds a beam/shell slice resultants utility for a model. Required inputs are a name, path
 * curves, slice-location strings, a chainage offset and a rotation. An optional slice width and
 * extent group can also be given. The output is a BeamShellSliceResultantsGoo that wraps an
 * LPIBeamShellSliceResultants and the converted curves. The spacing type, extra slices at points,
 * smooth corners, whole-elements-only and the moments-about choice are not inputs: they live in
 * custom canvas controls built by CreateAttributes, and SolveInstance reads those controls
 * directly, so the controls must exist before a solve. Write and Read persist the control values
 * under the STORED_ keys.
 */
using BIMExport;
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using GH_IO.Serialization;
using pelrora.Common;
using pelrora.Converter;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelrora.Components
{
    public class BeamShellSliceResultantsComponent : LorvilorComponent
    {
        /// <summary>
        /// Storage keys shared by Write and Read. If a key is renamed, files saved under the old
        /// key fall back to that setting's default when loaded.
        /// </summary>
        private const string STORED_SPACING_TYPE = "Stored_SpacingType";
        private const string STORED_INCLUDE_AT_POINTS = "Stored_IncludeAtPoints";
        private const string STORED_SMOOTH_CORNERS = "Stored_SmoothCorners";
        private const string STORED_INCLUDE_WHOLE_ONLY = "Stored_IncludeWholeOnly";
        private const string STORED_MOMENTS_ABOUT_NEUTRAL = "Stored_MomentsAboutNeutral";
        /// <summary>
        /// This is a dropdown index, not an enum value. SolveInstance adds one when casting, so
        /// index 3 becomes the LPIBeamShellSliceSpacing value 4.
        /// </summary>
        private const int DEFAULT_SPACING = 3;

        public static readonly string COMPONENT_LONG_NAME = "Beam/Shell Slice Resultants";

        /// <summary>
        /// The control fields stay null until CreateAttributes assigns them. SolveInstance, Write
        /// and Read all dereference them.
        /// </summary>
        private CustomDropdownListControl m_cboSliceSpacing;
        private CustomCheckboxControl m_chkIncludeAtPoints;
        private CustomCheckboxControl m_chkSmoothCorners;
        private CustomCheckboxControl m_chkIncludeOnlyWholeElements;
        /// <summary>
        /// The neutral-axis and slice-path radios together form the moments-about choice. Only the
        /// neutral-axis value is read by SolveInstance and stored by Write. The slice-path radio is
        /// only set directly by Read, when the stored flag is false.
        /// </summary>
        private CustomRadioControl m_optNeutralAxis;
        private CustomRadioControl m_optSlicePath;
        private CustomLabelControl m_lblIncludeOnlyWholeElements;

        public BeamShellSliceResultantsComponent()
            : base(COMPONENT_LONG_NAME, "BeamShellSlice", "Create a beam/shell slice resultants utility.", "LORVILOR", "4.Utilities") { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Resources.beam_shell_slice;

        public override Guid ComponentGuid => new Guid("dd169986-2f5b-4b74-8aac-364c8caed89c");

        public override string pdfDestinationName => "nd_beam_shell_slice";

        protected override string helpDescriptionExtra => Resources.BeamShellSliceHtmlHelp;

        /// <summary>
        /// Initialises the custom control graphics scale from the active canvas, but only when a
        /// canvas exists.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            if (Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
            }
            base.AddedToDocument(document);
        }

        /// <summary>
        /// Disposes the custom layout control before the base class removes the component.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        /// <summary>
        /// Input order defines the indices used by SolveInstance: 0 name, 1 curves, 2 slice
        /// locations, 3 distance, 4 rotation, 5 slice width, 6 extent. Inputs 3 and 4 default to
        /// 0.0. Inputs 5 and 6 have no default.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Utility name.", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curves", "Crv", "Curves defining the slice path. The path must be formed by continuous lines and arcs.", GH_ParamAccess.list);
            pManager.AddTextParameter("Slice locations", "SLoc", "Specifies the slice spacing with regards to the selected slice spacing type. For a description of valid values, open the help page or the manual.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Distance from origin", "Dist", "Distance from reference origin to start of path (chainage). This value will be added to the distances along the path.", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Rotation", "Rot", "Rotation of slice plane about the path axis in degrees.", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Slice width", "SWidt", "Optionally use a custom slice width, centred on and perpendicular to the slice path.", GH_ParamAccess.item);
            pManager.AddTextParameter("Extent group", "Ext", "Optionally limit the extent to a specific group. If left empty, the whole model will be assumed.", GH_ParamAccess.item);

            // Marking slice width and extent as optional lets GetData return false when they are
            // unconnected. SolveInstance uses that result as a presence flag.
            pManager[5].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new BeamShellSliceResultantsParameter(), "Beam/Shell slice resultants", "BeamShellSlice", "Beam/shell slice resultants utility for a LORVILOR model.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Reads the inputs and stops silently if any required input is missing. It then stops with
        /// an error message for an empty name, empty slice locations, an empty connected extent or
        /// a non-positive connected width. Next it combines the inputs with the control settings,
        /// builds and validates the slice object, and outputs it.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = null;
            List<Curve> curves = new List<Curve>();
            List<string> sliceLocations = new List<string>();
            double distanceOrigin = 0;
            double rotation = 0;
            double sliceWidth = 0;
            string extent = null;

            if (!DA.GetData(0, ref name))
            {
                return;
            }

            if (!DA.GetDataList(1, curves))
            {
                return;
            }

            if (!DA.GetDataList(2, sliceLocations))
            {
                return;
            }

            if (!DA.GetData(3, ref distanceOrigin))
            {
                return;
            }

            if (!DA.GetData(4, ref rotation))
            {
                return;
            }

            // When input 5 or 6 is unconnected, sliceWidth stays 0 and extent stays null. The null
            // extent is passed to the constructor unchanged.
            bool useSliceWidth = DA.GetData(5, ref sliceWidth);
            bool hasExtent = DA.GetData(6, ref extent);

            if (string.IsNullOrEmpty(name))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Name cannot be null or empty.");
                return;
            }

            if (sliceLocations == null || !sliceLocations.Any())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Slice locations cannot be empty.");
                return;
            }

            // An extent input that is connected but carries an empty string is an error. Leaving
            // it unconnected is allowed.
            if (hasExtent && string.IsNullOrEmpty(extent))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Extent cannot be null or empty.");
                return;
            }

            // Zero or a negative width is rejected only when the width input is actually
            // connected.
            if (useSliceWidth && sliceWidth <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Slice width must be a positive number.");
                return;
            }

            // The dropdown items were added in Enum.GetValues order, and the index is shifted by
            // one. For example, the default index 3 gives the enum value 4.
            LPIBeamShellSliceSpacing spacingType = (LPIBeamShellSliceSpacing)(m_cboSliceSpacing.selectedIndex + 1);
            bool includeAtPoints = m_chkIncludeAtPoints.value;
            bool smoothCorners = m_chkSmoothCorners.value;
            bool includeOnlyWholeElements = m_chkIncludeOnlyWholeElements.value;
            bool neutralAxisSelected = m_optNeutralAxis.value;


            string sliceLocationsJoined;
            // Several strings are joined with semicolons, so "2" and "5" become "2;5". This is
            // refused for the SpacingValues and Specific types. A single string is passed through
            // unchanged.
            if (sliceLocations.Count > 1)
            {
                if (spacingType == LPIBeamShellSliceSpacing.SpacingValues || spacingType == LPIBeamShellSliceSpacing.Specific)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Multiple slice locations can only be defined for "
                            + "Parametric or Constant spacing types.");
                    return;
                }
                sliceLocationsJoined = string.Join(";", sliceLocations);
            }
            else
            {
                sliceLocationsJoined = sliceLocations.First();
            }

            // Null and invalid curves are dropped before conversion, so the converted list may be
            // shorter than the input, or empty.
            curves = curves.Where(c => c != null && c.IsValid).ToList();
            List<LPICurve> lpiCurves = GeometryConversions.rhinoCurvesToLPICurves(curves);

            LPIBeamShellSliceResultants sliceResultants;
            try
            {
                // Validation and construction share one try block, so any exception from either
                // becomes an error message and no output is set.
                LPIBeamShellSliceResultants.validateSpacingValue(sliceLocationsJoined, spacingType);
                sliceResultants = new LPIBeamShellSliceResultants(name, spacingType, sliceLocationsJoined, neutralAxisSelected, extent)
                {
                    rotation = rotation,
                    distanceForChainage = distanceOrigin,
                    includeAdditionalSlicesAtPoints = includeAtPoints,
                    smoothCorners = smoothCorners,
                };
                // The whole-elements-only checkbox only has an effect here, when a slice width was
                // connected.
                if (useSliceWidth)
                {
                    sliceResultants.enableSliceWidth(sliceWidth, includeOnlyWholeElements);
                }
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                return;
            }

            // The current tick count is stamped onto the output together with InstanceGuid, so
            // each solve gives its output a new value.
            long instance = DateTime.Now.Ticks;
            DA.SetData(0, new BeamShellSliceResultantsGoo(sliceResultants, lpiCurves, InstanceGuid, instance));
        }

        #region Data_IO

        /// <summary>
        /// Stores the dropdown index rather than the enum value. For the radio pair it stores only
        /// the neutral-axis flag.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32(STORED_SPACING_TYPE, m_cboSliceSpacing.selectedIndex);
            writer.SetBoolean(STORED_INCLUDE_AT_POINTS, m_chkIncludeAtPoints.value);
            writer.SetBoolean(STORED_SMOOTH_CORNERS, m_chkSmoothCorners.value);
            writer.SetBoolean(STORED_INCLUDE_WHOLE_ONLY, m_chkIncludeOnlyWholeElements.value);
            writer.SetBoolean(STORED_MOMENTS_ABOUT_NEUTRAL, m_optNeutralAxis.value);

            return base.Write(writer);
        }

        /// <summary>
        /// Undo recording is paused so that restoring control values is not captured as user undo
        /// steps. Each missing key falls back to its default: spacing index 3, all checkboxes true,
        /// neutral axis selected. If any read throws, the catch block resets every control to those
        /// defaults.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);

            try
            {
                if (reader.ItemExists(STORED_SPACING_TYPE))
                {
                    m_cboSliceSpacing.selectedIndex = reader.GetInt32(STORED_SPACING_TYPE);
                }
                else
                {
                    m_cboSliceSpacing.selectedIndex = DEFAULT_SPACING;
                }
                if (reader.ItemExists(STORED_INCLUDE_AT_POINTS))
                {
                    m_chkIncludeAtPoints.value = reader.GetBoolean(STORED_INCLUDE_AT_POINTS);
                }
                else
                {
                    m_chkIncludeAtPoints.value = true;
                }
                if (reader.ItemExists(STORED_SMOOTH_CORNERS))
                {
                    m_chkSmoothCorners.value = reader.GetBoolean(STORED_SMOOTH_CORNERS);
                }
                else
                {
                    m_chkSmoothCorners.value = true;
                }
                if (reader.ItemExists(STORED_INCLUDE_WHOLE_ONLY))
                {
                    m_chkIncludeOnlyWholeElements.value = reader.GetBoolean(STORED_INCLUDE_WHOLE_ONLY);
                }
                else
                {
                    m_chkIncludeOnlyWholeElements.value = true;
                }
                if (reader.ItemExists(STORED_MOMENTS_ABOUT_NEUTRAL))
                {
                    // A stored false selects the slice-path radio instead of clearing the
                    // neutral-axis radio directly.
                    if (reader.GetBoolean(STORED_MOMENTS_ABOUT_NEUTRAL))
                    {
                        m_optNeutralAxis.value = true;
                    }
                    else
                    {
                        m_optSlicePath.value = true;
                    }
                }
                else
                {
                    m_optNeutralAxis.value = true;
                }
            }
            catch
            {
                // Reset everything if anything fails
                m_cboSliceSpacing.selectedIndex = DEFAULT_SPACING;
                m_chkIncludeAtPoints.value = true;
                m_chkSmoothCorners.value = true;
                m_chkIncludeOnlyWholeElements.value = true;
                m_optNeutralAxis.value = true;
            }

            // This line sits after the try/catch, so undo recording resumes whether or not reading
            // failed.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);

            return base.Read(reader);
        }


        #endregion

        #region Controls

        /// <summary>
        /// Builds eight layout rows, indexed 0 to 7. The row argument of each addControl must match
        /// the order of the addRow calls above it. Each default value is assigned before its change
        /// handler is subscribed, so setting the defaults does not trigger a solve. Undo recording
        /// starts only after all controls exist.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);

            // Slice spacing
            attributes.layoutControl.addRow(1);
            CustomLabelControl lblSliceSpacing = CustomLabelControl.getStandardTitleLabel("lblSliceSpacing", "Slice spacing");
            lblSliceSpacing.tooltip = new CustomControlTooltip("Slice spacing", "Select the slice spacing type.");
            attributes.layoutControl.addControl(0, 0, lblSliceSpacing, TableLayoutJustify.Center);

            attributes.layoutControl.addRow(1);
            m_cboSliceSpacing = new CustomDropdownListControl("cboSliceSpacing") { fillParent = true };
            m_cboSliceSpacing.tooltip = new CustomControlTooltip("Slice spacing droplist", "Select the type of slice spacing.");
            // Fills the dropdown in Enum.GetValues order. The index-plus-one cast in SolveInstance
            // relies on this order.
            foreach (LPIBeamShellSliceSpacing spacing in Enum.GetValues(typeof(LPIBeamShellSliceSpacing)))
            {
                m_cboSliceSpacing.addItem(spacing.getDescription());
            }
            attributes.layoutControl.addControl(1, 0, m_cboSliceSpacing, TableLayoutJustify.Center);
            m_cboSliceSpacing.selectedIndex = DEFAULT_SPACING;
            m_cboSliceSpacing.SelectedIndexChanged += spacingSelectionChanged;

            // Include slices at points
            attributes.layoutControl.addRow(2, new double[] { 4, 1 });
            CustomLabelControl lblIncludeAtPoints = new CustomLabelControl("lblIncludeAtPoints", 120, 20, "Include slices at points");
            m_chkIncludeAtPoints = new CustomCheckboxControl("chkIncludeAtPoints");
            CustomControlTooltip includeAtPointsToolTip = new CustomControlTooltip("Include slices checkbox", "Include slices at points along the slice path.");
            lblIncludeAtPoints.tooltip = includeAtPointsToolTip;
            m_chkIncludeAtPoints.tooltip = includeAtPointsToolTip;
            attributes.layoutControl.addControl(2, 0, lblIncludeAtPoints, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(2, 1, m_chkIncludeAtPoints, TableLayoutJustify.Right);
            m_chkIncludeAtPoints.value = true;
            m_chkIncludeAtPoints.ValueChanged += settingsChanged;

            // Smooth corners
            attributes.layoutControl.addRow(2, new double[] { 4, 1 });
            CustomLabelControl lblSmoothCorners = new CustomLabelControl("lblSmoothCorners", 140, 20, "Smooth corners on path");
            m_chkSmoothCorners = new CustomCheckboxControl("chkSmoothCorners");
            CustomControlTooltip smoothCornersToolTip = new CustomControlTooltip("Smooth corners checkbox",
                "Smooth corners on path at connections between two lines/arcs. "
                + "If enabled, the average tangent of the path will be used, otherwise two slices will be taken using each tangent.");
            lblSmoothCorners.tooltip = smoothCornersToolTip;
            m_chkSmoothCorners.tooltip = smoothCornersToolTip;
            attributes.layoutControl.addControl(3, 0, lblSmoothCorners, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(3, 1, m_chkSmoothCorners, TableLayoutJustify.Right);
            m_chkSmoothCorners.value = true;
            m_chkSmoothCorners.ValueChanged += settingsChanged;

            // Include whole elements
            attributes.layoutControl.addRow(2, new double[] { 4, 1 });
            m_lblIncludeOnlyWholeElements = new CustomLabelControl("lblIncludeWhole", 150, 20, "Include whole elements only");
            m_chkIncludeOnlyWholeElements = new CustomCheckboxControl("chkIncludeWhole");
            CustomControlTooltip includeOnlyWholeElementsToolTip = new CustomControlTooltip("Include whole checkbox",
                "When using a custom slice width, include elements that are wholly within the slice width.");
            m_lblIncludeOnlyWholeElements.tooltip = includeOnlyWholeElementsToolTip;
            m_chkIncludeOnlyWholeElements.tooltip = includeOnlyWholeElementsToolTip;
            attributes.layoutControl.addControl(4, 0, m_lblIncludeOnlyWholeElements, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(4, 1, m_chkIncludeOnlyWholeElements, TableLayoutJustify.Right);
            m_chkIncludeOnlyWholeElements.value = true;
            m_chkIncludeOnlyWholeElements.ValueChanged += settingsChanged;


            // Moments about
            attributes.layoutControl.addRow(1);
            CustomLabelControl lblMomentsAbout = CustomLabelControl.getStandardTitleLabel("lblMomentsAbout", "Moments about");
            lblMomentsAbout.tooltip = new CustomControlTooltip("Moments about menu", "Moments about settings.");
            attributes.layoutControl.addControl(5, 0, lblMomentsAbout, TableLayoutJustify.Center);

            // A 3:1 width split places the radio-button label on the left and the radio on the
            // right.
            attributes.layoutControl.addRow(2, new double[] { 3, 1 });
            CustomLabelControl lblNeutralAxis = new CustomLabelControl("lblNeutralAxis", 100, 20, "Neutral axis") { fillParent = true };
            lblNeutralAxis.horizontalAlign = StringAlignment.Near;
            CustomControlTooltip neutralAxisToolTip = new CustomControlTooltip("Neutral axis radio button", "Moments will be calculated about the neutral axis.");
            lblNeutralAxis.tooltip = neutralAxisToolTip;
            m_optNeutralAxis = new CustomRadioControl("optNeutralAxis");
            m_optNeutralAxis.tooltip = neutralAxisToolTip;
            attributes.layoutControl.addControl(6, 0, lblNeutralAxis, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(6, 1, m_optNeutralAxis, TableLayoutJustify.Right);
            // Neutral axis is the initial choice. The slice-path radio is left unset.
            m_optNeutralAxis.value = true;

            attributes.layoutControl.addRow(2, new double[] { 3, 1 });
            CustomLabelControl lblSlicePath = new CustomLabelControl("lblSlicePath", 100, 20, "Slice path") { fillParent = true };
            lblSlicePath.horizontalAlign = StringAlignment.Near;
            CustomControlTooltip slicePathToolTip = new CustomControlTooltip("Slice path radio button", "Moments will be calculated about the slice path.");
            lblSlicePath.tooltip = slicePathToolTip;
            m_optSlicePath = new CustomRadioControl("optSlicePath");
            m_optSlicePath.tooltip = slicePathToolTip;
            attributes.layoutControl.addControl(7, 0, lblSlicePath, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(7, 1, m_optSlicePath, TableLayoutJustify.Right);

            // Only the neutral-axis radio is subscribed. A change to the choice reaches
            // settingsChanged through this radio's ValueChanged event.
            m_optNeutralAxis.ValueChanged += settingsChanged;

            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        /// <summary>
        /// Changes to the checkboxes and the neutral-axis radio force a new solution, so
        /// SolveInstance picks up the new control values.
        /// </summary>
        private void settingsChanged(object sender, EventArgs e)
        {
            this.forceSolution();
        }

        /// <summary>
        /// A new spacing selection also forces a solution. SolveInstance then converts the new
        /// index into a spacing type.
        /// </summary>
        private void spacingSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            this.forceSolution();
        }

        #endregion
    }
}
