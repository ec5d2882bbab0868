/*
 * Base class for controls drawn on the Grasshopper canvas and hosted by CustomControlsAttributes.
 * Each control keeps a nominal size anchored at the origin and separate actual bounds, which are
 * placed on the canvas through setBounds or move. Mouse-down and mouse-up go through the handle
 * methods, which consume input while disabled and otherwise call the subclass hooks. Redraw and
 * relayout needs are raised as events for the owner to act on. The static
 * CustomControlsAttributes.activeControl holds one active control at a time, and activate and
 * deactivate keep it current.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using pelrora.Common;

namespace pelrora.CustomControls
{
    internal abstract class CustomControl
    {
        /// <summary>
        /// The size rectangle always sits at (0,0). Actual bounds start equal to it until layout
        /// places the control.
        /// </summary>
        protected CustomControl(string name, float widthPx, float heightPx)
        {
            this.m_size = new RectangleF(0, 0, widthPx, heightPx);
            this.m_actualBounds = this.m_size;
            this.m_name = name;
        }

        public string name
        {
            get { return this.m_name; }
        }
        public RectangleF size
        {
            get { return this.m_size; }
        }       
        public float height
        {
            get { return this.size.Height; }
            // The height and width setters rebuild the size at the origin and leave actualBounds
            // alone, so a new size only shows after the next move or setBounds.
            set { this.m_size = new RectangleF(0, 0, this.size.Width, value); }
        }
        public float width
        {
            get { return this.size.Width; }
            set { this.m_size = new RectangleF(0, 0, value, this.size.Height); }
        }

        public RectangleF actualBounds
        {
            get { return this.m_actualBounds; }
        }
        /// <summary>
        /// Subclasses widen this to cover drawing outside the actual bounds, such as an open
        /// dropdown list.
        /// </summary>
        public virtual RectangleF extendedBounds
        {
            get { return this.actualBounds; }
        }

        public CustomControl parent { get; set; } = null;
        public bool fillParent { get; set; } = false;
        public object tag { get; set; } = null;
        public CustomControlTooltip tooltip { get; set; }
        public bool enabled
        {
            get { return this.m_enabled; }
            set
            {
                this.m_enabled = value;
                // Raises RenderRequested on every assignment, even when the value is unchanged, so
                // the enabled or disabled look is redrawn.
                this.requestRender(this, new EventArgs());
            }
        }

        internal int id { get; set; }
        internal CustomControlsAttributes owner { get; set; }
        
        /// <summary>
        /// Returns null for a control that has no parent, not the control itself. Otherwise it
        /// walks up to the root: a radio inside a table that sits in an outer table returns the
        /// outer table.
        /// </summary>
        internal CustomControl getTopmostParent()
        {
            if (this.parent == null)
                return null;
            else
            {
                //Loop through parent list
                var parent = this;
                while (parent.parent != null)
                {
                    parent = parent.parent;
                }
                return parent;
            }
        }
        internal void setBounds(RectangleF bounds)
        {
            this.m_actualBounds = bounds;
        }
        /// <summary>
        /// x and y give the absolute canvas position of the top-left corner, not an offset. Bounds
        /// are reset to the size first, so any width or height set earlier through setBounds is
        /// replaced.
        /// </summary>
        internal void move(float x, float y)
        {
            this.m_actualBounds = this.size;
            this.m_actualBounds.X += x;
            this.m_actualBounds.Y += y;
        }
        protected virtual GH_ObjectResponse controlMouseUp(GH_CanvasMouseEvent e)
        {
            return GH_ObjectResponse.Ignore;
        }
        internal GH_ObjectResponse handleMouseUp(GH_CanvasMouseEvent e)
        {
            // A disabled control reports Handled, so the click is consumed and not passed on.
            if (!this.enabled)
            {
                return GH_ObjectResponse.Handled;
            }
            return this.controlMouseUp(e);
        }
        internal GH_ObjectResponse handleMouseDown(GH_CanvasMouseEvent e)
        {
            if (!this.enabled)
            {
                return GH_ObjectResponse.Handled;
            }
            GH_ObjectResponse response = this.controlMouseDown(e);
            // Clicked fires only for the left button, after the subclass hook, and whatever
            // response that hook returned.
            if (e.Button == MouseButtons.Left)
            {
                this.Clicked?.Invoke(this, e);
            }

            return response;
        }
        /// <summary>
        /// Moves are forwarded even while disabled, because no enabled check is made here.
        /// </summary>
        internal bool handleMouseMove(GH_CanvasMouseEvent e)
        {
            return this.controlMouseMove(e);
        }
        protected void requestRender(object sender, EventArgs e)
        {
            this.RenderRequested?.Invoke(sender, e);
        }
        protected void requestLayout(object sender, EventArgs e)
        {
            this.LayoutRequested?.Invoke(sender, e);
        }
        internal virtual bool locationInBounds(PointF canvasLocation)
        {
            return this.actualBounds.Contains(canvasLocation);
        }
        internal virtual void activate()
        {
            // Deactivating the previous control first keeps a single active control. owner must be
            // set before this call, because owner.Owner is dereferenced.
            CustomControlsAttributes.activeControl?.deactivate();
            CustomControlsAttributes.activeControl = this;
            CustomControlsAttributes.activeControl.owner.Owner.bringToFront();
        }
        internal virtual void deactivate()
        {
            CustomControlsAttributes.activeControl = null;
        }
        internal virtual void updateTooltipValues(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            // tooltip must be non-null, since its title and description are read directly.
            e.Title = this.tooltip.title;
            e.Text = this.tooltip.description;
        }

        internal abstract void render(Graphics graphics);
        protected abstract GH_ObjectResponse controlMouseDown(GH_CanvasMouseEvent e);
        protected abstract bool controlMouseMove(GH_CanvasMouseEvent e);
        #region Fields
        public event EventHandler<GH_CanvasMouseEvent> Clicked;
        public event EventHandler RenderRequested;
        public event EventHandler LayoutRequested;
        private bool m_enabled = true;
        private RectangleF m_size;
        private RectangleF m_actualBounds;
        private string m_name;
        #endregion
    }
    public class CustomControlTooltip
    {
        public CustomControlTooltip(string title, string description)
        {
            this.title = title;
            this.description = description;
        }
        public string title { get; set; }
        public string description { get; set; }
    }
}
