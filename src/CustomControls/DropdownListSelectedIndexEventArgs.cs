/*
 * Event data that carries one integer, read back through a read-only property, giving the selected
 * index of a dropdown list.
 */
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

using System;
using System.Windows.Forms;

namespace pelrora.CustomControls
{
    // Event data carrying the selected index of a dropdown list
    class DropdownListSelectedIndexEventArgs : EventArgs
    {
        private int m_selectedIndex;

        public DropdownListSelectedIndexEventArgs(int selectedIndex)
        {
            m_selectedIndex = selectedIndex;
        }

        public int selectedIndex
        {
            get
            {
                return m_selectedIndex;
            }
        }
    }
}
