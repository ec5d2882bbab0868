/*
 * Shows loadcases in a list that the user can drag to reorder while custom order is checked, then
 * returns the chosen order to the caller. The constructor builds the first list either from the
 * new loadcases as given or by combining them with a previous ordering. Unchecking custom order
 * resets the list to the given order and locks it. OK reads the rows back through each item's Tag
 * into a new ordering. The closing handler asks for confirmation when the first loadcase name
 * differs from the initial ordering.
 */
using pelrora.Goos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace pelrora.UI
{
    internal partial class ReorderLoadcases : Form
    {
        /// <summary>
        /// Loadcases as passed in, in their given order; the list uses this order whenever custom
        /// order is off.
        /// </summary>
        private IEnumerable<LoadcaseGoo> m_newLoadcases;
        private LoadcaseOrdering m_lastActiveOrdering;
        private LoadcaseOrdering m_initialOrdering;
        private bool m_customOrderEnabled;

        internal ReorderLoadcases(
            bool isCustom,
            LoadcaseOrdering previousOrdering,
            IEnumerable<LoadcaseGoo> newLoadcases)
        {
            InitializeComponent();

            m_newLoadcases = newLoadcases;
            m_customOrderEnabled = isCustom;
            m_initialOrdering = previousOrdering;
            // Until OK is clicked, loadcaseOrdering returns the previous ordering unchanged.
            m_lastActiveOrdering = previousOrdering;

            // Runs before the fill below, which replaces any list it built; setting the checkbox
            // to true here also raises CheckedChanged once.
            setCustomOrder(isCustom);
            LoadcaseOrdering ordering = getNewOrdering(isCustom, previousOrdering, newLoadcases);
            fillLoadcaseList(ordering);
        }

        internal bool customOrderEnabled => m_customOrderEnabled;

        internal LoadcaseOrdering loadcaseOrdering => m_lastActiveOrdering;

        private LoadcaseOrdering getNewOrdering(
            bool isCustom,
            LoadcaseOrdering previousOrdering,
            IEnumerable<LoadcaseGoo> newLoadcases)
        {
            // The previous ordering is used only when custom order is on and that ordering holds
            // at least one loadcase.
            if (!isCustom || previousOrdering == null || previousOrdering.count == 0)
                return new LoadcaseOrdering(newLoadcases.ToList());
            else
                return LoadcaseOrdering.getCombinedOrdering(previousOrdering, newLoadcases.ToList());
        }

        private void fillLoadcaseList(LoadcaseOrdering newOrdering)
        {
            lstLoadcases.Items.Clear();
            // The list is cleared first, so a null or empty ordering leaves an empty list.
            if (newOrdering == null || newOrdering.count == 0)
                return;

            foreach (LoadcaseGoo l in newOrdering.getOrderedLoadcases())
            {
                var item = new ListViewItem(l.Value.name);
                // Tag holds the loadcase itself, which btnOK_Click reads back to build the
                // ordering.
                item.Tag = l;
                lstLoadcases.Items.Add(item);
            }
            autoResizeLoadcaseColumn();
        }

        private void setCustomOrder(bool isCustom)
        {
            if (!isCustom)
                fillLoadcaseList(new LoadcaseOrdering(m_newLoadcases.ToList()));

            // Setting Checked to its current value raises no CheckedChanged, so the call from the
            // handler does not recurse.
            chkCustomOrder.Checked = isCustom;
            lstLoadcases.Enabled = isCustom;
        }

        private void ReorderLoadcases_Load(object sender, EventArgs e)
        {
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void chkCustomOrder_CheckedChanged(object sender, EventArgs e)
        {
            setCustomOrder(chkCustomOrder.Checked);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal dialog, which runs
            // ReorderLoadcases_FormClosing.
            this.DialogResult = DialogResult.OK;
            var loadcases = new List<LoadcaseGoo>();
            foreach(ListViewItem item in lstLoadcases.Items)
            {
                loadcases.Add((LoadcaseGoo)item.Tag);
            }
            m_lastActiveOrdering = new LoadcaseOrdering(loadcases);
            m_customOrderEnabled = chkCustomOrder.Checked;
        }

        private void autoResizeLoadcaseColumn()
        {
            int widthOld = lstLoadcases.Columns[0].Width;
            lstLoadcases.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.ColumnContent);
            int widthContent = lstLoadcases.Columns[0].Width;
            lstLoadcases.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.HeaderSize);
            int widthHeader = lstLoadcases.Columns[0].Width;

            // The width never shrinks. For example, old 0 (the designer value), content 120 and
            // header 60 give 120.
            lstLoadcases.Columns[0].Width = Math.Max(widthOld, Math.Max(widthContent, widthHeader));
        }

        private void ReorderLoadcases_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult == DialogResult.Cancel)
                return;

            // There is no first loadcase to compare unless both orderings hold at least one
            // loadcase.
            if (m_initialOrdering == null || m_initialOrdering.count == 0 ||
                m_lastActiveOrdering == null || m_lastActiveOrdering.count == 0)
                return;

            if(!string.Equals(
                m_lastActiveOrdering.getOrderedLoadcases().First().Value.name,
                m_initialOrdering.getOrderedLoadcases().First().Value.name))
            {
                DialogResult res = MessageBox.Show(
                    "Changing the first loadcase of the analysis won't move the assigned attributes (such as supports, material etc) to the first loadcase. Please double check that the first loadcase has valid assignments.",
                    "Reorder loadcases",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);

                // Answering No cancels the close and leaves the dialog open for further edits; the
                // ordering taken at the OK click is already stored.
                if(res == DialogResult.No)
                    e.Cancel = true;
            }
        }
    }
}
