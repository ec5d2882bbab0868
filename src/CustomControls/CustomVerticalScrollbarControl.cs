using BIMExport;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Linq;

namespace pelrora.CustomControls {
	/// <summary>
	/// A prototype stateful slider that visually states whether values can be changed, 
	/// how big the shown page is relative to the viewport, and fires events whenever values 
	/// are changed by the user.
	/// 
	/// Values can be changed by: 
	/// - dragging the page indicator
	/// - clicking outside of the page indicator but inside the slider area (changes value by large step)
	/// </summary>
	internal class CustomVerticalScrollbarControl : CustomControl {
		#region private consts / variables

		private const float BORDER_RADIUS = 0.6f;
		private const float HANDLE_MINIMUM_HEIGHT_ABS = 28; //virtual pixels
		private const int LARGE_STEP_DEFAULT = 4; //items scrolled in a large step by default
		private RectangleF m_handleBounds;
		//the area in which the drag handle can be positioned
		private RectangleF m_handleAreaBounds;

		private bool m_handleDragActive;
		//the value of the handle's top as sampled at the start of a drag operation
		private PointF m_handleDragStartPoint;
		private float m_handleTopDragStartHandleY;

		private int m_currentValue; //m_currentValue is the index of the first page shown in the viewport. 
		#endregion

		#region public properties
		/// <summary>
		/// A public event that is fired whenever the <see cref="value"/> is changed by user action
		/// </summary>
		/// <remarks>
		/// The event arguments are essentially useless except for defining the event structure itself, allowing the type of 
		/// the event argurment to be changed in the future, if needed.
		/// </remarks>
		public event EventHandler ValueChanged;

		/// <summary>
		/// The number of values in the slider
		/// </summary>
		public int maxValue { get; set; } = 100;

		/// <summary>
		/// The number of items to scroll when a user selects previous/next item
		/// </summary>
		public int smallStep { get; set; } = 1;

		/// <summary>
		/// The number of items to scroll when a user clicks above or below the drag handle
		/// </summary>
		public int largeStep { get; set; } = LARGE_STEP_DEFAULT;
		#endregion

		#region public methods
		/// <summary>
		/// Creates a new slider of the specified size
		/// </summary>
		/// <param name="name">
		/// A user-assigned unique identifier for the control, since there is no corresponding visibile
		/// text. The identifier is not shown in the UI
		/// </param>
		/// <param name="widthPx">The width, in virtual pixels, to show the slider in the UI</param>
		/// <param name="heightPx">The height, in virtual pixels, to show the slider in the UI</param>
		public CustomVerticalScrollbarControl(string name, int widthPx, int heightPx) : base(name, widthPx, heightPx) {
		}

		/// <summary>
		/// The current value of the slider
		/// </summary>
		public int value {
			get {
				// The getter clamps to [0, maxValue], while setValue clamps to the lower
				// maxCurrentValue.
				return MathHelpers.clamp(m_currentValue, 0, maxValue);
			} set {
				setValue(value);
			}
		}
		#endregion

		#region private properties
		/// <summary>
		/// The height of each element in the track
		/// </summary>
		private float handleStepHeightAbs {
			get {
				// With a 200px track and a maxValue of 100, each item is 2px tall.
				return 1.0f / maxValue * m_handleAreaBounds.Height;
			}
		}
		private float handleHeightAbs {
			get {
				// The handle is largeStep items tall, but never shorter than 28. With 4 items of
				// 2px, that is 8, which rises to 28.
				return Math.Max(largeStep * handleStepHeightAbs, HANDLE_MINIMUM_HEIGHT_ABS);
			}
		}

		/// <summary>
		/// The maximum value the <see cref="value"/> property can be set to
		/// </summary>
		private int maxCurrentValue {
			get {
				// The highest first visible item still leaves a full page of largeStep items. With
				// 100 and 4, that is 96, and the result is never negative.
				return Math.Max(maxValue - largeStep, 0);
			}
		}
		#endregion

		#region internal methods
		protected override GH_ObjectResponse controlMouseDown(GH_CanvasMouseEvent e) {
			// Clicks outside the track are ignored. On the handle, a click starts a drag;
			// elsewhere on the track, it pages by largeStep toward the click.
			if (m_handleAreaBounds.Contains(e.CanvasLocation)) {
				if (m_handleBounds.Contains(e.CanvasLocation)) {
					m_handleDragActive = true;
					m_handleDragStartPoint = e.CanvasLocation;
					// The handle top is stored relative to the track, so a drag moves the handle
					// by the cursor's offset instead of jumping it to the cursor.
					m_handleTopDragStartHandleY = m_handleBounds.Top - m_handleAreaBounds.Top;
					requestRender(this, e);
				} else {
					if (e.CanvasLocation.Y < m_handleBounds.Y) {
						changeValue(-largeStep);
					} else {
						changeValue(largeStep);
					}
				}
			} else {
				return GH_ObjectResponse.Ignore;
			}
			return GH_ObjectResponse.Capture;
		}

		protected override bool controlMouseMove(GH_CanvasMouseEvent e) {
			if (m_handleDragActive) {
				float valueInTrackCoords = m_handleTopDragStartHandleY + e.CanvasLocation.Y - m_handleDragStartPoint.Y;
				// The clamp keeps the whole handle inside the track.
				valueInTrackCoords = MathHelpers.clamp(valueInTrackCoords, 0, m_handleAreaBounds.Height-handleHeightAbs);
				int indicatedValue = getIndicatedValue(valueInTrackCoords);
				setValue(indicatedValue);
				return true;
			}
			return false;
		}

		protected override GH_ObjectResponse controlMouseUp(GH_CanvasMouseEvent e) {
			if (m_handleDragActive) {
				m_handleDragActive = false;
				requestRender(this, e);
				return GH_ObjectResponse.Capture;
			}
			return GH_ObjectResponse.Ignore;
		}

		internal override void render(Graphics graphics) {
			// Layout runs on every render, so the handle follows the current bounds and value.
			layout();
			//render track first, then handle, so track border is overwritten.
			CustomControlGraphics.fillRoundedRectangle(graphics, Brushes.LightGray, m_handleAreaBounds, 0.3f);
			if (m_handleDragActive) {
				CustomControlGraphics.drawFilledRectangleWithBorder(graphics, m_handleBounds, Brushes.Gray, CustomControlGraphics.BLACK_BORDER_THIN, 0.3f);
			} else {
				CustomControlGraphics.fillRoundedRectangle(graphics, Brushes.Gray, m_handleBounds, 0.3f);
			}
			
		}

		internal void layout() {
			m_handleAreaBounds = actualBounds;

			//layout drag handle
			m_handleBounds = m_handleAreaBounds;
			// The height must be set before the next call, because getHandleTopRelativeYFor reads
			// m_handleBounds.Height.
			m_handleBounds.Height = handleHeightAbs;
			float topY = getHandleTopRelativeYFor(m_currentValue);
			m_handleBounds.Y += topY;
		} 
		#endregion

		#region private methods
		private void changeValue(int steps) {
			setValue(m_currentValue + steps);
		}

		/// <summary>
		/// Sets the scroll handle position such that <param name="value"> is the first visible element in the set
		/// </summary>
		/// <param name="value">The value to scroll the slider to</param>
		/// <returns>The clamped value, if the requested one was out of bounds</returns>
		private int setValue(int value) {
			// The clamp is to [0, maxCurrentValue]. ValueChanged fires on every call, including
			// unchanged and programmatic values.
			m_currentValue = MathHelpers.clamp(value, 0, maxCurrentValue);

			ValueChanged?.Invoke(this, EventArgs.Empty);
			requestRender(this, EventArgs.Empty);
			return m_currentValue;
		}

		/// <summary>
		/// Returns the value represented by a given virtual slider position
		/// </summary>
		/// <param name="handleTopYRel">the top y position of the handle, where 0 represents the drag handle top if at the top of the track, and maximum when at the bottom of the track</param>
		/// <returns>An integer in the range [0..<see cref="maxCurrentValue"/>], representing the currently indicated value</returns>
		private int getIndicatedValue(float handleTopYRel) {
			//the virtual coordinate space can sometimes appear unintuitive (e.g. dragging the slider handle to 50% height will not result in getIndicatedIndex()
			//reporting 50%), so first rebase the coord to the other user handle positions, to make the virtual coords more closely map to what a user would expect.
			float endOffset = m_handleBounds.Height/2;
			float startOffset = endOffset;
			float latestBottomY = m_handleAreaBounds.Height - endOffset;
			// endOffset equals startOffset, so the rebased offset is the handle top itself.
			float rebasedHandleOffset = handleTopYRel + endOffset - startOffset;

			//get the value swapped by handle but not rebased
			float stepHeight = 1.0f / Math.Max(maxCurrentValue, 1) * (latestBottomY - startOffset); //divide the track by the number of values in the track

			// Rounds to the nearest step, so a handle top of 86 gives 48.
			return (int)Math.Round(rebasedHandleOffset / stepHeight);
		}

		/// <summary>
		/// Gets the position that the top of the slider handle should be positioned at in order for a particular <paramref name="indicatedValue"/>
		/// to be displayed by the slider.
		/// </summary>
		/// <param name="indicatedValue">The value that getIndicatedValue() should report after the returned value is used to position the handle</param>
		/// <returns></returns>
		private float getHandleTopRelativeYFor(int indicatedValue) {
			float endOffset = m_handleBounds.Height/2;
			float startOffset = endOffset;
			float latestBottomY = m_handleAreaBounds.Height - endOffset;
			// This is the inverse of getIndicatedValue: a value of 48 gives 48 * 172 / 96 = 86.
			return 1.0f / Math.Max(maxCurrentValue, 1) * (latestBottomY - startOffset) * indicatedValue;
		}

		#endregion


	}
}
