/*
 * A round radio button. A left click on an unselected button selects it and redraws. ValueChanged
 * carries the old value, the new value and the first selected radio found under the same topmost
 * table layout, looked up before the change. The control does not clear other radios itself.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace pelrora.CustomControls
{
    internal class CustomRadioControl: CustomControl
    {
        /// <summary>
        /// A fixed 14 by 14 px circle.
        /// </summary>
        public CustomRadioControl(string name)
            : base(name, 14, 14)
        {

        }

        public event EventHandler<RadioValueChangedEventArgs> ValueChanged;

        #region Properties
        public bool value
        {
            get { return this.m_value; }
            // Always goes through setValue, so ValueChanged fires even when the value is
            // unchanged, and no redraw is requested.
            set { this.setValue(value); }
        }
        #endregion

        #region Fields
        private bool m_value;
        #endregion

        internal override void render(Graphics graphics)
        {
            RectangleF outlineBounds = this.actualBounds;

            //Unselected
            graphics.DrawEllipse(Pens.Black, outlineBounds.X, outlineBounds.Y, outlineBounds.Width, outlineBounds.Height);
            // The white fill is inset half a pixel to keep the outline visible. The selected dot
            // is inset a further 2 px.
            outlineBounds.Inflate(-0.5f,-0.5f);

            graphics.FillEllipse(Brushes.White, outlineBounds);

            if(this.value)
            {
                outlineBounds.Inflate(-2f, -2f);
                graphics.FillEllipse(Brushes.Black, outlineBounds);
            }
        }
        protected override GH_ObjectResponse controlMouseDown(GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Clicking a selected radio leaves it selected but still consumes the click.
                if(this.value == false)
                {
                    this.setValue(true);
                    this.requestRender(this, EventArgs.Empty);
                }
                return GH_ObjectResponse.Handled;
            }
            return GH_ObjectResponse.Ignore;
        }

        protected override bool controlMouseMove(GH_CanvasMouseEvent e)
        {
            return false;
        }

        private void setValue(bool value)
        {
            // The sibling is looked up before m_value changes, so if this radio is already
            // selected it may be returned as its own sibling.
            var sibling = this.getEnabledSibling();
            var originalValue = this.m_value;
            this.m_value = value;
            this.ValueChanged?.Invoke(this, new RadioValueChangedEventArgs(originalValue, value, sibling));
        }
        private CustomRadioControl getEnabledSibling()
        {
            // Requires the topmost parent to be a CustomTableLayoutControl. It returns the first
            // selected radio in allControls order, or null if none is selected.
            foreach (var control in ((CustomTableLayoutControl)this.getTopmostParent()).allControls().Where(c => c is CustomRadioControl))
            {
                var radioControl = (CustomRadioControl)control;
                if (radioControl.value) return radioControl;
            }
            return null;
        }
    }
}
