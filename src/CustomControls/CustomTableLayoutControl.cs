using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using pelrora.CustomControls.UndoRedo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace pelrora.CustomControls {
	/// <summary>
	/// Each row has its own fixed column count, and each cell holds at most one control.
	/// </summary>
	internal class CustomTableLayoutControl : CustomControl, IDisposable {
		/// <summary>
		/// A container for <see cref="CustomControl"/>s, arranged using a virtual table layout
		/// </summary>
		///		

		#region private vars
		private List<TableRow> m_rows = new List<TableRow>();
		private RectangleF m_extendedBounds;
		private List<RectangleF> m_cellRectangles;

		private bool m_debugLayoutCells = false;

		private const int LAYOUT_BUFFER_SIZE_PX = 2; //size in pixels of control layout buffers
		/// <summary>
		/// This counter is shared by every table, so ids are unique across tables rather than
		/// restarting at 0 in each one.
		/// </summary>
		private static int controlIdCounter;
		#endregion

		#region public properties
		/// <summary>
		/// The base size is 0x0 because the table's real extent comes from updateExtendedBounds.
		/// </summary>
		public CustomTableLayoutControl(CustomControlsAttributes owner, string name) : base(name, 0, 0) {
			this.owner = owner;
		}

		#endregion

		#region public methods

		public override RectangleF extendedBounds {
			get {
				return m_extendedBounds;
			}
		}

		/// <summary>
		/// Adds a new row with <paramref name="columns"/> columns, where all columns are given an
		/// equal width.
		/// </summary>
		/// <param name="columns"></param>
		public void addRow(int columns) {
			// Rows are appended, so a row's index is the order of its addRow call.
			TableRow row = new TableRow(columns);
			m_rows.Add(row);
		}

		/// <summary>
		/// Adds a new row with <paramref name="columns"/> columns, where column <i>n</i> is given a width
		/// corresponding to <paramref name="columnRelativeWidths"/>, <i>n</i>. All widths are relative to
		/// each other. For example, setting all columns to a relative width of 1 results in column widths being
		/// evenly distributed.
		/// </summary>
		/// <param name="columns">Number of columns to create</param>
		/// <param name="columnRelativeWidths">Array of relative widths. 1 relative width = 1 column</param>
		public void addRow(int columns, params double[] columnRelativeWidths) {
			// Relative widths are normalised per row, so 1, 2, 1 becomes 0.25, 0.5, 0.25. Fewer
			// widths than columns throws, and extra widths are ignored.
			TableRow row = new TableRow(columns, columnRelativeWidths);
			m_rows.Add(row);
		}

		/// <summary>
		/// Adds a control to the specified <paramref name="row"/> in position <paramref name="column"/>,
		/// where both are zero-indexed.
		/// </summary>
		/// <param name="row">The zero-indexed row in which to add the control</param>
		/// <param name="column">The zero-indexed column in which to add the control</param>
		/// <param name="control">The <see cref="CustomControl"/> to add</param>
		/// <param name="justify">Describes how to justify the control within the table cell if the control's width is changed.</param>
		/// <exception cref="ArgumentOutOfRangeException">When either <paramref name="column"/> or <paramref name="row"/> are outside
		/// of the range [0..1-max size]</exception>
		/// <exception cref="InvalidOperationException">When a control with the specified <c>name</c> already exists in the table</exception>
		public void addControl(int row, int column, CustomControl control, TableLayoutJustify justify = TableLayoutJustify.Left) {
			// Only the row is checked here; TableRow.addControl checks the column.
			if (row < 0 || row > m_rows.Count - 1) {
				throw new ArgumentOutOfRangeException("row");
			}
			// The name check runs before anything is changed, so a duplicate leaves the table
			// untouched. The match is an exact, case-sensitive string comparison.
			if (findControl(control.name) != null) {
				throw new InvalidOperationException("A control with name " + control.name + " already exists in the table.");
			}
			// The id is taken before the column is validated, so a rejected column still advances
			// the counter.
			control.id = controlIdCounter++;
			// Any control already in this cell is replaced and is no longer enumerated.
			m_rows[row].addControl(column, control, justify);
			control.parent = this;
			control.owner = this.owner;
			// Child render and layout requests are forwarded through this table.
			control.RenderRequested += requestRender;
			control.LayoutRequested += requestLayout;

			if (control is CustomRadioControl radio) {
				radio.ValueChanged += radioValueChanged;
			}
		}

		/// <summary>
		/// Callback for whenever a radio button has a value changed. Responsible for unsetting the preselected radio button out of the group.
		/// </summary>
		/// <param name="sender">The CustomRadioControl that had its value changed</param>
		/// <param name="e">CustomRadioControl event arguments</param>
		private void radioValueChanged(object sender, EventArgs e) {
			// Only a radio that became selected starts the sweep. If the value = false assignments
			// below raise ValueChanged again, this early return ends the chain.
			if (!(sender is CustomRadioControl senderRadio) || !senderRadio.value) {
				return;
			}

			// Every radio in this table is treated as one group, with no group number consulted,
			// so selecting one clears all the others.
			var radios = allControls().Where(c => c is CustomRadioControl);
			foreach (CustomRadioControl radio in radios) {
				if (radio != senderRadio) {
					radio.value = false;
				}
			}
		}



		/// <summary>
		/// Returns all the <see cref="CustomControl"/>s in the table
		/// </summary>
		/// <returns>An enumerable over all controls</returns>
		internal IEnumerable<CustomControl> allControls() {
			// The order is row by row, then left to right, and empty cells are skipped. This order
			// decides which control wins hit tests. Changing m_rows while this is being enumerated
			// throws.
			foreach (TableRow row in m_rows) {
				foreach (CustomControl control in row.controls) {
					if (control != null) {
						yield return control;
					}
				}
			}
		}

		/// <summary>
		/// Retrieves a control with <paramref name="name"/>
		/// </summary>
		/// <param name="name">The unique name of the control to find</param>
		/// <returns>Either the control with the specified name, or null if no control with that name exists in the table</returns>
		public CustomControl findControl(string name) {
			return allControls().FirstOrDefault(c => string.Equals(c.name, name));
		}

		protected override GH_ObjectResponse controlMouseDown(GH_CanvasMouseEvent e) {
			// The active control gets the event first, even if the cursor is outside its bounds,
			// so a drag keeps receiving events. After that, the first control under the cursor
			// that does not ignore the event wins.
			if (CustomControlsAttributes.activeControl != null) {
				var resp = CustomControlsAttributes.activeControl.handleMouseDown(e);
				if (resp != GH_ObjectResponse.Ignore) {
					return resp;
				}
			}

			foreach (CustomControl control in allControls()) {
				if (control.locationInBounds(e.CanvasLocation)) {
					var resp = control.handleMouseDown(e);
					if (resp != GH_ObjectResponse.Ignore) {
						return resp;
					}
				}
			}
			return GH_ObjectResponse.Ignore;
		}

		protected override bool controlMouseMove(GH_CanvasMouseEvent e) {
			// Moves reach only the controls whose bounds contain the cursor, and the first one
			// that reports a change stops the loop.
			foreach (CustomControl control in allControls()) {
				if (control.locationInBounds(e.CanvasLocation)) {
					if (control.handleMouseMove(e)) {
						return true;
					}
				}
			}
			return false; //no control changed from a mouse-over event
		}

		protected override GH_ObjectResponse controlMouseUp(GH_CanvasMouseEvent e) {
			if (CustomControlsAttributes.activeControl != null) {
				var resp = CustomControlsAttributes.activeControl.handleMouseUp(e);
				if (resp != GH_ObjectResponse.Ignore) {
					return resp;
				}
			}
			foreach (CustomControl control in allControls()) {
				if (control.locationInBounds(e.CanvasLocation)) {
					var resp = control.handleMouseUp(e);
					if (resp != GH_ObjectResponse.Ignore) {
						return resp;
					}
				}
			}
			return GH_ObjectResponse.Ignore;
		}


		internal override void render(Graphics graphics) {
			if (m_debugLayoutCells) {
				renderCellExtents(graphics);
			}

			// The active control is skipped here and drawn after the loop, so it paints over its
			// neighbours.
			foreach (CustomControl control in allControls()) {
				if (control != null && control != CustomControlsAttributes.activeControl) {
					control.render(graphics);
				}
			}

			//the typical pattern is that the "TableLayoutControl" represents some view or dialog in the canvas, and hence we'd geenrally
			//want the active control to be the only control rendering. If this turns out to be undesirable, it is either provided as a UX option,
			//or by altering this pattern such that the active control simply renders the last in the queue (instead of rendering alone). Locations
			//that need to be updated to do so are:
			//	* CustomControlsAttributes.RenderCanvasObject()
			//	* CustomControlsAttributes.ConstructObjectMenu()
			//	* CustomControlsAttributes.Attributes CustomControlsAttributes.PerformAttributeLayout()
			CustomControlsAttributes.activeControl?.render(graphics);
		}

		/// <summary>
		/// Shows (when visible) rectangles layout from <see cref="updateLayout(RectangleF)"/>.
		/// </summary>
		/// <param name="graphics"></param>
		private void renderCellExtents(Graphics graphics) {
			// This relies on updateLayout having run at least once, because m_cellRectangles is
			// null before that.
			if (m_debugLayoutCells) {
				for (int index = 0; index < m_cellRectangles.Count; index++) {
					graphics.drawRectangle(Pens.Bisque, m_cellRectangles[index]);
				}
			}
		}

		#endregion

		#region internal layout methods
		/// <summary>
		/// Gets the minimum required width to display all controls in the table, assuming controls are
		/// left justified. NB: The width of the longest row is returned.
		/// </summary>
		/// <returns>The minimum recommended width of the table</returns>
		internal float getRequiredWidth() {
			// The result is the widest row's control widths plus one buffer before each column and
			// one after the last. For controls 40, 50 and 30 wide, that is 120 + 4 * 2 = 128. An
			// empty table gives 2.
			float res = LAYOUT_BUFFER_SIZE_PX; //account for leading control margin
			foreach (TableRow row in m_rows) {
				res = Math.Max(res, row.minRequiredRowWidth + (row.columns + 1) * LAYOUT_BUFFER_SIZE_PX);
			}
			return res;
		}

		/// <summary>
		/// Gets the minimum required height to display all controls in the table,
		/// </summary>
		/// <returns>The minimum required height of the table</returns>
		internal float getRequiredHeight() {
			// The result is a leading buffer plus each row's tallest control and one buffer after
			// it. Rows of 20 and 16 give 2 + 22 + 18 = 42. A row without controls still adds 2.
			float reqHeight = LAYOUT_BUFFER_SIZE_PX; //account for leading control margin
			foreach (TableRow row in m_rows) {
				reqHeight += row.maxControlHeight;
				reqHeight += LAYOUT_BUFFER_SIZE_PX;
			}
			return reqHeight;
		}

		/// <summary>
		/// Layouts the controls such that the controls are optimally fitted in the specified bounds
		/// </summary>
		/// <param name="layoutBounds">The bounds in which to layout controls</param>
		internal void updateLayout(RectangleF layoutBounds) {
			float offsetY = 0;
			// This list is rebuilt on every layout and read by renderCellExtents.
			m_cellRectangles = new List<RectangleF>(); //required for rendering

			foreach (TableRow row in m_rows) {
				RectangleF rect = layoutBounds;
				rect.Y += offsetY + LAYOUT_BUFFER_SIZE_PX;
				rect.Height = row.maxControlHeight;

				//widths are calculated based on the layoutBounds.Width, taking into account LAYOUT_BUFFER_SIZE_PX.
				//we do not support a ratio mode.
				float remainingWidth = rect.Width - LAYOUT_BUFFER_SIZE_PX * (row.columns + 1);
				float currentX = rect.X + LAYOUT_BUFFER_SIZE_PX;
				for (int column = 0; column < row.controls.Length; column++) {
					float width = (float)row.columnWidthPercent[column] * remainingWidth;

					RectangleF colRect = rect;
					colRect.X = currentX;
					colRect.Width = width;

					m_cellRectangles.Add(colRect);
					currentX = colRect.X + colRect.Width + LAYOUT_BUFFER_SIZE_PX;

					CustomControl control = row.controls[column];
					if (control != null) {
						// A fillParent control is resized to the cell. Other controls keep their
						// size and are only positioned, so a control wider than its cell spills
						// out of it.
						if (control.fillParent) {
							control.setBounds(colRect);
						} else {
							if (row.justifications[column] == TableLayoutJustify.Left) {
								control.move(colRect.X, colRect.Y);
							} else if (row.justifications[column] == TableLayoutJustify.Center) {
								control.move(colRect.X + width / 2 - control.size.Width / 2, colRect.Y);
							} else if (row.justifications[column] == TableLayoutJustify.Right) {
								control.move(colRect.X + width - control.size.Width, colRect.Y);
							}
						}
					}
				}

				offsetY += row.maxControlHeight + LAYOUT_BUFFER_SIZE_PX;
			}
		}

		/// <summary>
		/// The first control's bounds are taken as they are, because a union with RectangleF.Empty
		/// would stretch the result to the origin. An empty table stays Empty.
		/// </summary>
		internal void updateExtendedBounds() {
			m_extendedBounds = RectangleF.Empty;
			bool evalFirst = true;
			foreach (CustomControl control in allControls()) {
				if (evalFirst) {
					m_extendedBounds = control.extendedBounds;
					evalFirst = false;
				} else {
					m_extendedBounds = RectangleF.Union(m_extendedBounds, control.extendedBounds);
				}
			}
		}

		internal bool setupCustomTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e) {
			foreach (CustomControl control in allControls()) {
				// Controls without a tooltip are passed over, and the first hit that has one wins.
				if (control.locationInBounds(canvasPoint) && control.tooltip != null) {
					control.updateTooltipValues(canvasPoint, e);
					return true;
				}
			}
			return false;
		}
		#endregion

		#region IDisposable
		public void Dispose() {
			/*
			 * This set of code is not pretty, and can be quite confusing to those trying to read it without context. 
			 * The reason we have this logic is to hopefully reduce crashing, and hence is designed to be robust. As
			 * the canvas can never be in multiple states at once, when we switch to a state where custom controls are
			 * necessary, we make this the last Dispose-able table in memory. The following extra cleanup functions are
			 * hence performed to ensure all other controls have been disposed of appropriately when switching form tables
			 * to non-tables:
			 *	* We stop recording any undo records to the deactivating control.
			 *	* We remove any undo records related to the deactivating control from the undo manager, because buttons and
			 *	 whatnot are gone now, so recording those actions (e.g. changes to variable validities) is a minor memory burden.
			 *	* We deactivate all controls that are currently active. This "force saves" textediting values for instance,
			 *	 and doesn't record those as undo records as per above.
			 *	* We remove the object from the GH Canvas. See comment below for why we believe this is nessecary.
			 * The code below to remove the control does not fully work. It is unknown whether the behaviour cannot be fixed due
			 * to race conditions in how GH works with these controls, but I suspect it is the case. As it only manifests in cases
			 * where the user switches back from a control and immediately back to a table, we just set the active object to null,
			 * tricking the control into thinking it has been removed, even if it hasn't been. This bug was discovered when
			 * implementing a custom dropdown and would infrequently crash the canvas. Hence this code was added.
			 */


			//stop recording undo actions related to controls inside this control when the control is removed
			CustomControlUndo.stopRecordingUndoActions(this);
			//and remove any undo records associated with the undo manager for those controls and their controlling components
			CustomControlUndo.removeUndoRecordsFor(this);


			//deactivate all open controls, so nothing is left with a dangling edited value
			foreach (CustomControl control in allControls()) {
				// There is only one static active control, so at most one control is deactivated
				// here.
				if (CustomControlsAttributes.activeControl == control) {
					control.deactivate();
				}
			}

			if (Grasshopper.Instances.ActiveCanvas.ActiveObject == owner.Owner) {
				Grasshopper.Instances.ActiveCanvas.ActiveObject = null;
			}

			// Rows are cleared last because the deactivation loop above enumerates them.
			m_rows.Clear();
		}
		#endregion

		#region internal structures
		/// <summary>
		/// The control, justification and width arrays all have one slot per column. The widths add
		/// up to 1.
		/// </summary>
		internal class TableRow {
			#region private vars
			private int m_columns;
			private CustomControl[] m_controls;
			private TableLayoutJustify[] m_justify;
			private double[] m_columnWidthPercent;
			#endregion

			#region public properties
			/// <summary>
			/// Adds a row containing <paramref name="columns"/> number of columns, where column <i>n</i> is assigned a width
			/// proportional to each other, as provided by the <paramref name="columnRelativeWidth"/>
			/// </summary>
			/// <param name="columns"></param>
			/// <param name="columnRelativeWidth"></param>
			/// <exception cref="ArgumentException"></exception>
			public TableRow(int columns, params double[] columnRelativeWidth) {
				m_columns = columns;
				m_controls = new CustomControl[columns];
				m_justify = new TableLayoutJustify[columns];
				// Only the first columns values are used and normalised.
				if (columnRelativeWidth.Length < m_columns) {
					throw new ArgumentException($"At least {m_columns} column widths must be specified.", nameof(columnRelativeWidth));
				}
				double totalColWidth = columnRelativeWidth.Take(m_columns).Sum();
				m_columnWidthPercent = new double[m_columns];
				for (int index = 0; index < m_columns; index++) {
					// For example, widths of 1, 2, 1 sum to 4 and give 0.25, 0.5, 0.25.
					m_columnWidthPercent[index] = columnRelativeWidth[index] / totalColWidth;
				}
			}

			/// <summary>
			/// Adds a row containing <paramref name="columns"/> number of columns, where all columns are evenly spaced
			/// </summary>
			/// <param name="columns"></param>
			public TableRow(int columns) {
				m_columns = columns;
				m_controls = new CustomControl[columns];
				m_justify = new TableLayoutJustify[columns];
				m_columnWidthPercent = new double[m_columns];

				for (int index = 0; index < m_columns; index++) {
					m_columnWidthPercent[index] = 1.0 / m_columns;
				}
			}

			public float maxControlHeight {
				get {
					return getControlMaxHeight();
				}
			}

			public float minRequiredRowWidth {
				get {
					return getMinRequiredRowWidth();
				}
			}

			public int columns {
				get {
					return m_columns;
				}
			}

			/// <summary>
			/// These arrays are returned as they are, so writing through them changes the row
			/// itself.
			/// </summary>
			public CustomControl[] controls {
				get {
					return m_controls;
				}
			}

			public TableLayoutJustify[] justifications {
				get {
					return m_justify;
				}
			}

			public double[] columnWidthPercent {
				get {
					return m_columnWidthPercent;
				}
			}
			#endregion
			#region public methods
			/// <summary>
			/// Adds a control to a table cell in column <param name="column">. Justification refers to how the control is justified
			/// within the table cell if the control's width is changed when the UI is scaled (e.g. justify right would maintain the
			/// control's setting to the right of the cell.
			/// </summary>
			/// <param name="column"></param>
			/// <param name="control"></param>
			/// <param name="justify"></param>
			/// <exception cref="ArgumentOutOfRangeException"></exception>
			internal void addControl(int column, CustomControl control, TableLayoutJustify justify = TableLayoutJustify.Left) {
				// Only the upper bound is checked here.
				if (column > m_columns - 1) {
					throw new ArgumentOutOfRangeException(nameof(column));
				}

				m_controls[column] = control;
				m_justify[column] = justify;
			}
			#endregion

			#region private methods
			/// <summary>
			/// A row without controls has a height of 0.
			/// </summary>
			private float getControlMaxHeight() {
				float max = 0;
				foreach (CustomControl control in m_controls) {
					if (control != null) {
						max = Math.Max(max, control.size.Height);
					}
				}
				return max;
			}

			/// <summary>
			/// Gets the minimum required width for the row, as the sum of the widths of its controls
			/// </summary>
			private float getMinRequiredRowWidth() {
				// Only control widths are summed here; the caller adds the buffers.
				float res = 0;
				foreach (CustomControl control in m_controls) {
					if (control != null) {
						res += control.size.Width;
					}
				}
				return res;
			} 
			#endregion
		} 
		#endregion

	}
}
