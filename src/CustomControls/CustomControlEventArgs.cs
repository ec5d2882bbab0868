using BIMExport;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using System;
using System.Drawing.Drawing2D;

namespace pelrora.CustomControls {
	/// <summary>
	/// Carries both the old and the new checkbox state, so a handler can tell a real toggle from a
	/// repeated set. Both values are fixed at construction.
	/// </summary>
	public class CheckboxValueChangedEventArgs : EventArgs {
		public CheckboxValueChangedEventArgs(bool previousValue, bool newValue) {
			this.previousValue = previousValue;
			this.value = newValue;
		}

		public bool previousValue { get; private set; }

		public bool value { get; private set; }
	}

	/// <summary>
	/// EventArgs for <see cref="CustomDropdownListControl.selectedIndexChanged"/> event(s)
	/// </summary>
	internal class DropdownListSelectedIndexChangedEventArgs : EventArgs {
		private int m_selectedIndex;
		private int m_previousIndex;

		/// <summary>
		/// The previous index comes first and the new one second. Both are ints, so swapping them
		/// at a call site still compiles.
		/// </summary>
		public DropdownListSelectedIndexChangedEventArgs(int previousSelectedIndex, int selectedIndex) {
			m_previousIndex = previousSelectedIndex;
			m_selectedIndex = selectedIndex;
		}

		public int previousSelectedIndex {
			get {
				return m_previousIndex;
			}
		}

		public int selectedIndex { 
			get {
				return m_selectedIndex;
			}
		}
	}

	/// <summary>
	/// EventArgs for <see cref="CustomRadioControl.ValueChanged"/> event(s)
	/// </summary>
	internal class RadioValueChangedEventArgs : EventArgs {
		/// <summary>
		/// The previous value comes before the new one. Both are bools, so swapping them at a call
		/// site still compiles.
		/// </summary>
		public RadioValueChangedEventArgs(bool previousValue, bool newValue, CustomRadioControl lastEnabledSibling) {
			this.previousValue = previousValue;
			this.value = newValue;
			this.lastEnabledSibling = lastEnabledSibling;
		}

		public bool previousValue { get; private set; }

		public bool value { get; private set; }
		/// <summary>
		/// The last radio button that had this value, or was changed (presumably by some other source) to have the same group number but was itself disabled
		/// </summary>
		/// <remarks>
		/// For example, imagine there are two radio buttons, SideA and SideB, both in group "Side". When SideA is changed, ideally SideB should be unselected.
		/// If the code changes SideA's value to false, the code can fire the value changed event for SideA, which will shortly mean SideA is enabled (toggled false),
		/// and SideB toggled true to match the group number. Once SideA's event has finished raising, the code then fires the value changed event for SideB with
		/// the previousValue = false, value = true, and lastEnabledSibling = SideA. This allows code to make the decision about how to create the behaviour the
		/// programmer wants with respect to SideA and SideB.
		/// </remarks>
		internal CustomRadioControl lastEnabledSibling { get; private set; }
	}
}
