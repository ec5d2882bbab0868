/*
 * Builds an activate/deactivate attribute from an optional name and up to two loadcase names, with
 * a dropdown on the component that chooses the deactivation method. CreateAttributes fills the
 * dropdown from the DeactivateMethod enum and stores a parallel list of enum values in the
 * dropdown's tag. Every lookup of the chosen method reads that list at the selected index.
 * SolveInstance checks and trims the loadcase inputs, then wraps an LPIActivate and/or an
 * LPIDeactivate, each paired with its loadcase, into one output item. Write saves the selected
 * method by name and Read restores it, so CreateAttributes must have built the dropdown before
 * either runs.
 */
using BIMExport;
using BIMExport.LPIModelObjects;
using Grasshopper;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using pelrora.Common;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Parameters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI.Canvas;

namespace pelrora.Components
{
    public class ActivateDeactivateComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Activate/Deactivate";

        // Data storage
        private const string STORED_DEACT_METHOD = "Stored_DeactMethod";

        // Controls
        private CustomDropdownListControl m_deactMethodList;

        public ActivateDeactivateComponent() : base(COMPONENT_LONG_NAME, "ActDeact", "Define an activate/deactivate attribute. Such attributes are required for staged construction analysis.", "LORVILOR", "2.Attributes") { }
        public override GH_Exposure Exposure => GH_Exposure.quinary;
        protected override Bitmap Icon => Properties.Resources.actdeact;
        public override Guid ComponentGuid => new Guid("5b0cb7df-3209-40d5-ae90-e96d7e6cb72d");
        public override string pdfDestinationName => "nd_activate_deactivate";

        /// <summary>
        /// The custom control graphics scale factor is set up only when a canvas is active, before
        /// the base class adds the component to the document.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            if (Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
            }
            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // The layout control belongs to the custom attributes built in CreateAttributes, so it
            // is disposed here when the component leaves the document.
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Attribute name.", GH_ParamAccess.item);
            pManager.AddTextParameter("Activation loadcase", "ActLC", "Loadcase that triggers the activation.", GH_ParamAccess.item);
            pManager.AddTextParameter("Deactivation loadcase ", "DeactLC", "Loadcase that triggers the deactivation.", GH_ParamAccess.item);
            // The name is optional; when it is not supplied it stays "", so the attribute names
            // become " (activate)" and " (deactivate)".
            pManager[0].Optional = true;
            // The activation loadcase is optional because SolveInstance itself requires at least
            // one of the two loadcases.
            pManager[1].Optional = true;
            // Needs to be Optional so the user can leave it empty to use the deactivation method defined in the droplist
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new ActivateDeactivateParameter(), "Act-/Deactivate", "Act/Deact", "Activate/deactivate attribute.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var name_in = "";
            var act_in = "";
            var deact_in = "";

            DA.GetData(0, ref name_in);
            var actCaseWasDefined = DA.GetData(1, ref act_in);
            var deactCaseWasDefined = DA.GetData(2, ref deact_in);

            // With neither loadcase connected the solve stops with a warning and sets no output.
            if (!actCaseWasDefined && !deactCaseWasDefined)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "This component is valid only if a activation/deactivation loadcase is defined.");
                return;
            }

            if (actCaseWasDefined)
            {
                // A supplied loadcase must contain a non-whitespace character. Otherwise the solve
                // stops with an error.
                if (string.IsNullOrWhiteSpace(act_in))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loadcase name cannot be an empty string.");
                    return;
                }

                // The text is cut only when it contains the platform newline sequence, and then
                // only the first line is kept. For example, "Stage1\r\nStage2" becomes "Stage1".
                if (act_in.Contains(Environment.NewLine))
                {
                    act_in = act_in.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).First();
                }
            }

            if (deactCaseWasDefined)
            {
                if (string.IsNullOrWhiteSpace(deact_in))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loadcase name cannot be an empty string.");
                    return;
                }

                if (deact_in.Contains(Environment.NewLine))
                {
                    deact_in = deact_in.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).First();
                }
            }

            // Both loadcases are compared after trimming, so "LC1" and "LC1\r\nX" count as equal.
            // When only one loadcase is supplied, the other stays "" and cannot match, because a
            // supplied value was already checked to be non-blank.
            if (string.Equals(act_in, deact_in))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Activation and deactivation loadcases must be different.");
                return;
            }

            (LPIActivate, string) actData = default;
            (LPIDeactivate, string) deactData = default;

            // A loadcase that was not supplied leaves its tuple at default, a null object with a
            // null loadcase string, and both tuples are passed on as they are.
            if (actCaseWasDefined)
            {
                actData = (new LPIActivate(name_in + " (activate)"), act_in);
            }
            if (deactCaseWasDefined)
            {
                // The dropdown value is read only when a deactivation loadcase is supplied.
                // Otherwise the selected method has no effect on the output.
                DeactivateMethod m = getSelectedDeactivateMethod();
                deactData = (new LPIDeactivate(name_in + " (deactivate)", m), deact_in);
            }
            

            DA.SetData(0, new ActivateDeactivateGoo(new GHActivateDeactivate(actData, deactData)));
        }

        public override bool Write(GH_IWriter writer)
        {
            // The enum member name is stored, and Read parses it back by name, so a renamed enum
            // member falls back to the default on load.
            var deactMethod = getSelectedDeactivateMethod();
            writer.SetString(STORED_DEACT_METHOD, deactMethod.ToString());
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // Undo recording is paused while the stored selection is applied, then restarted
            // before the base class reads the rest.
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);
            try
            {
                // A missing key, or a string that does not parse, both end in the catch block
                // below.
                var deactMethodString = reader.GetString(STORED_DEACT_METHOD);
                if (Enum.TryParse<DeactivateMethod>(deactMethodString, out DeactivateMethod deactMethod))
                {
                    trySelectDeactMethod(deactMethod);
                } else
                {
                    throw new InvalidCastException("Deactivate method " + deactMethodString + " was not found.");
                }
            }
            catch
            {
                // The fallback is default(DeactivateMethod), the enum value 0. If 0 is not a
                // declared member, trySelectDeactMethod finds no index and selects entry 0.
                DeactivateMethod deactMethod = default(DeactivateMethod);
                trySelectDeactMethod(deactMethod);
            }
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
            return base.Read(reader);
        }

        public override void CreateAttributes()
        {
            // The layout has two rows: row 0 holds a bold title label and row 1 holds the method
            // dropdown.
            m_attributes = new CustomControlsAttributes(this);
            attributes.layoutControl.addRow(1);
            CustomLabelControl lblDeactMethod = new CustomLabelControl("lblDeactMethod", 20, 20, "Deactivation method") { fillParent = true, title = true };
            lblDeactMethod.font = Grasshopper.Kernel.GH_FontServer.StandardBold;
            lblDeactMethod.tooltip = new CustomControlTooltip("Deactivation method", "Deactivation method settings.");
            attributes.layoutControl.addControl(0, 0, lblDeactMethod, TableLayoutJustify.Center);


            attributes.layoutControl.addRow(1);
            m_deactMethodList = new CustomDropdownListControl("cboDeactMethod") { fillParent = true };
            m_deactMethodList.tooltip = new CustomControlTooltip("Deactivation method droplist", "Select a deactivation method. Only valid when a deactivation loadcase is defined on the component.");
            // The items are added in enum declaration order, and this list keeps the same order,
            // so dropdown index i maps to deactMethodSelectionIndices[i].
            var deactMethodSelectionIndices = new List<DeactivateMethod>();
            var methods = Enum.GetValues(typeof(DeactivateMethod));
            foreach (var method in methods)
            {
                m_deactMethodList.addItem(GlobalHelpers.getDescription((Enum)method));
                deactMethodSelectionIndices.Add((DeactivateMethod)method);
            }
            m_deactMethodList.tag = deactMethodSelectionIndices;
            m_deactMethodList.SelectedIndexChanged += deactMethodSelectionChanged;
            attributes.layoutControl.addControl(1, 0, m_deactMethodList, TableLayoutJustify.Center);
            m_deactMethodList.selectedIndex = 0; // Stop existing activate/deact components from changing

            // Undo recording starts only after the controls are built and the initial index is
            // set.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        private void deactMethodSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            // Changing the method re-solves the component so that the output picks up the new
            // selection.
            this.forceSolution();
        }
        private DeactivateMethod getSelectedDeactivateMethod()
        {
            // This relies on the tag list built in CreateAttributes. The selected index is used
            // directly as a position in that list.
            var methods = m_deactMethodList.tag as List<DeactivateMethod>;
            var selectedMethod = methods[m_deactMethodList.selectedIndex];
            return selectedMethod;
        }

        private void trySelectDeactMethod(DeactivateMethod deactMethod)
        {
            var methods = m_deactMethodList.tag as List<DeactivateMethod>;
            // IndexOf returns -1 for a value that is not in the list, and in that case the first
            // dropdown entry is selected instead.
            int index = methods.IndexOf(deactMethod);
            if (index >= 0)
            {
                m_deactMethodList.selectedIndex = index;
            }
            else
            {
                m_deactMethodList.selectedIndex = 0;
            }
        }
    }
}
