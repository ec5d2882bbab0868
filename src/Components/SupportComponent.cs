/*
 * Defines a Grasshopper component that builds a support from a name, translational and rotational
 * spring vectors, and six fixed-condition checkboxes drawn on the component. For each of the six
 * degrees of freedom, in the order Tx, Ty, Tz, Rx, Ry, Rz, a positive spring takes precedence over
 * a ticked checkbox. A zero spring with no tick leaves that degree as a plain condition. The
 * checkbox states live in the array filled by CreateAttributes, are saved as six bytes on Write
 * and restored on Read, and any checkbox change forces a new solution.
 */
using System.Drawing;
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using pelrora.Goos;
using GH_IO.Serialization;
using Rhino.Geometry;
using pelrora.CustomControls;
using pelrora.Parameters;
using pelrora.Common;
using BIMExport.LPIModelObjects;
using BIMExport.Common.Enums;
using System.Linq;
using BIMExport.Common;
using pelrora.CustomControls.UndoRedo;

namespace pelrora.Components
{


    public class SupportComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Support";
        /// <summary>
        /// Key under which the checkbox states are stored as one byte each, 1 for ticked and 0 for
        /// clear.
        /// </summary>
        private readonly string STORED_CONDITIONS = "Stored_FixedConditions";

        /// <summary>
        /// Index order matches the spring array: 0 to 2 are translations, 3 to 5 rotations. It is
        /// filled only by CreateAttributes, which must therefore run before solving, writing or
        /// reading.
        /// </summary>
        private CustomCheckboxControl[] m_checkboxes = new CustomCheckboxControl[6];

        /// <summary>
        /// Each implementation of GH_Component must provide a public constructor
        /// without any arguments.
        /// 
        /// </summary>
        public SupportComponent() : base(COMPONENT_LONG_NAME, "Supp", "Define a support.",
            "LORVILOR", "2.Attributes")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override Bitmap Icon => Properties.Resources.support;

        public override Guid ComponentGuid => new("ff263e5c-a5e5-4a34-9ce6-b7bd68bfdac2");

        public override string pdfDestinationName => "nd_support";

        public override void AddedToDocument(GH_Document document)
        {
            if (Grasshopper.Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Grasshopper.Instances.ActiveCanvas);
            }

            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Disposes the custom control layout built in CreateAttributes before the base removal
            // runs.
            this.attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Support name.", GH_ParamAccess.item);
            // Both spring inputs default to the zero vector, so with nothing connected the states
            // come from the checkboxes alone.
            pManager.AddVectorParameter("Trans. springs ", "TrSpr", $"Translational springs (uX,uY,uZ)." +
                $"Any positive value will override any fixed conditions set for a given degree of freedom.", GH_ParamAccess.item, new Vector3d(0, 0, 0));
            pManager.AddVectorParameter("Rot. springs", "RotSpr", $"Rotational springs (thX,thY,thZ). " +
                $"Any positive value will override any fixed conditions set for a given degree of freedom.", GH_ParamAccess.item, new Vector3d(0, 0, 0));
            // All inputs are optional; an unconnected Name leaves the empty string set in
            // SolveInstance.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new SupportParameter(), "Support", "Sup", $"Defines a LORVILOR support.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = "";
            Vector3d translSprings = new Vector3d(), rotationalSprings = new Vector3d();

            DA.GetData(0, ref name);
            DA.GetData(1, ref translSprings);
            DA.GetData(2, ref rotationalSprings);

            // Flattens both vectors into one array indexed the same way as the checkboxes.
            double[] springValues = new double[6] { translSprings.X, translSprings.Y, translSprings.Z, rotationalSprings.X, rotationalSprings.Y, rotationalSprings.Z };
            bool[] fixedConditions = getCheckboxValues();
            // Any negative component rejects the whole support; zero is allowed and means no
            // spring.
            if (springValues.Any(v => v < 0))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Negative spring values are not allowed.");
                return;
            }

            // For example, TrSpr (0, 5, 0) with Tx and Ty ticked and Tz clear gives Tx Fixed, Ty
            // Spring because 5 > 0 overrides the tick, and Tz Condition.
            SupportState[] states = new SupportState[6];
            for (int i = 0; i < 6; i++)
            {
                if (springValues[i] > 0)
                {
                    states[i] = SupportState.Spring;
                }
                else if (fixedConditions[i])
                {
                    states[i] = SupportState.Fixed;
                }
                else
                {
                    states[i] = SupportState.Condition;
                }
            }

            // The spring values are passed as given, including zeros for degrees that are fixed or
            // left as conditions.
            LPISupport support = new LPISupport(states, springValues, name);

            DA.SetData(0, new SupportGoo(support));
        }

        public override bool Write(GH_IWriter writer)
        {
            // Encodes each checkbox as one byte, true as 1 and false as 0, in Tx to Rz order.
            byte[] conditions = getCheckboxValues().Select(c => Convert.ToByte(c ? 1 : 0)).ToArray();
            writer.SetByteArray(STORED_CONDITIONS, conditions);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // Undo recording is paused so that restoring checkbox values from the file creates no
            // undo steps. Any exception from reading or applying the bytes is ignored, and
            // recording resumes after the try block either way.
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);
            try
            {
                byte[] conditions = reader.GetByteArray(STORED_CONDITIONS);
                updateControls(conditions);
            }
            catch
            {

            }
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);

            return base.Read(reader);
        }

        private void updateControls(byte[] fixedConditions)
        {
            // Loops over the stored bytes, so a shorter array updates only the first checkboxes;
            // any nonzero byte ticks the box.
            for (int i = 0; i < fixedConditions.Length; i++)
            {
                m_checkboxes[i].value = fixedConditions[i] == 0 ? false : true;
            }
        }

        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);
            attributes.layoutControl.addRow(1);

            CustomLabelControl lblConditions = CustomLabelControl.getStandardTitleLabel("lblConditions", "Conditions");
            lblConditions.tooltip = new CustomControlTooltip("Conditions menu", "Settings for the support conditions.");
            attributes.layoutControl.addControl(0, 0, lblConditions, TableLayoutJustify.Center);

            // Row 1 holds the six axis labels and row 2 the matching checkboxes, both in columns 0
            // to 5.
            attributes.layoutControl.addRow(6);
            List<string> labels = new() { "Tx", "Ty", "Tz", "Rx", "Ry", "Rz" };

            for (int i = 0; i < labels.Count; i++)
            {
                CustomLabelControl lblAssignmentMode = new CustomLabelControl("lbl" + labels[i], 24, 20, labels[i]);
                lblAssignmentMode.horizontalAlign = StringAlignment.Center;
                lblAssignmentMode.tooltip = new CustomControlTooltip(labels[i] + " checkbox", "Fix " + labels[i] + " for the support.");
                attributes.layoutControl.addControl(1, i, lblAssignmentMode, TableLayoutJustify.Center);
            }

            attributes.layoutControl.addRow(6);

            for (int i = 0; i < 6; i++)
            {
                CustomCheckboxControl chkFixed = new CustomCheckboxControl("chk" + labels[i]);
                chkFixed.tooltip = new CustomControlTooltip(labels[i] + " checkbox", "Fix " + labels[i] + " for the support.");
                // Every toggle forces a new solution, so the output support follows the checkboxes
                // at once.
                chkFixed.ValueChanged += supportConditionsValueChanged;
                attributes.layoutControl.addControl(2, i, chkFixed, TableLayoutJustify.Center);
                m_checkboxes[i] = chkFixed;
            }
            // Recording starts only after all controls are added, so building the layout records
            // no undo steps.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        private void supportConditionsValueChanged(object? sender, EventArgs e)
        {
            this.forceSolution();
        }

        private bool[] getCheckboxValues()
        {
            bool[] values = new bool[6];
            // Reads the checkboxes in index order; the result always has six entries matching the
            // spring array.
            for (int i = 0; i < m_checkboxes.Length; i++)
            {
                values[i] = m_checkboxes[i].value;
            }

            return values;
        }

    }

}
