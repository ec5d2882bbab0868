/*
 * Builds a line-mesh release definition from a grid of twelve checkboxes drawn on the component
 * itself, with no wired inputs. Six degrees of freedom (ux, uy, uz, thx, thy, thz) are shown for
 * each end. CreateAttributes builds the controls and hooks them to a handler that re-solves the
 * component. SolveInstance, Write and Read all pass through the two checkbox arrays in that same
 * index order, so CreateAttributes must run before any of them. Saved state is one byte per
 * checkbox, and loading it back is kept out of the undo history.
 */
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using pelrora.Common;
using pelrora.CustomControls;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;
using pelrora.CustomControls.UndoRedo;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace pelrora.Components
{
    public class LineMeshReleasesComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Line mesh releases";

        /// <summary>
        /// Underlined default system font, shared by the "Start" and "End" column headers.
        /// </summary>
        internal static readonly Font STANDARD_BOLD_UNDERLINE = new Font(SystemFonts.DefaultFont, FontStyle.Underline);
        
        /// <summary>
        /// Index i matches dofNames[i] in CreateAttributes, so 0 is ux and 5 is thz. The entries
        /// stay null until CreateAttributes fills them.
        /// </summary>
        private CustomCheckboxControl[] m_startCheckboxes = new CustomCheckboxControl[6];
        private CustomCheckboxControl[] m_endCheckboxes = new CustomCheckboxControl[6];

        public LineMeshReleasesComponent() : base(COMPONENT_LONG_NAME, "LnMshRel", "Define releases for line meshes.", "LORVILOR", "2.Attributes") { }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        protected override System.Drawing.Bitmap Icon => Resources.line_mesh_release;
        public override Guid ComponentGuid => new Guid("6a685c95-da4c-4cda-abf4-1cebc7d9b90c");
        public override string pdfDestinationName => "nd_line_mesh_releases";

        public override void AddedToDocument(GH_Document document)
        {
            if (Grasshopper.Instances.ActiveCanvas != null) CustomControlGraphics.initScaleFactor(Grasshopper.Instances.ActiveCanvas);
            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Disposes the custom layout control this component owns before the base removal runs.
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new LineMeshReleasesParameter(), "Releases", "Rel", "Releases for the start and end of a line mesh.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Checked means released, unchecked means fixed. For example, if only start uy and thz
            // are checked, startReleases is [FIXED, RELEASED, FIXED, FIXED, FIXED, RELEASED].
            var (startArray, endArray) = getCheckboxValues();

            EndConditionType[] startReleases = (startArray.Select(r => r ? EndConditionType.RELEASED : EndConditionType.FIXED).ToArray());
            EndConditionType[] endReleases = (endArray.Select(r => r ? EndConditionType.RELEASED : EndConditionType.FIXED).ToArray());

            // Each end pairs its six conditions with a fresh six-element array of zeros.
            LPILineMeshEndConditions lpiStart = new LPILineMeshEndConditions(startReleases, new double[6]);
            LPILineMeshEndConditions lpiEnd = new LPILineMeshEndConditions(endReleases, new double[6]);

            GHLineMeshReleases releases = new GHLineMeshReleases(lpiStart, lpiEnd);

            DA.SetData(0, new LineMeshReleasesGoo(releases));
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            var (startArray, endArray) = getCheckboxValues();

            // Stored as 1 for checked and 0 for unchecked, in degree-of-freedom order. The example
            // above would be written as [0,1,0,0,0,1].
            byte[] startReleases = startArray.Select(r => Convert.ToByte(r ? 1 : 0)).ToArray();
            byte[] endReleases = endArray.Select(r => Convert.ToByte(r ? 1 : 0)).ToArray();

            writer.SetByteArray("ReleasesStart", startReleases);
            writer.SetByteArray("ReleasesEnd", endReleases);

            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Undo recording is paused so that restoring saved values does not show up as user
            // edits. It is resumed after the try block whether or not the read succeeded.
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);

            try
            {
                var startReleases = reader.GetByteArray("ReleasesStart");
                var endReleases = reader.GetByteArray("ReleasesEnd");
                updateControls(startReleases, endReleases);
            }
            catch { }

            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
            return base.Read(reader);
        }

        /// <summary>
        /// Any nonzero byte counts as checked. The loop length comes from the stored arrays, so
        /// each array must have at most six entries to fit the checkbox arrays.
        /// </summary>
        private void updateControls(byte[] startReleases, byte[] endReleases)
        {
            for (int i = 0; i < startReleases.Length; i++)
            {
                m_startCheckboxes[i].value = startReleases[i] == 0 ? false : true;
            }

            for (int i = 0; i < endReleases.Length; i++)
            {
                m_endCheckboxes[i].value = endReleases[i] == 0 ? false : true;
            }
        }

        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);
            // Row 0 is the header: a blank corner cell, then "Start" in column 1 and "End" in
            // column 2.
            attributes.layoutControl.addRow(3);

            CustomLabelControl lblGlobal = new CustomLabelControl("", 26, 20)
            {
                fillParent = true,
            };
            attributes.layoutControl.addControl(0, 0, lblGlobal, TableLayoutJustify.Center);

            CustomLabelControl lblStart = new CustomLabelControl("lblStart", 30, 16, "Start")
            {
                fillParent = true,
                font = STANDARD_BOLD_UNDERLINE
            };
            lblStart.tooltip = new CustomControlTooltip("Start releases", "Release any number of degrees of freedom for the start of the line mesh.");
            attributes.layoutControl.addControl(0, 1, lblStart, TableLayoutJustify.Center);

            CustomLabelControl lblEnd = new CustomLabelControl("lblEnd", 30, 20, "End")
            {
                fillParent = true,
                font = STANDARD_BOLD_UNDERLINE
            };
            lblEnd.tooltip = new CustomControlTooltip("End releases", "Release any number of degrees of freedom for the end of the line mesh.");
            attributes.layoutControl.addControl(0, 2, lblEnd, TableLayoutJustify.Center);

            List<string> dofNames = new List<string>() { "ux", "uy", "uz", "thx", "thy", "thz" };

            // Each loop pass adds row i+1: the degree-of-freedom label in column 0, the start
            // checkbox in column 1 and the end checkbox in column 2.
            for (int i = 0; i < 6; i++)
            {
                attributes.layoutControl.addRow(3);

                CustomLabelControl lblRow = new CustomLabelControl("lbl" + dofNames[i], 26, 16, dofNames[i]);
                lblRow.horizontalAlign = StringAlignment.Near;
                lblRow.tooltip = new CustomControlTooltip(dofNames[i] + " checkbox", "Set a release in the " + dofNames[i] + " degree of freedom.");
                attributes.layoutControl.addControl(i + 1, 0, lblRow, TableLayoutJustify.Left);

                m_startCheckboxes[i] = new CustomCheckboxControl("chkStart" + dofNames[i]);
                m_startCheckboxes[i].tooltip = new CustomControlTooltip(dofNames[i] + " checkbox", "Set a release in the " + dofNames[i] + " degree of freedom.");
                // Both checkbox arrays share one handler, so toggling any box re-solves the whole
                // component.
                m_startCheckboxes[i].ValueChanged += releaseValueChanged;
                attributes.layoutControl.addControl(i + 1, 1, m_startCheckboxes[i], TableLayoutJustify.Center);

                m_endCheckboxes[i] = new CustomCheckboxControl("chkEnd" + dofNames[i]);
                m_endCheckboxes[i].tooltip = new CustomControlTooltip(dofNames[i] + " checkbox", "Set a release in the " + dofNames[i] + " degree of freedom.");
                m_endCheckboxes[i].ValueChanged += releaseValueChanged;
                attributes.layoutControl.addControl(i + 1, 2, m_endCheckboxes[i], TableLayoutJustify.Center);
            }

            // Recording starts only after every control exists, so building the layout leaves no
            // undo entries.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        private void releaseValueChanged(object sender, EventArgs e)
        {
            // Re-solving makes the Releases output follow every checkbox toggle.
            this.forceSolution();
        }

        /// <summary>
        /// Reads the current checkbox states into two new six-element arrays, in the same index
        /// order as the checkbox arrays.
        /// </summary>
        private (bool[], bool[]) getCheckboxValues()
        {
            bool[] startArray = new bool[6];

            for (int i = 0; i < m_startCheckboxes.Length; i++)
            {
                startArray[i] = m_startCheckboxes[i].value;
            }

            bool[] endArray = new bool[6];

            for (int i = 0; i < m_endCheckboxes.Length; i++)
            {
                endArray[i] = m_endCheckboxes[i].value;
            }

            return (startArray, endArray);
        }
    }
}
