/*
 * A dropdown list control for the canvas. When closed it shows the selected item and a gray arrow
 * box. When activated it opens a list of up to seven rows below itself, with an embedded vertical
 * scrollbar if there are more items. render both draws the control and records the hit-test
 * rectangles (list, item area, rows, scrollbar) that the mouse handlers read later, so hit-testing
 * relies on an earlier render with the list open. The scrollbar value is the index of the first
 * visible item. Selection changes raise SelectedIndexChanged with the old and new index.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Drawing;
using Grasshopper.GUI;
using System.Linq;
using Grasshopper.GUI.Canvas;

namespace pelrora.CustomControls
{
    internal class CustomDropdownListControl: CustomControl
    {
        /// <summary>
        /// The header is 130 by 16 px. The scrollbar starts with zero size and gets its real bounds
        /// during render. Its largeStep of 7 matches MaxDropdownItems, and its render requests are
        /// re-raised through this control so the owner redraws.
        /// </summary>
        public CustomDropdownListControl(string name)
            : base(name, 130, 16)
        {
            //Create scrollbar control.
            this.m_scrollbar = new CustomVerticalScrollbarControl("vScroll", 0, 0)
            {
                largeStep = 7
            };
            this.m_scrollbar.RenderRequested += this.handleScrollbarRenderRequest;
        }
        
        /// <summary>
        /// Raised by selectIndex and also when a list row is clicked.
        /// </summary>
        public event EventHandler<DropdownListSelectedIndexChangedEventArgs> SelectedIndexChanged;

        public string selectedItem
        {
            // Returns an empty string while no valid index is selected.
            get { return this.getCurrentItem(); }
            set { this.selectItem(value); }
        }

        public IReadOnlyList<string> items
        {
            get { return this.m_items.AsReadOnly(); }
        }

        public int selectedIndex
        {
            get { return this.m_selectedIndex; }
            // Throws IndexOutOfRangeException past the last item. Negative values pass the check,
            // and the getter then yields an empty selectedItem. This setter does not request a
            // redraw.
            set { this.selectIndex(value); }
        }

        public Font font { get; set; } = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);
        public Brush brush { get; set; } = Brushes.Black;
        public StringAlignment textAlignment { get; set; } = StringAlignment.Center;

        public override RectangleF extendedBounds
        {
            get
            {
                // While the list is open, the union uses m_dropdownListBounds as last computed by
                // render. controlMouseDown uses it to detect clicks outside.
                if(!this.m_showDropdownList) return this.actualBounds;

                return RectangleF.Union(this.actualBounds, this.m_dropdownListBounds);
            }
        }

        internal void addItem(string item)
        {
            // Updates the scrollbar range but does not request a redraw.
            this.m_items.Add(item);
            this.updateScrollbar();
        }
        internal void clearItems()
        {
            // Resets the selection to -1 and scrolls to the top without raising
            // SelectedIndexChanged.
            this.m_items.Clear();
            this.m_selectedIndex = -1;
            this.resetScrollBar();
            this.requestRender(this, EventArgs.Empty);
        }
        internal void selectItem(string item)
        {
            // Ordinal linear search: with duplicate items the first match is selected. An item not
            // on the list throws InvalidOperationException.
            int index = 0;
            int length = this.m_items.Count;
            while (index < length)
            {
                if (string.Equals(this.m_items[index], item))
                {
                    this.selectIndex(index, true);
                    return;
                }
                ++index;
            }
            throw (new InvalidOperationException("Item " + item + " does not exist on the list."));
        }

        private void resetScrollBar()
        {
            this.m_scrollbar.value = 0;
        }
        private void updateScrollbar()
        {
            this.m_scrollbar.maxValue = this.m_items.Count;
        }

        private void handleScrollbarRenderRequest(object sender, EventArgs e)
        {
            this.requestRender(sender, e);
        }
        
        internal override void render(Graphics graphics)
        {
            RectangleF baseDropdown = this.actualBounds;
            this.m_dropdownArrowGrayBounds = this.actualBounds;
            // The arrow box is DropdownArrowSize (24 px) wide and is moved to the header's right
            // edge below.
            this.m_dropdownArrowGrayBounds.Width = DropdownArrowSize;

            Pen border = this.enabled ? CustomControlGraphics.BLACK_BORDER_STANDARD : CustomControlGraphics.DISABLED_BORDER_STANDARD_DARK;

            CustomControlGraphics.drawFilledRectangleWithBorder(graphics, baseDropdown, Brushes.White, border, CustomControlGraphics.CONTROL_BORDER_RADIUS);

            //Draw reversed L Shape
            this.m_dropdownArrowGrayBounds.X = (this.actualBounds.X) + this.actualBounds.Width - this.m_dropdownArrowGrayBounds.Width;
            var dropdownArrowPoints = this.getDropdownArrowPoints(this.m_dropdownArrowGrayBounds);

            CustomControlGraphics.drawFilledRectangleWithBorder(graphics, this.m_dropdownArrowGrayBounds, Brushes.Gray, border, 0);

            Brush textAndArrowBrush = this.enabled ? Brushes.Black : CustomControlGraphics.DISABLED_CONTROL_BRUSH_DARK;
            graphics.FillPolygon(textAndArrowBrush, dropdownArrowPoints);

            StringFormat format = new StringFormat()
            {
                Alignment = this.textAlignment,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter
            };

            var adjustedFont = CustomControlGraphics.adjustFontScale(this.font);
            // Text height is measured once from a fixed sample string, so every row and the header
            // text use the same height whatever their content.
            var textHeight = graphics.MeasureString("TestString", adjustedFont).Height;

            RectangleF textRect = this.actualBounds;
            // The text area leaves out the arrow box and 2 px of padding on each side: for a 130
            // px header this gives 130 - 24 - 4 = 102 px, centered vertically.
            textRect.Width = this.actualBounds.Width - this.m_dropdownArrowGrayBounds.Width - 4;
            textRect.X += 2;
            textRect.Height = textHeight;
            textRect.Y = this.actualBounds.Y + (this.actualBounds.Height / 2) - (textRect.Height / 2);


            Brush textBrush = this.enabled ? textAndArrowBrush : CustomControlGraphics.DISABLED_CONTROL_BRUSH;

            graphics.DrawString(this.selectedItem, adjustedFont, textBrush, textRect, format);

            if (this.m_showDropdownList)
            {
                //Draw dropdown list rect

                var numberOfVisibleItems = Math.Min(MaxDropdownItems, Math.Max(1, this.m_items.Count));

                // With 10 items and a text height of 12, 7 rows are visible, so 12*7 + 2*8 = 100
                // px. With no items, one blank row still shows.
                var listHeight = (textHeight * numberOfVisibleItems) + ((DropdownItemBufferPx) * (numberOfVisibleItems + 1));

                this.m_dropdownListBounds = this.actualBounds;
                // The list starts one border width above the header's bottom, so the two borders
                // overlap into one line.
                this.m_dropdownListBounds.Y = this.actualBounds.Bottom - CustomControlGraphics.BLACK_BORDER_STANDARD.Width;
                this.m_dropdownListBounds.Height = listHeight;

                //Draw baseDropdown
                CustomControlGraphics.drawFilledRectangleWithBorder(graphics, this.m_dropdownListBounds, Brushes.White, CustomControlGraphics.BLACK_BORDER_STANDARD, 0);

                this.m_dropdownListItemsBounds = this.m_dropdownListBounds;
                // The scrollbar appears only when the items outnumber the visible rows, that is,
                // with more than 7 items.
                this.m_showScrollbar = numberOfVisibleItems < this.m_items.Count;
                if (this.m_showScrollbar)
                {
                    RectangleF scrollRect = this.m_dropdownListBounds;
                    // The scrollbar sits inside the list border at the right edge,
                    // DropdownScrollWidth minus one border width wide.
                    scrollRect.Width = DropdownScrollWidth - CustomControlGraphics.BLACK_BORDER_STANDARD.Width;
                    scrollRect.Height -= (CustomControlGraphics.BLACK_BORDER_STANDARD.Width) * 2;
                    scrollRect.Y = this.m_dropdownListBounds.Y + CustomControlGraphics.BLACK_BORDER_STANDARD.Width;
                    scrollRect.X = this.m_dropdownListBounds.X + this.m_dropdownListBounds.Width - scrollRect.Width - CustomControlGraphics.BLACK_BORDER_STANDARD.Width;

                    this.m_scrollbar.setBounds(scrollRect);
                    this.m_scrollbar.maxValue = this.m_items.Count;

                    // The row area gives up the scrollbar width and is then shrunk by the border
                    // on every side, so rows and scrollbar do not overlap.
                    this.m_dropdownListItemsBounds.Width -= this.m_scrollbar.actualBounds.Width;
                    this.m_scrollbar?.render(graphics);
                }

                this.m_dropdownListItemsBounds.Inflate(-CustomControlGraphics.BLACK_BORDER_STANDARD.Width, -CustomControlGraphics.BLACK_BORDER_STANDARD.Width);

                //Draw list items
                var itemY = this.m_dropdownListItemsBounds.Y;
                // Row rectangles are rebuilt on each open render, and
                // mouseLocationIsOnWhichDropdownItem hit-tests against them.
                this.m_dropdownItemsBounds = new RectangleF[numberOfVisibleItems];

                // Row i shows item scrollbar.value + i. The highlight compares that absolute index
                // with m_highlightedIndex.
                var itemIndex = this.m_scrollbar.value;
                for (int i = 0; i < numberOfVisibleItems; i++)
                {
                    this.m_dropdownItemsBounds[i] = this.m_dropdownListItemsBounds;
                    this.m_dropdownItemsBounds[i].Y = itemY;
                    this.m_dropdownItemsBounds[i].Height = textHeight;

                    var itemIndexForBrush = itemIndex + i;

                    if(this.m_highlightedIndex == itemIndexForBrush)
                    {
                        graphics.FillRectangle(Brushes.Cyan, this.m_dropdownItemsBounds[i]);
                    }

                    // Rows past the end of the list stay blank, for example when the scroll value
                    // is near the last item.
                    if (itemIndexForBrush < this.items.Count)
                    {
                        graphics.DrawString(this.items[itemIndex + i], adjustedFont, textAndArrowBrush, this.m_dropdownItemsBounds[i], format);
                    }
                    
                    // Rows step by the text height plus the 2 px gap, which matches the gaps
                    // counted in listHeight.
                    itemY += textHeight + DropdownItemBufferPx;//Line thickness, two lines padding.
                }
            }
            format.Dispose();
        }

        /// <summary>
        /// Builds a downward triangle centered in the arrow box, 6 px wide and 7.4 px tall: the
        /// bottom tip sits 3.7 px below center and the top corners 3 px to each side, 3.7 px above.
        /// </summary>
        private PointF[] getDropdownArrowPoints(RectangleF dropdownArrowRect)
        {

            PointF p1 = new PointF(dropdownArrowRect.X + (dropdownArrowRect.Width / 2), dropdownArrowRect.Y + (dropdownArrowRect.Height / 2) + 3.7f);
            PointF p2 = new PointF(dropdownArrowRect.X + (dropdownArrowRect.Width / 2) + 3, dropdownArrowRect.Y + (dropdownArrowRect.Height / 2) - 3.7f);

            PointF p3 = new PointF(dropdownArrowRect.X + (dropdownArrowRect.Width / 2) - 3, dropdownArrowRect.Y + (dropdownArrowRect.Height / 2) - 3.7f);

            return new PointF[] { p1, p2, p3 };
        }

        protected override GH_ObjectResponse controlMouseDown(GH_CanvasMouseEvent e)
        {
            // While the list is open, a press outside the header and list, with any button, closes
            // the list and releases the mouse capture.
            if(!this.extendedBounds.Contains(e.CanvasLocation) && this.m_showDropdownList)
            {
                this.deactivate();
                return GH_ObjectResponse.Release;
            }

            if (e.Button == MouseButtons.Left)
            {
                if (this.actualBounds.Contains(e.CanvasLocation))
                {
                    if (!this.m_showDropdownList)
                    {
                        // Opening captures the mouse, so later clicks outside the control still
                        // arrive here and can close the list.
                        this.activate();
                        return GH_ObjectResponse.Capture;
                    }
                    else
                    {
                        this.deactivate();
                        return GH_ObjectResponse.Release;
                    }
                }
                else
                {
                    if (this.m_showDropdownList && this.m_dropdownListItemsBounds.Contains(e.CanvasLocation))
                    {
                        //Drop list is visible.
                        var itemIndex = this.mouseLocationIsOnWhichDropdownItem(e.CanvasLocation);
                        if (itemIndex >= 0)
                        {
                            // The field is set directly and the event raised here instead of going
                            // through selectIndex, and the list then closes.
                            var oldSelectedIndex = this.m_selectedIndex;
                            this.m_selectedIndex = itemIndex;
                            this.SelectedIndexChanged?.Invoke(this, new DropdownListSelectedIndexChangedEventArgs(oldSelectedIndex, itemIndex));
                            this.deactivate();
                            return GH_ObjectResponse.Release;
                        }
                    }
                    else
                    {
                        // A press in the list but outside the item rows goes to the scrollbar if
                        // it is showing and under the pointer.
                        if(this.m_showDropdownList && this.m_showScrollbar)
                        {
                            if(this.m_scrollbar.locationInBounds(e.CanvasLocation))
                            {
                                return this.m_scrollbar.handleMouseDown(e);
                            }
                        }
                        return GH_ObjectResponse.Ignore;
                    }
                }
                // Left presses inside the item area that miss every row, such as in the gaps, are
                // consumed here.
                return GH_ObjectResponse.Handled;
            }
            return GH_ObjectResponse.Ignore;
        }
        private void selectIndex(int index, bool recordUndoAction = false)
        {
            // Only the upper bound is checked. recordUndoAction does not affect the result.
            if (index > this.items.Count - 1) throw new IndexOutOfRangeException();

            int oldValue = this.m_selectedIndex;
            this.m_selectedIndex = index;

            this.SelectedIndexChanged?.Invoke(this, new DropdownListSelectedIndexChangedEventArgs(oldValue, index));
        }

        private string getCurrentItem()
        {
            if (this.m_selectedIndex >= 0 && this.m_selectedIndex < this.items.Count)
            {
                return this.items[this.m_selectedIndex];
            }
            else
            {
                return string.Empty;
            }
        }

        protected override bool controlMouseMove(GH_CanvasMouseEvent e)
        {
            // The scrollbar gets moves first, for example during a thumb drag. Only when it
            // declines are rows hit-tested.
            if (this.m_showDropdownList == true && this.m_showScrollbar)
            {
                //Forward to scrollbar
                if (this.m_scrollbar.handleMouseMove(e))
                {
                    return true;
                }
            }
            if (this.m_showDropdownList && this.m_dropdownItemsBounds != null)
            {
                var newItemIndex = this.mouseLocationIsOnWhichDropdownItem(e.CanvasLocation);
                // The highlight and redraw update on every move while the list is open, and the
                // move is always reported as handled.
                this.m_highlightedIndex = newItemIndex;
                this.requestRender(this, e);

                if (newItemIndex >= 0)
                {
                    // For a hovered row, the item's full text is assigned and shown as a
                    // Grasshopper tooltip, with the hidden form as the show target. Leaving the
                    // rows ends the override and clears the tooltip.
                    CustomControlsAttributes.beginOverrideTooltip(this);
                    GH_Tooltip.AssignTooltipFields(null, this.m_items[newItemIndex], null, null, null);
                    GH_Tooltip.Show(this.m_dummyTooltipForm);
                }
                else
                {
                    CustomControlsAttributes.endOverrideTooltip();
                    GH_Tooltip.Clear();
                }

                return true;
            }
            return false;
        }
        protected override GH_ObjectResponse controlMouseUp(GH_CanvasMouseEvent e)
        {
            // m_showScrollbar keeps its value from the last render with the list open, and
            // mouse-up goes to the scrollbar whenever it is set.
            if (this.m_showScrollbar)
            {
                return this.m_scrollbar.handleMouseUp(e);
            }
            else
            {
                return base.controlMouseUp(e);
            }

        }
        /// <summary>
        /// Returns the absolute item index under the point, or -1. It needs m_dropdownItemsBounds
        /// from an earlier open render. Example: with scroll value 3 and the pointer in row 2, it
        /// returns 5 if fewer than that many items do not exist, that is, if 5 &lt; Count.
        /// </summary>
        private int mouseLocationIsOnWhichDropdownItem(PointF canvasLocation)
        {
            int outValue = -1;
            int length = this.m_dropdownItemsBounds.Length;
            for (int index = 0; index < length; index++)
            {
                if (this.m_dropdownItemsBounds[index].Contains(canvasLocation) && this.m_scrollbar.value + index < this.m_items.Count)
                {
                    outValue = this.m_scrollbar.value + index;
                    break;
                }
            }
            return outValue;
        }

        internal override bool locationInBounds(PointF canvasLocation)
        {
            // The open list counts as part of the control, so presses and moves over it reach this
            // control.
            if(this.m_showDropdownList)
            {
                return this.m_dropdownListBounds.Contains(canvasLocation) || base.locationInBounds(canvasLocation);
            }
            else
            {
                return base.locationInBounds(canvasLocation);
            }
        }

        internal override void activate()
        {
            this.m_showDropdownList = true;
            this.m_highlightedIndex = -1;
            // Scrolls so the selected item appears as the first visible row. Layout and render are
            // then requested, and base.activate deactivates any other active control.
            this.m_scrollbar.value = this.m_selectedIndex;
            this.requestLayout(this, EventArgs.Empty);
            this.requestRender(this, EventArgs.Empty);
            base.activate();
        }
        internal override void deactivate()
        {
            this.m_showDropdownList = false;
            this.m_highlightedIndex = -1;
            this.requestLayout(this, EventArgs.Empty);
            this.requestRender(this, EventArgs.Empty);
            // Closing also ends any tooltip override started by hovering a row and clears the
            // shown tooltip.
            CustomControlsAttributes.endOverrideTooltip();
            GH_Tooltip.Clear();
            base.deactivate();
        }

        internal override void updateTooltipValues(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            // While closed and not over the arrow, the full selected item goes into Description,
            // which helps when the header text is trimmed with an ellipsis. The base call then
            // fills Title and Text from tooltip.
            if (!this.m_showDropdownList && !this.m_dropdownArrowGrayBounds.Contains(canvasPoint))
            {
                e.Description = this.selectedItem;
            }
            base.updateTooltipValues(canvasPoint, e);
        }

        #region Constants
        private const float DropdownArrowSize = 24f;
        private const float DropdownItemBufferPx = 2f;
        /// <summary>
        /// Also matches the scrollbar's largeStep, so one large step scrolls a full page of rows.
        /// </summary>
        private const int MaxDropdownItems = 7;
        private const float DropdownScrollWidth = 12;
        #endregion

        #region Fields
        /// <summary>
        /// -1 means no selection.
        /// </summary>
        private int m_selectedIndex = -1;
        /// <summary>
        /// Absolute item index under the pointer, or -1 for none.
        /// </summary>
        private int m_highlightedIndex = -1;
        private List<string> m_items = new List<string>();
        private RectangleF m_dropdownArrowGrayBounds;
        private RectangleF m_dropdownListBounds;
        private RectangleF m_dropdownListItemsBounds;
        /// <summary>
        /// Null until the list has been rendered open once.
        /// </summary>
        private RectangleF[] m_dropdownItemsBounds;
        private bool m_showDropdownList = false;
        private bool m_showScrollbar = false;
        private CustomVerticalScrollbarControl m_scrollbar;
        /// <summary>
        /// A hidden form kept only as the target for GH_Tooltip.Show.
        /// </summary>
        private Form m_dummyTooltipForm = new Form()
        {
            Visible = false
        };
        #endregion
    }
}
