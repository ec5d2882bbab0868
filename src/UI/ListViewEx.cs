using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace pelrora.UI
{
  /// <summary>
  /// A ListView whose items can be dragged to a new position, with an arrowed insertion line drawn
  /// at the drop point.
  /// </summary>
  public class ListViewEx : ListView
  {
    private const int WM_PAINT = 0xf;
    private ListViewItem m_itemDragged;

    [Browsable(true), Category("Reordering"), Description("Invoked when user begins a reordering operation.")]
    public event System.EventHandler ReorderingStarted;

    [Browsable(true), Category("Reordering"), Description("Invoked when user ends a reordering operation.")]
    public event System.EventHandler ReorderingEnded;

    [Description("Color for the line showing during item reordering operations."), Category("Appearance")]
    public Color ReorderLineColor { get; set; } = Color.DarkGray;

    /// <summary>
    /// At most one of these is 0 or above at a time; -1 means no line is drawn.
    /// </summary>
    int m_lineBefore = -1;
    int m_lineAfter = -1;

    public ListViewEx()
    {
      // Double buffering limits flicker, because every mouse move during a drag invalidates the
      // control.
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
    }

    [Description("Controls if item reordering is enabled by dragging items in the list view."), Category("Behavior")]
    public bool AllowDragToReorder { get; set; }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if (AllowDragToReorder)
      {
        // Pressing on empty space leaves this null, so move and up do nothing. ReorderingStarted
        // still fires on every press, but ReorderingEnded fires only when an item was picked up.
        m_itemDragged = GetItemAt(e.X, e.Y);

        // raise the event to inform listeners the user is starting
        // a reordering operation
        ReorderingStarted?.Invoke(this, new System.EventArgs());
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      if (m_itemDragged == null)
        return;

      // ensure the cursor looks appropriate during dragging
      Cursor = Cursors.Hand;

      // obtain the item that the cursor is currently over
      int HitY = System.Math.Min(e.Y, Items[Items.Count - 1].GetBounds(ItemBoundsPortion.Entire).Bottom - 1);
      // HitY is clamped to the last item's bottom row so that dragging below the list targets the
      // last item. X is 0 so any point along the row hits it. Items cannot be empty here because
      // an item was grabbed.
      ListViewItem itemOver = GetItemAt(0, HitY);
      if (itemOver == null)
        return;

      // determine if a line needs to be draw below or above the cursor
      Rectangle bounds = itemOver.GetBounds(ItemBoundsPortion.Entire);
      // The upper half of the row gives "before" and the lower half gives "after". For example,
      // with top 40 and height 17 (17/2 = 8), Y below 48 means before.
      if (e.Y < bounds.Top + bounds.Height / 2)
      {
        m_lineBefore = itemOver.Index;
        m_lineAfter = -1;
      }
      else
      {
        m_lineBefore = -1;
        m_lineAfter = itemOver.Index;
      }

      // invalidate the ListView so that it can paint the line onto itself
      Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      if (m_itemDragged == null)
        return;

      try
      {
        // obtain the item that the mouse is currently over
        int HitY = System.Math.Min(e.Y, Items[Items.Count - 1].GetBounds(ItemBoundsPortion.Entire).Bottom - 1);
        ListViewItem itemOver = GetItemAt(0, HitY);
        if (itemOver == null)
          return;

        // determine if the insert should happen before or after the item it's being dragged over
        Rectangle bounds = itemOver.GetBounds(ItemBoundsPortion.Entire);
        bool before;
        if (e.Y < bounds.Top + bounds.Height / 2)
          before = true;
        else
          before = false;

        // reposition the item being dragged
        if (m_itemDragged != itemOver)
        {
          if (before)
          {
            Items.Remove(m_itemDragged);
            // itemOver.Index is read after the removal, so it already reflects the shifted
            // positions.
            Items.Insert(itemOver.Index, m_itemDragged);
          }
          else
          {
            Items.Remove(m_itemDragged);
            Items.Insert(itemOver.Index + 1, m_itemDragged);
          }
        }

        // cancel previously displayed insertion line (if any)
        m_lineAfter = -1;
        m_lineBefore = -1;

        // repaint the ListView
        Invalidate();
      }
      finally
      {
        // cleanup
        m_itemDragged = null;
        // The finally block makes sure the drag state, cursor and ReorderingEnded are handled even
        // if the move throws.
        Cursor = Cursors.Default;

        // raise the event to inform listeners the user has ended a
        // reordering operation
        ReorderingEnded?.Invoke(this, new System.EventArgs());
      }
    }

    protected override void WndProc(ref Message m)
    {
      // paint the insertion lines after the ListView has drawn itself
      base.WndProc(ref m);
      // The line is drawn after the base paint; drawing it earlier would be painted over. The
      // range checks skip stale indices left behind by removed items.
      if (m.Msg == WM_PAINT)
      {
        if (m_lineBefore >= 0 && m_lineBefore < Items.Count)
        {
          Rectangle bounds = Items[m_lineBefore].GetBounds(ItemBoundsPortion.Entire);
          drawInsertionLine(bounds.Left, bounds.Right, bounds.Top);
        }
        if (m_lineAfter >= 0 && m_lineAfter < Items.Count)
        {
          Rectangle bounds = Items[m_lineAfter].GetBounds(ItemBoundsPortion.Entire);
          drawInsertionLine(bounds.Left, bounds.Right, bounds.Bottom);
        }
      }
    }

    private void drawInsertionLine(int X1, int X2, int Y)
    {
      // This draws directly on the control outside OnPaint, so the line is lost at the next
      // repaint unless WndProc draws it again.
      using (Graphics g = CreateGraphics())
      {
        Brush brush = new SolidBrush(ReorderLineColor);
        Pen pen = new Pen(brush);

        // draw main insert line
        g.DrawLine(pen, X1, Y, X2 - 1, Y);

        // draw arrow at the start of the line
        Point[] startArrowPoints =
        {
          new Point(X1, Y - 4),
          new Point(X1 + 5, Y),
          new Point(X1,  Y + 4)
        };

        // draw arrow at the end of the line
        Point[] endArrowPoints =
        {
          new Point(X2, Y - 4),
          new Point(X2 - 6, Y),
          new Point(X2,  Y + 4)
        };

        // Each arrow is 8 px tall; the start arrow points right into the line and the end arrow
        // points left.
        g.FillPolygon(brush, startArrowPoints);
        g.FillPolygon(brush, endArrowPoints);
      }
    }
  }
}
