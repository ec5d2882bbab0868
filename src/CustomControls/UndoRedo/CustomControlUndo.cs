/*
 * Records changes made through checkbox, radio, dropdown and slider controls as entries on the
 * active Grasshopper document's undo server. Recording is switched on per table layout by
 * attaching handlers to the change events of its controls, and switched off by detaching them.
 * Each undo action stores one value. Undo and redo both hand the action to applyUndoAction, which
 * writes the stored value into the control and returns the value it replaced. The action keeps
 * that returned value, so the next call swaps back. Record IDs are kept per layout so all of a
 * layout's records can later be dropped from the undo server.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel.Undo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelrora.CustomControls.UndoRedo
{
    static class CustomControlUndo
    {
        /// <summary>
        /// Maps each layout to the IDs of the undo records pushed for its controls, for use by
        /// removeUndoRecordsFor.
        /// </summary>
        static Dictionary<CustomTableLayoutControl, List<Guid>> m_registeredUndoEvents = new Dictionary<CustomTableLayoutControl, List<Guid>>();

        /// <summary>
        /// Walks every control in the layout. The checkbox test is separate, while radio, dropdown
        /// and slider are tried in order, with at most one of those three handlers attached per
        /// control. Sliders record on drag end, so a whole drag is one undo step.
        /// </summary>
        internal static void startRecordingUndoActions(CustomTableLayoutControl layoutControl)
        {
            foreach (var control in layoutControl.allControls())
            {
                {
                    var ctrl = control as CustomCheckboxControl;
                    if (ctrl != null)
                    {
                        ctrl.ValueChanged += addCheckboxUndoRecord;
                    }
                }

                {
                    var ctrl = control as CustomRadioControl;
                    if (ctrl != null)
                    {
                        ctrl.ValueChanged += addRadioUndoRecord;
                    }
                    else
                    {
                        var droplist = control as CustomDropdownListControl;
                        if (droplist != null)
                        {
                            droplist.SelectedIndexChanged += addDroplistUndoRecord;
                        }
                        else
                        {
                            var slider = control as CustomValueSliderControl;
                            if (slider != null)
                            {
                                slider.DragEnded += addSliderUndoRecord;
                            }
                        }
                    }
                }
            }
        }

        internal static void stopRecordingUndoActions(CustomTableLayoutControl layoutControl)
        {
            foreach (var control in layoutControl.allControls())
            {
                {
                    var ctrl = control as CustomCheckboxControl;
                    if (ctrl != null)
                    {
                        ctrl.ValueChanged -= addCheckboxUndoRecord;
                    }
                }

                {
                    var ctrl = control as CustomRadioControl;
                    if (ctrl != null)
                    {
                        ctrl.ValueChanged -= addRadioUndoRecord;
                    }
                    else
                    {
                        var droplist = control as CustomDropdownListControl;
                        if (droplist != null)
                        {
                            droplist.SelectedIndexChanged -= addDroplistUndoRecord;
                        }
                        else
                        {
                            var slider = control as CustomValueSliderControl;
                            if (slider != null)
                            {
                                slider.DragEnded -= addSliderUndoRecord;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A drag that ends where it began adds no record. The action stores the start value for
        /// undo to restore.
        /// </summary>
        static void addSliderUndoRecord(object sender, ValueSliderDragEndedEventArgs e)
        {
            if (e.initialValue == e.finalValue)
                return;

            pushUndoRecord("Change slider value",
                new CustomValueSliderControlUndoAction(sender as CustomValueSliderControl, e.initialValue),
                getParentLayoutControl(sender as CustomControl));
        }

        /// <summary>
        /// Only the radio that became enabled pushes a record, holding the sibling that was enabled
        /// before. The matching change on the sibling that turned off is ignored, so one click
        /// gives one record.
        /// </summary>
        static void addRadioUndoRecord(object sender, RadioValueChangedEventArgs e)
        {
            if (e.previousValue == e.value)
                return;

            if (e.value == true)
            {
                pushUndoRecord("Enable radio button",
                    new CustomRadioControlUndoAction(sender as CustomRadioControl, e.lastEnabledSibling),
                    getParentLayoutControl(sender as CustomControl));
            }
        }

        static void addDroplistUndoRecord(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            // A negative previous index means there was no earlier selection to return to, so
            // nothing is recorded.
            if (e.previousSelectedIndex < 0 || e.previousSelectedIndex == e.selectedIndex)
                return;

            pushUndoRecord("Change droplist value",
                new CustomDropdownListControlUndoAction(sender as CustomDropdownListControl, e.previousSelectedIndex),
                getParentLayoutControl(sender as CustomControl));
        }

        static void addCheckboxUndoRecord(object sender, CheckboxValueChangedEventArgs e)
        {
            if (e.previousValue == e.value)
                return;

            // The record name follows the new state, for example "Disable checkbox" when the box
            // goes from true to false.
            pushUndoRecord((e.value ? "Enable": "Disable") + " checkbox",
                new CustomCheckboxControlUndoAction(sender as CustomCheckboxControl, e.previousValue),
                getParentLayoutControl(sender as CustomControl));
        }

        /// <summary>
        /// With no active document or undo server, the change is not recorded and nothing is
        /// registered for the layout.
        /// </summary>
        static void pushUndoRecord(string name, GH_UndoAction action, CustomTableLayoutControl layoutControl)
        {
            if (Grasshopper.Instances.ActiveDocument?.UndoServer != null)
            {
                registerRecordForLayout(Grasshopper.Instances.ActiveDocument.UndoServer.PushUndoRecord(name, action), layoutControl);
            }
        }

        /// <summary>
        /// Writes the action's stored state into its control and returns what it replaced, so the
        /// caller can keep it for the opposite step. For example, after a checkbox goes from false
        /// to true, undo writes false and returns true, then redo writes true and returns false.
        /// Returns null if the action is of none of the four known kinds.
        /// </summary>
        internal static object applyUndoAction(CustomControlUndoAction action)
        {
            // Handlers are detached around each write, so any change event the assignment raises
            // does not push a new undo record while undoing.
            void stopRecording() { stopRecordingUndoActions(CustomControlUndo.getParentLayoutControl(action.control)); }
            void startRecording() { startRecordingUndoActions(CustomControlUndo.getParentLayoutControl(action.control)); }

            {
                var ctrlAction = action as CustomCheckboxControlUndoAction;
                if (ctrlAction != null)
                {
                    stopRecording();
                    bool previousValue = ctrlAction.control.value;
                    ctrlAction.control.value = ctrlAction.value;
                    startRecording();

                    return previousValue;
                }
            }

            {
                var ctrlAction = action as CustomRadioControlUndoAction;
                if (ctrlAction != null)
                {
                    stopRecording();

                    bool predicate(CustomControl c)
                    {
                        var ctrl = c as CustomRadioControl;
                        return ctrl != null && ctrl.value == true;
                    };
                    // The returned radio is the first enabled one found anywhere in the topmost
                    // layout, looked up before the stored sibling is switched on. It becomes the
                    // target of the next swap.
                    CustomRadioControl previousValue = (CustomRadioControl)(CustomControlUndo.getParentLayoutControl(ctrlAction.control).allControls().FirstOrDefault(predicate));
                    ctrlAction.lastEnabledSibling.value = true;
                    startRecording();

                    return previousValue;
                }
            }

            {
                var ctrlAction = action as CustomDropdownListControlUndoAction;
                if (ctrlAction != null)
                {
                    stopRecording();
                    int previousValue = ctrlAction.control.selectedIndex;
                    ctrlAction.control.selectedIndex = ctrlAction.index;
                    startRecording();

                    return previousValue;
                }
            }

            {
                var ctrlAction = action as CustomValueSliderControlUndoAction;
                if (ctrlAction != null)
                {
                    stopRecording();
                    double previousValue = ctrlAction.control.value;
                    ctrlAction.control.value = ctrlAction.value;
                    startRecording();

                    return previousValue;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the list the first time a layout records anything.
        /// </summary>
        static void registerRecordForLayout(Guid recordGuid, CustomTableLayoutControl layoutControl)
        {
            if (!(m_registeredUndoEvents.ContainsKey(layoutControl)))
            {
                m_registeredUndoEvents.Add(layoutControl, new List<Guid>());
            }
            m_registeredUndoEvents[layoutControl].Add(recordGuid);
        }

        /// <summary>
        /// The cast throws if a control's topmost parent is not a table layout, so every recorded
        /// control must sit under one.
        /// </summary>
        static CustomTableLayoutControl getParentLayoutControl(CustomControl control)
        {
            return (CustomTableLayoutControl)control.getTopmostParent();
        }

        /// <summary>
        /// Removes each registered record from the active document's undo server, if any, and then
        /// forgets the layout. A layout with no registered records is left alone.
        /// </summary>
        internal static void removeUndoRecordsFor(CustomTableLayoutControl layoutControl)
        {
            if (m_registeredUndoEvents.ContainsKey(layoutControl))
            {
                foreach (Guid guid in m_registeredUndoEvents[layoutControl])
                {
                    Grasshopper.Instances.ActiveDocument?.UndoServer?.RemoveRecord(guid);
                }

                m_registeredUndoEvents.Remove(layoutControl);
            }
        }
    }

    /// <summary>
    /// Base for the per-control actions. It holds the control whose state is swapped on undo and
    /// redo.
    /// </summary>
    abstract class CustomControlUndoAction : GH_UndoAction
    {
        CustomControl m_control;

        public CustomControlUndoAction(CustomControl control) : base()
        {
            m_control = control;
        }

        public CustomControl control { get { return m_control; } }
    }

    /// <summary>
    /// m_value holds the checkbox state to write on the next undo or redo. After each call, it
    /// holds the state just replaced.
    /// </summary>
    sealed class CustomCheckboxControlUndoAction : CustomControlUndoAction
    {
        bool m_value;

        public CustomCheckboxControlUndoAction(CustomCheckboxControl checkboxCtrl, bool value) : base(checkboxCtrl)
        {
            m_value = value;
        }

        public bool value { get { return m_value; } }
        public CustomCheckboxControl control { get { return (CustomCheckboxControl)(base.control); } }

        protected override void Internal_Redo(Grasshopper.Kernel.GH_Document doc)
        {
            // The cast relies on applyUndoAction returning a bool for checkbox actions. Redo and
            // undo share the same swap.
            m_value = (bool)(CustomControlUndo.applyUndoAction(this));
        }

        protected override void Internal_Undo(Grasshopper.Kernel.GH_Document doc)
        {
            m_value = (bool)(CustomControlUndo.applyUndoAction(this));
        }
    }

    /// <summary>
    /// m_lastEnabledSibling is the radio to switch on at the next undo or redo. After each call, it
    /// becomes whichever radio was enabled before.
    /// </summary>
    sealed class CustomRadioControlUndoAction : CustomControlUndoAction
    {
        CustomRadioControl m_lastEnabledSibling;

        public CustomRadioControlUndoAction(CustomRadioControl radioCtrl, CustomRadioControl lastEnabledSibling) : base(radioCtrl)
        {
            m_lastEnabledSibling = lastEnabledSibling;
        }

        public CustomRadioControl lastEnabledSibling { get { return m_lastEnabledSibling; } }
        public CustomRadioControl control { get { return (CustomRadioControl)(base.control); } }

        protected override void Internal_Redo(Grasshopper.Kernel.GH_Document doc)
        {
            m_lastEnabledSibling = (CustomRadioControl)(CustomControlUndo.applyUndoAction(this));
        }

        protected override void Internal_Undo(Grasshopper.Kernel.GH_Document doc)
        {
            m_lastEnabledSibling = (CustomRadioControl)(CustomControlUndo.applyUndoAction(this));
        }
    }

    /// <summary>
    /// m_index is the dropdown selection to restore. Each undo or redo replaces it with the
    /// selection it overwrote.
    /// </summary>
    sealed class CustomDropdownListControlUndoAction : CustomControlUndoAction
    {
        int m_index;

        public CustomDropdownListControlUndoAction(CustomDropdownListControl listCtrl, int index) : base(listCtrl)
        {
            m_index = index;
        }

        public int index { get { return m_index; } }
        public CustomDropdownListControl control { get { return (CustomDropdownListControl)(base.control); } }

        protected override void Internal_Redo(Grasshopper.Kernel.GH_Document doc)
        {
            m_index = (int)(CustomControlUndo.applyUndoAction(this));
        }

        protected override void Internal_Undo(Grasshopper.Kernel.GH_Document doc)
        {
            m_index = (int)(CustomControlUndo.applyUndoAction(this));
        }
    }

    /// <summary>
    /// m_value is the slider value to restore. It starts as the value from before the drag and then
    /// alternates with each undo and redo.
    /// </summary>
    sealed class CustomValueSliderControlUndoAction : CustomControlUndoAction
    {
        double m_value;

        public CustomValueSliderControlUndoAction(CustomValueSliderControl sliderCtrl, double value) : base(sliderCtrl)
        {
            m_value = value;
        }

        public double value { get { return m_value; } }
        public CustomValueSliderControl control { get { return (CustomValueSliderControl)(base.control); } }

        protected override void Internal_Redo(Grasshopper.Kernel.GH_Document doc)
        {
            m_value = (double)(CustomControlUndo.applyUndoAction(this));
        }

        protected override void Internal_Undo(Grasshopper.Kernel.GH_Document doc)
        {
            m_value = (double)(CustomControlUndo.applyUndoAction(this));
        }
    }
}
