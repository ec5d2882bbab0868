/*
 * Event data that carries one boolean value from a custom radio control.
 */
using System;

using System.Windows.Forms;

namespace pelrora.CustomControls
{
    public class CustomRadioValueChangedEventArgs : EventArgs
    {
        public CustomRadioValueChangedEventArgs(bool value)
        {
            this.value = value;
        }

        public bool value { get; private set; }
    }

}
