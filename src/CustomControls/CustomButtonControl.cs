/*
 * Draws a labelled button on a control box as a Grasshopper text capsule, using the grey palette
 * when enabled and the locked palette when not. Mouse presses are answered as handled, and mouse
 * moves return false; this class changes no state in response to either.
 */
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using pelrora.Properties;

namespace pelrora.CustomControls {
    /// <summary>
    /// Provides an implementation of a button that can be rendered on a <see cref="CustomControlBox"/>.
    /// </summary>
    internal class CustomButtonControl : CustomControl {

        public string text { get; set; } = string.Empty;
        public Font font { get; set; } = new Font(FontFamily.GenericSansSerif, 8.75f, FontStyle.Bold);

        public CustomButtonControl(string name, int widthPx, int heightPx) : base(name, widthPx, heightPx) { }

        internal override void render(Graphics graphics) {
            RectangleF bounds = actualBounds;

            RectangleF textBounds = actualBounds;
            // Shrinking by 1.5 on every side keeps the label inside the capsule outline, so a
            // 100×20 box gives a 97×17 text area.
            textBounds.Inflate(-1.5f, -1.5f);

            var palette = enabled ? GH_Palette.Grey : GH_Palette.Locked;
            var capsule = GH_Capsule.CreateTextCapsule(bounds, textBounds, palette, text, CustomControlGraphics.adjustFontScale(font), 2, 0);
            capsule.Render(graphics, false, false, false);
            // A new capsule is built on every render and disposed right after drawing, so nothing
            // is kept between renders.
            capsule.Dispose();
        }

        protected override GH_ObjectResponse controlMouseDown(GH_CanvasMouseEvent e) {
            return GH_ObjectResponse.Handled;
        }

        protected override bool controlMouseMove(GH_CanvasMouseEvent e) {
            return false;
        }
    }
}
