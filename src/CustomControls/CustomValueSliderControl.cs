using BIMExport;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace pelrora.CustomControls {
	/// <summary>
	/// Provides a value slider that is constrained between a user-provided max value and a 0 min value.
	/// </summary>
	internal class CustomValueSliderControl : CustomControl {
		#region private consts/vars
		private const float HANDLE_RADIUS = 4;
		private const float HANDLE_BORDER_WIDTH = 2;
		private const float RULER_TICK_MAJOR_PERC_HEIGHT = 0.5f; //percentage of ruler height that a major tick uses
		private const float RULER_TICK_MINOR_PERC_HEIGHT = 0.25f; //percentage of ruler height that a minor tick uses
		private const float RULER_SIDE_MARGIN = 3.2f; //virtual pixels of horizontal padding around the ruster bounds
		private double m_currentValue;
		private double m_preDragValue; //the value at the time a drag started, giving a starting point for a drag's action in undo operations
		private readonly Pen m_rulerPen = new Pen(Color.FromArgb(90, 80, 80, 80), 0.6f);

		private bool m_handleDragActive;

		//can't pre-init because the handle position is determined in layout()...
		private RectangleF m_handleBounds;
		/// <summary>
		/// Set in render, and read by controlMouseMove to map the cursor to a value.
		/// </summary>
		private RectangleF m_rulerBounds;
		#endregion

		#region public properties

		/// <summary>
		/// An event that is fired every time the slider has its after its value changes. 
		/// </summary>
		public event EventHandler<ValueSliderValueChangedEventArgs> ValueChanged;

		/// <summary>
		/// An event that is fired every time the slider is left by the user, after having its value changed.
		/// </summary>
		public event EventHandler<ValueSliderDragEndedEventArgs> DragEnded;

		/// <summary>
		/// The maximum value the slider can take. Currently, the minimum value is assumed to be 0.
		/// </summary>
		public double max { get; set; } = 10;
		public Font font { get; set; } = GH_FontServer.Standard;

		#endregion

		#region public methods
		/// <summary>
		/// @see <see cref="CustomControlsAttributes.addCustomValueSliderControl(string, int, int, double, double)"/>
		/// </summary>
		/// <param name="name">The name of the control, which can be used to lookup the control in the parent component. Not shown in UI</param>
		/// <param name="widthPx">The width of the control in virtual pixels</param>
		/// <param name="heightPx">The height of the control in virtual pixels</param>
		public CustomValueSliderControl(string name, float widthPx, float heightPx) : base(name, widthPx, heightPx) {
		}

		/// <summary>
		/// The current, minimum value (inclusive) of the control. Values outside of the range[min..max] are clamped.
		/// </summary>
		public double min { get; set; }

		/// <summary>
		/// The current value of the control
		/// </summary>
		public double value {
			get {
				// The getter clamps again, so the value never exceeds max even if max is lowered
				// after a set.
				return MathHelpers.clamp(m_currentValue, 0, max);
			}
			set {
				setValue(value);
			}
		}

		#endregion

		#region internal methods
		internal override void render(Graphics graphics) {
			//left and right space is reserved to increase the range of the slider.
			//Note that m_rulerBounds.Y is initialised by layout(), before any call to render is made
			m_rulerBounds = actualBounds;
			// A margin of 3.2 on each side keeps a handle at either end inside the control.
			m_rulerBounds.Width = actualBounds.Width - 2 * RULER_SIDE_MARGIN;
			m_rulerBounds.X += RULER_SIDE_MARGIN;

			//draw ruler
			PointF rulerStart = new PointF(m_rulerBounds.Left, m_rulerBounds.Top + m_rulerBounds.Height / 2);
			PointF rulerEnd = new PointF(m_rulerBounds.Right, m_rulerBounds.Top + m_rulerBounds.Height / 2);
			graphics.DrawLine(m_rulerPen, rulerStart, rulerEnd);

			//draw ruler ticks, terminating the center of the line. Ticks are optimised such that the maximum value renders exactly
			//at the right end of the line.
			for (int i = 0; i < 11; i++) {
				// There are eleven ticks at tenths of the ruler, so i = 10 lands exactly on the
				// right end. Ticks 0, 5 and 10 are major.
				float tickOffset = m_rulerBounds.Left + m_rulerBounds.Width / 10 * i;
				float tickHeight = (i % 5 == 0 ? RULER_TICK_MAJOR_PERC_HEIGHT : RULER_TICK_MINOR_PERC_HEIGHT) * m_rulerBounds.Height;

				PointF tickTop = new PointF(tickOffset, m_rulerBounds.Top + m_rulerBounds.Height / 2 - tickHeight / 2);
				PointF tickBottom = new PointF(tickOffset, m_rulerBounds.Bottom - m_rulerBounds.Height / 2 + tickHeight / 2);
				graphics.DrawLine(m_rulerPen, tickTop, tickBottom);
			}

			//draw slider handle that shows the slider handle.
			//handle position is from 0% (left of the line) to 100% (right of the line)
			m_handleBounds = new RectangleF(0, 0, 2 * HANDLE_RADIUS, 2 * HANDLE_RADIUS);
			// With min 0, max 10 and a value of 2.5, this gives 0.25, a quarter of the way along
			// the ruler.
			float valueRelative = (float)(this.value - min) / (float)(max - min);
			m_handleBounds.X = m_rulerBounds.Left + m_rulerBounds.Width * valueRelative - m_handleBounds.Width / 2;
			m_handleBounds.Y = m_rulerBounds.Y + m_rulerBounds.Height / 2 - m_handleBounds.Height / 2;
			RectangleF paintHandleRect = m_handleBounds;
			graphics.FillEllipse(Brushes.Black, paintHandleRect);

			// Shrinking the white fill by 2 on each side leaves a black ring of that width.
			paintHandleRect.Inflate(-HANDLE_BORDER_WIDTH, -HANDLE_BORDER_WIDTH);
			graphics.FillEllipse(Brushes.White, paintHandleRect);

			//draw slider handle text, that renders right next to the handle
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			format.Trimming = StringTrimming.None;
			// Invariant culture keeps the label at two decimals with the same separators on every
			// locale.
			string value = this.value.ToString("N2", CultureInfo.InvariantCulture);
			Font adjusted = CustomControlGraphics.adjustFontScale(font);
			float width = graphics.MeasureString(value, adjusted).Width;

			RectangleF textBounds = m_rulerBounds;
			textBounds.Width = width;

			// The label goes right of the handle in the lower half and left of it in the upper
			// half, so it stays beside the ruler. With max 10 and min 0, a value of 4 draws on the
			// right.
			if (this.value < (max - min)/2) {
				textBounds.X = paintHandleRect.Right + 1;
			} else {
				textBounds.X = paintHandleRect.Left - 1 - textBounds.Width;
			}
			graphics.DrawString(value, adjusted, Brushes.Black, textBounds, format);
			format.Dispose();
		}

		private void setValue(double value) {
			double previousValue = m_currentValue;
			// The clamp is to [min, max]. ValueChanged fires even if the value did not change.
			m_currentValue = MathHelpers.clamp(value, min, max);
			ValueChanged?.Invoke(this, new ValueSliderValueChangedEventArgs(previousValue, m_currentValue));
			requestRender(this, EventArgs.Empty);
		}


		#endregion


		#region mouse action handling
		protected override GH_ObjectResponse controlMouseDown(GH_CanvasMouseEvent e) {
			// m_handleBounds comes from the last render, so before the first render no click can
			// hit the handle.
			if (m_handleBounds.Contains(e.CanvasLocation)) {
				m_handleDragActive = true;
				m_preDragValue = m_currentValue;
				activate();
			} else {
				//we allow dragging the handle outside of the ruler bounds
				return GH_ObjectResponse.Ignore;
			}
			return GH_ObjectResponse.Capture;
		}

		protected override bool controlMouseMove(GH_CanvasMouseEvent e) {
			if (m_handleDragActive) {
				//percentage across slider * (max - min) + min;
				double value = (max - min) * (e.CanvasLocation.X - m_rulerBounds.Left) / (m_rulerBounds.Right - m_rulerBounds.Left) + min;
				setValue(value); 
				return true;
			}
			return false;
		}

		protected override GH_ObjectResponse controlMouseUp(GH_CanvasMouseEvent e) {
			if (m_handleDragActive) {
				// This fires before deactivation, with the value from the drag's start, even when
				// the value is unchanged.
				DragEnded?.Invoke(this, new ValueSliderDragEndedEventArgs(m_preDragValue, m_currentValue));
				m_handleDragActive = false;
				deactivate();
				requestRender(this, e);
				return GH_ObjectResponse.Capture; //retain active control until visible
			}
			return GH_ObjectResponse.Ignore;
		}
		#endregion
	}


	public class ValueSliderValueChangedEventArgs : EventArgs {
		public ValueSliderValueChangedEventArgs(double previousValue, double newValue) {
			this.previousValue = previousValue;
			this.value = newValue;
		}

		public double previousValue { get; private set; }

		public double value { get; private set; }
		public bool isBeingDragged { get; private set; }
	}

	public class ValueSliderDragEndedEventArgs : EventArgs {
		public ValueSliderDragEndedEventArgs(double initialValue, double finalValue) {
			this.initialValue = initialValue;
			this.finalValue = finalValue;
		}

		public double initialValue { get; private set; }
		public double finalValue { get; private set; }
	}
}
