/*
 * Keeps the boolean state of a fixed 14×14 checkbox and draws it as a white rounded box, with a
 * check-mark image when the state is true. A left click flips the state. The property setter and
 * the click path both go through one private setter, which raises ValueChanged with the old and
 * new values.
 */
using System;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using pelrora.Properties;

namespace pelrora.CustomControls {
    /// <summary>
    /// Provides an implementation of a checkbox that can be rendered on a <see cref="CustomControlBox"/>. A <see cref="ValueChanged"/> can
    /// be hooked to track when the value has been updated.
    /// </summary>
    internal class CustomCheckboxControl : CustomControl {
        private bool m_value;

        public event EventHandler<CheckboxValueChangedEventArgs> ValueChanged;

        public CustomCheckboxControl(string name) : base(name, 14, 14) { }

        public bool value {
            get {
                return m_value;
            }
            set {
                setValue(value);
            }
        }

        internal override void render(Graphics graphics) {
            RectangleF bounds = actualBounds;
            Brush borderBrush = enabled ? Brushes.Black : CustomControlGraphics.DISABLED_CONTROL_BRUSH_DARK;
            using (Pen border = new Pen(borderBrush, CustomControlGraphics.CONTROL_BORDER_WIDTH)) CustomControlGraphics.drawFilledRectangleWithBorder(graphics, bounds, Brushes.White, border, CustomControlGraphics.CONTROL_BORDER_RADIUS);

            Image checkMarkImage = enabled ? Resources.check_mark_2 : Resources.check_mark_disabled;
            if (value) { // render check mark
                // Insetting by 1 keeps the image off the border: a 14×14 box gets a 12×12 image
                // area.
                bounds.Inflate(-1, -1);
                graphics.DrawImage(checkMarkImage, bounds);
            }

        }

        protected override GH_ObjectResponse controlMouseDown(GH_CanvasMouseEvent e) {
            if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                // Toggling reads the backing field and routes through setValue so subscribers are
                // told, then asks for a redraw. Other buttons return Ignore.
                setValue(!m_value);
                requestRender(this, EventArgs.Empty);

                return GH_ObjectResponse.Handled;
            }

            return GH_ObjectResponse.Ignore;
        }

        protected override bool controlMouseMove(GH_CanvasMouseEvent e) {
            return false;
        }
        /// <summary>
        /// ValueChanged fires on every call, even when the new value equals the old one, so
        /// handlers that care only about real changes must compare the two values themselves.
        /// </summary>
        private void setValue(bool value) {
            bool oldValue = m_value;
            m_value = value;
            ValueChanged?.Invoke(this, new CheckboxValueChangedEventArgs(oldValue, value));
        }
    }
}
