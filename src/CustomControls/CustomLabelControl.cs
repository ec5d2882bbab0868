/*
 * A text label control that can also draw itself as a section title. In title mode it draws a
 * short 3D line on the left, bold text after it, and a second line from the end of the text to the
 * right edge. Setting title also sets fillParent. The label ignores mouse input, and when disabled
 * it draws its text with the dark disabled brush.
 */
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace pelrora.CustomControls
{
    internal class CustomLabelControl :
        CustomControl
    {
        #region Constants
        /// <summary>
        /// The left line is 15 px long, and title text starts at 16 px, one pixel past it.
        /// </summary>
        const float TITLE_LEFT_LINE_WIDTH = 15f;
        const float TITLE_LINE_WIDTH = 1.4f;
        private static readonly Font TITLE_FONT = GH_FontServer.StandardBold;
        #endregion

        #region Field
        private bool m_title = false;
        #endregion

        /// <summary>
        /// The label starts with zero width. Setting title here also sets fillParent, and the bold
        /// title font is used.
        /// </summary>
        internal static CustomLabelControl getStandardTitleLabel(string name, string text)
        {
            return new CustomLabelControl(name, 0, 16, text)
            {
                title = true,
                font = CustomLabelControl.TITLE_FONT
            };
        }

        #region Properties
        public string text { get; set; } = string.Empty;
        public Font font { get; set; } = GH_FontServer.Standard;
        public Brush brush { get; set; } = Brushes.Black;
        public StringAlignment horizontalAlign { get; set; } = StringAlignment.Near;
        public StringAlignment verticalAlign { get; set; } = StringAlignment.Center;
        /// <summary>
        /// Left at the enum default, StringTrimming.None, unless set.
        /// </summary>
        public StringTrimming trimming { get; set; }

        public bool title
        {
            get { return this.m_title; }
            // Setting title to false does not clear fillParent.
            set
            {
                this.m_title = value;
                if (value == true)
                {
                    this.fillParent = true;
                }
            }
        }
        #endregion

        #region Constructor
        public CustomLabelControl(string name, int widthPx, int heightPx) : base(name, widthPx, heightPx)
        {

        }
        public CustomLabelControl(string name, int widthPx, int heightPx, string text) : base(name, widthPx, heightPx)
        {
            this.text = text;
        }
        #endregion

        protected override GH_ObjectResponse controlMouseDown(GH_CanvasMouseEvent e)
        {
            return GH_ObjectResponse.Ignore;
        }

        protected override bool controlMouseMove(GH_CanvasMouseEvent e)
        {
            return false;
        }

        internal override void render(Graphics graphics)
        {
            RectangleF textBounds = this.actualBounds;

            Font font = this.font;
            if (this.m_title)
            {
                // The text width is measured with the current font scaled by adjustFontScale. The
                // text bounds are then narrowed to that width plus 1, so the right line starts
                // just after the text.
                var width = graphics.MeasureString(this.text, CustomControlGraphics.adjustFontScale(font)).Width;
                var leftLinePoint1 = new PointF(this.actualBounds.Left, this.actualBounds.Top + (this.actualBounds.Height / 2));
                var leftLinePoint2 = new PointF(this.actualBounds.Left + TITLE_LEFT_LINE_WIDTH, this.actualBounds.Top + (this.actualBounds.Height / 2));

                CustomControlGraphics.draw3DLine(graphics, TITLE_LINE_WIDTH, leftLinePoint1, leftLinePoint2);


                textBounds.X += 16;
                textBounds.Width = width + 1;

                var rightLinePoint1 = new PointF(textBounds.Right, this.actualBounds.Top + (this.actualBounds.Height / 2));
                var rightLinePoint2 = new PointF(this.actualBounds.Right, this.actualBounds.Top + (this.actualBounds.Height / 2));

                CustomControlGraphics.draw3DLine(graphics, TITLE_LINE_WIDTH, rightLinePoint1, rightLinePoint2);

                // Title mode always draws with TITLE_FONT, whatever font holds.
                font = CustomLabelControl.TITLE_FONT;
            }
            
            StringFormat format = new StringFormat()
            {
                Alignment = this.horizontalAlign,
                LineAlignment = this.verticalAlign,
                Trimming = this.trimming
            };
            var adjustedFont = CustomControlGraphics.adjustFontScale(font);

            var textColor = this.enabled ? this.brush : CustomControlGraphics.DISABLED_CONTROL_BRUSH_DARK;

            graphics.DrawString(this.text, adjustedFont, textColor, textBounds, format);
            format.Dispose();
        }
    }
}
