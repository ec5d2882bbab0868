/*
 * Adds a table of custom controls under a Grasshopper component and routes canvas mouse, tooltip
 * and render traffic to it. Layout grows the component's bounds to fit the table and shifts the
 * output parameters right when the table is wider. Render first restores those layout bounds, then
 * widens them to cover anything the controls draw outside. One static active control is shared by
 * all instances. Canvas-wide mouse listeners, hooked once, feed it events that fall outside its
 * owner's bounds.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using GH_IO.Serialization;
using Rhino;
using Rhino.Geometry;
using pelrora.Common;

namespace pelrora.CustomControls
{
    class CustomControlsAttributes : GH_ComponentAttributes,
        IDisposable
    {
        /// <summary>
        /// Shared by every instance of these attributes, so at most one control at a time receives
        /// the canvas-wide mouse events.
        /// </summary>
        public static CustomControl activeControl { get; set; } = null;
        /// <summary>
        /// While set, SetupTooltip returns without filling in any tooltip for any component using
        /// these attributes.
        /// </summary>
        private static CustomControl m_tooltipOverrideControl = null;
        public static void beginOverrideTooltip(CustomControl control)
        {
            m_tooltipOverrideControl = control;
        }
        public static void endOverrideTooltip()
        {
            m_tooltipOverrideControl = null;
        }

        /// <summary>
        /// Set only once the handlers are attached. If no canvas exists yet, it stays false, and
        /// the next constructed instance tries again.
        /// </summary>
        public static bool m_globalEventListenersInitialised = false;
        public static void initialiseGlobalEventListeners()
        {
            if (Instances.ActiveCanvas != null)
            {
                Instances.ActiveCanvas.MouseUp += mouseUp;
                Instances.ActiveCanvas.MouseMove += mouseMoved;
                Instances.ActiveCanvas.MouseDown += mouseDown;
                m_globalEventListenersInitialised = true;
            }
        }

        /// <summary>
        /// Events inside the owner's bounds are skipped here because the canvas already delivers
        /// those to the RespondToMouse overrides. Without the check, they would reach the active
        /// control twice.
        /// </summary>
        static void mouseDown(object sender, MouseEventArgs e)
        {
            if (CustomControlsAttributes.activeControl == null)
                return;

            GH_CanvasMouseEvent me = new GH_CanvasMouseEvent(Instances.ActiveCanvas.Viewport, e);
            if (CustomControlsAttributes.activeControl != null)
            {
                if (!CustomControlsAttributes.activeControl.owner.Bounds.Contains(me.CanvasLocation))
                {
                    CustomControlsAttributes.activeControl?.handleMouseDown(me);
                }
            }
        }

        static void mouseMoved(object sender, MouseEventArgs e)
        {
            if (CustomControlsAttributes.activeControl == null)
                return;

            GH_CanvasMouseEvent me = new GH_CanvasMouseEvent(Instances.ActiveCanvas.Viewport, e);
            if (CustomControlsAttributes.activeControl != null)
            {
                if (!CustomControlsAttributes.activeControl.owner.Bounds.Contains(me.CanvasLocation))
                {
                    CustomControlsAttributes.activeControl?.handleMouseMove(new GH_CanvasMouseEvent(Instances.ActiveCanvas.Viewport, e));
                }
            }
        }

        static void mouseUp(object sender, MouseEventArgs e)
        {
            if (CustomControlsAttributes.activeControl == null)
                return;

            GH_CanvasMouseEvent me = new GH_CanvasMouseEvent(Instances.ActiveCanvas.Viewport, e);
            if (CustomControlsAttributes.activeControl != null)
            {
                if (!CustomControlsAttributes.activeControl.owner.Bounds.Contains(me.CanvasLocation))
                {
                    CustomControlsAttributes.activeControl?.handleMouseUp(me);
                }
            }
        }

        /// <summary>
        /// Attaches the canvas listeners if needed, then builds the table layout. A redraw request
        /// forces a render, and a layout request expires the layout so Layout measures again.
        /// </summary>
        public CustomControlsAttributes(GH_Component owner) : base(owner)
        {
            if (!m_globalEventListenersInitialised)
            {
                initialiseGlobalEventListeners();
            }

            m_layoutControl = new CustomTableLayoutControl(this, "tableLayout1");
            m_layoutControl.RenderRequested += onRenderRequested;
            m_layoutControl.LayoutRequested += onLayoutRequested;
        }

        CustomTableLayoutControl m_layoutControl = null;
        public CustomTableLayoutControl layoutControl { get { return m_layoutControl; } }

        RectangleF m_normalComponentBounds;
        public RectangleF normalBounds { get { return m_normalComponentBounds; } }

        void onRenderRequested(object sender, EventArgs e)
        {
            Owner.forceRender();
        }

        void onLayoutRequested(object sender, EventArgs e)
        {
            ExpireLayout();
        }

        /// <summary>
        /// Lets the base place the standard component, then appends a strip of the table's required
        /// height below it. For example, base bounds of 100×60 with a required size of 150×40 give
        /// bounds of 150×100, a layout strip at the old bottom sized 150×40, and outputs moved
        /// right by 50.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();

            float requiredWidth = m_layoutControl.getRequiredWidth();
            float requiredHeight = m_layoutControl.getRequiredHeight();

            RectangleF newBounds = Bounds;
            RectangleF layoutBounds = Bounds;
            layoutBounds.Y = newBounds.Bottom;
            layoutBounds.Height = requiredHeight;

            // Outputs only move when the table is wider than the component. A narrower table
            // leaves the offset at zero.
            float outputsOffset = 0.0f;
            if (newBounds.Width < requiredWidth)
            {
                outputsOffset = requiredWidth - newBounds.Width;
                newBounds.Width = requiredWidth;
            }
            layoutBounds.Width = newBounds.Width;
            newBounds.Height += requiredHeight;

            // move outputs
            foreach (IGH_Param output in Owner.Params.Output)
            {
                var existingPivot = output.Attributes.Pivot;
                var existingBounds = output.Attributes.Bounds;
                // Pivot and bounds are both shifted, so the output grips stay on the new right
                // edge.
                output.Attributes.Pivot = new PointF(existingPivot.X + outputsOffset, existingPivot.Y);
                output.Attributes.Bounds = new RectangleF(existingBounds.Location.X + outputsOffset, existingBounds.Location.Y, existingBounds.Width, existingBounds.Height);
            }

            Bounds = newBounds;
            // Kept separately because Render enlarges Bounds after drawing and needs this value to
            // start again.
            m_normalComponentBounds = newBounds;
            m_layoutControl.updateLayout(layoutBounds);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // Resetting first keeps the union below from growing larger on every frame.
            Bounds = m_normalComponentBounds;
            base.Render(canvas, graphics, channel);
            if (m_layoutControl != null)
            {
                m_layoutControl.updateExtendedBounds();
                // Bounds now also covers whatever the controls extend past the component, so the
                // canvas treats that area as part of it.
                Bounds = RectangleF.Union(Bounds, m_layoutControl.extendedBounds);
            }

            // Render runs once per canvas channel. Restricting the controls to one channel draws
            // them once per frame.
            if (channel == GH_CanvasChannel.Wires)
            {
                m_layoutControl?.render(graphics);
            }
        }

        /// <summary>
        /// The null-conditional calls in Render and the mouse overrides tolerate the cleared
        /// control after disposal.
        /// </summary>
        public void Dispose()
        {
            m_layoutControl.Dispose();
            m_layoutControl = null;
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Release is returned only when the layout reports it handled the move. Otherwise the
            // base component behaviour applies.
            if (m_layoutControl?.handleMouseMove(e) == true)
            {
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseMove(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var response = m_layoutControl?.handleMouseDown(e);
            // A null result (no layout) or Ignore falls back to the base handler. Any other
            // response from the controls is returned as is.
            if (response != null && response != GH_ObjectResponse.Ignore)
            {
                return response.Value;
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var response = m_layoutControl?.handleMouseUp(e);
            if (response != null && response != GH_ObjectResponse.Ignore)
            {
                return response.Value;
            }
            return base.RespondToMouseUp(sender, e);
        }

        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            if (m_tooltipOverrideControl != null)
            {
                return;
            }

            var customResult = m_layoutControl?.setupCustomTooltip(canvasPoint, e);
            // The base tooltip is used unless the layout returns true, which means a control
            // supplied its own tooltip.
            if (customResult == null || (customResult != null && customResult == false))
            {
                base.SetupTooltip(canvasPoint, e);
            }
        }
    }
}
