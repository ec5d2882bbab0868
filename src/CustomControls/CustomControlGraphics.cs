using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace pelrora.CustomControls {
	/// <summary>
	/// Provides some common methods for drawing <see cref="CustomControls"/> 
	/// </summary>
	/// <remarks>
	/// This class is used internally by <see cref="CustomControlsAttributes"/>
	/// </remarks>
	internal static class CustomControlGraphics {
		#region graphics constants
		/// <summary>
		/// These pens and brushes are static and shared by every control for the life of the
		/// process. Disposing one would break every later draw that uses it.
		/// </summary>
		internal readonly static Pen BLACK_BORDER_STANDARD = new Pen(Brushes.Black, CONTROL_BORDER_WIDTH);
		internal readonly static Pen BLACK_BORDER_THIN = new Pen(Brushes.Black, CONTROL_BORDER_WIDTH_THIN);
		internal readonly static Color TITLE_LINE_MAIN_COLOR = Color.FromArgb(255, 64, 64, 64);
		internal readonly static Color TITLE_LINE_BEVEL_COLOR = Color.FromArgb(255, 180, 180, 180);
		internal readonly static Brush DISABLED_CONTROL_BRUSH = Brushes.Gray;
		internal readonly static Brush DISABLED_CONTROL_BRUSH_DARK = new SolidBrush(Color.FromArgb(80, 80, 80));
		internal readonly static Pen DISABLED_BORDER_STANDARD_DARK = new Pen(DISABLED_CONTROL_BRUSH_DARK, CONTROL_BORDER_WIDTH);

		internal const float CONTROL_BORDER_WIDTH = 1.0f;
		internal const float CONTROL_BORDER_WIDTH_THIN = 0.6f;
		internal const float CONTROL_BORDER_RADIUS = 0.8f;
		#endregion
		#region public scaling factor
		public static float scalingFactor {
			get {
				return m_scalingFactor;
			}
		}

		/// <summary>
		/// Only the first call takes effect; later calls with other controls are ignored. Until
		/// this runs, scalingFactor stays at 1.0.
		/// </summary>
		public static void initScaleFactor(Control baseControl) {
			if (!initialisedScaleFactor) {
				m_scalingFactor = CustomControlGraphics.getScaleDeviceDpi(baseControl);
				initialisedScaleFactor = true;
			}
		}
		#endregion

		private static float getScaleDeviceDpi(Control baseControl) {
			// At 144 DPI this gives 1.5, and at 96 DPI it gives 1.0.
			using (Graphics graphics = baseControl.CreateGraphics()) return graphics.DpiX / 96.0f; // Mono's WinForms has no Control.DeviceDpi
		}

		/// <summary>
		/// The main stroke takes 65% of the width and the bevel 35%. The bevel is shifted down by
		/// half of each width, so it sits directly under the main stroke. For a width of 2, the
		/// strokes are 1.3 and 0.7 and the shift is 0.65 + 0.35 = 1.0.
		/// </summary>
		public static void draw3DLine(this Graphics graphics, float width, PointF pt1, PointF pt2) {
			Pen mainPen = new Pen(TITLE_LINE_MAIN_COLOR, width * 0.65f);
			Pen bevelPen = new Pen(TITLE_LINE_BEVEL_COLOR, width * (1 - 0.65f));

			graphics.DrawLine(mainPen, pt1, pt2);
			PointF startPoint = pt1 + new SizeF(0, mainPen.Width / 2 + bevelPen.Width / 2);
			PointF endPoint = pt2 + new SizeF(0, mainPen.Width / 2 + bevelPen.Width / 2);
			graphics.DrawLine(bevelPen, startPoint, endPoint);
			mainPen.Dispose();
			bevelPen.Dispose();
		}

		public static void fillRoundedRectangle(this Graphics graphics, Brush brush,
			RectangleF bounds, float cornerRadius) {
			if (graphics == null) {
				throw new ArgumentNullException(nameof(graphics));
			}
			if (brush == null) {
				throw new ArgumentNullException(nameof(brush));
			}
			using (GraphicsPath path = getRoundedRect(bounds, cornerRadius)) {
				graphics.FillPath(brush, path);
			}
		}

		/// <summary>
		/// Draw a rounded square, adjust radius by 0 for sharp corners
		/// </summary>
		/// <param name="graphics"></param>
		/// <param name="pen"></param>
		/// <param name="bounds"></param>
		/// <param name="cornerRadius"></param>
		internal static void drawRectangle(this Graphics graphics, Pen pen, RectangleF bounds, float cornerRadius = 0) {
			if (graphics == null) {
				throw new ArgumentNullException(nameof(graphics));
			}
			if (pen == null) {
				throw new ArgumentNullException(nameof(pen));
			}

			RectangleF boundsNoBorders = bounds;
			// A pen stroke is centred on its path, so the rectangle is inset by half the pen width
			// to keep the stroke inside bounds. With a 1px pen, a 20x10 rectangle becomes 19x9 at
			// an offset of 0.5.
			boundsNoBorders.Inflate(-pen.Width / 2.0f, -pen.Width / 2.0f);

			if (cornerRadius != 0) {
				using (GraphicsPath path = getRoundedRect(boundsNoBorders, cornerRadius)) {
					graphics.DrawPath(pen, path);
				}
			} else {
				graphics.DrawRectangle(pen, boundsNoBorders.X, boundsNoBorders.Y, boundsNoBorders.Width, boundsNoBorders.Height);
			}
		}

		/// <summary>
		/// Draw a border inset 1/2px using <paramref name="borderPen"/> and fill the interior with <paramref name="fillBrush"/>
		/// </summary>
		/// <param name="graphics"></param>
		/// <param name="bounds"></param>
		/// <param name="fillBrush"></param>
		/// <param name="borderPen"></param>
		/// <param name="cornerRadius"></param>
		/// <exception cref="ArgumentNullException"></exception>
		internal static void drawFilledRectangleWithBorder(this Graphics graphics, RectangleF bounds,
			Brush fillBrush, Pen borderPen, float cornerRadius = 0) {
			if (graphics == null) {
				throw new ArgumentNullException(nameof(graphics));
			}
			if (fillBrush == null) {
				throw new ArgumentNullException(nameof(fillBrush));
			}
			if (borderPen == null) {
				throw new ArgumentNullException(nameof(borderPen));
			}

			RectangleF renderBounds = bounds;
			if (cornerRadius != 0) {
				drawRectangle(graphics, borderPen, renderBounds, cornerRadius);
			} else {
				drawRectangle(graphics, borderPen, renderBounds);
			}
			// The border covers from the bounds edge to one pen width inside it, so the fill
			// starts after that. With a 1px pen, a 20x10 rectangle gets an 18x8 fill. The fill is
			// always square-cornered.
			renderBounds.Inflate(-borderPen.Width, -borderPen.Width);
			graphics.FillRectangle(fillBrush, renderBounds);
		}


		/// <summary>
		/// Draws rounded corners to a rectangle
		/// </summary>
		/// <param name="bounds"></param>
		/// <param name="radius"></param>
		/// <returns></returns>
		private static GraphicsPath getRoundedRect(RectangleF bounds, float radius) {
			// The caller owns the returned path and must dispose it. The arcs are added clockwise
			// from the top-left so that each arc joins the next with a straight edge, and
			// CloseFigure adds the left edge.
			float diameter = radius * 2;
			SizeF sizeF = new SizeF(diameter, diameter);
			RectangleF arc = new RectangleF(bounds.Location, sizeF);
			GraphicsPath path = new GraphicsPath();

			// A zero radius yields a plain rectangle instead of zero-size arcs.
			if (radius == 0) {
				path.AddRectangle(bounds);
				return path;
			}

			// top left arc  
			path.AddArc(arc, 180, 90);

			// top right arc  
			arc.X = bounds.Right - diameter;
			path.AddArc(arc, 270, 90);

			// bottom right arc  
			arc.Y = bounds.Bottom - diameter;
			path.AddArc(arc, 0, 90);

			// bottom left arc 
			arc.X = bounds.Left;
			path.AddArc(arc, 90, 90);

			path.CloseFigure();

			return path;
		}

		internal static Font adjustFontScale(Font font) {
			// Divides by the screen scaling factor, so a 12pt font becomes 8pt at a factor of 1.5.
			// A new Font is created on every call.
			return new Font(font.FontFamily, font.Size / m_scalingFactor, font.Style);
		}

		private static float m_scalingFactor = 1.0f;
		private static bool initialisedScaleFactor = false; //we only want to define the screen scaling factor once
	}
}
