using System.Windows.Forms;

namespace pelrora.UI
{
    partial class ReorderLoadcases : Form
    {
        private global::System.ComponentModel.IContainer components;
        private Button btnCancel;
        private ToolTip toolTip1;
        private ContextMenuStrip contextStrip1;
        private global::System.Windows.Forms.ToolStripMenuItem copyNameToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem copyTypeToolStripMenuItem;
        private CheckBox chkCustomOrder;
        private ListViewEx lstLoadcases;
        private ColumnHeader columnHeader2;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
                
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReorderLoadcases));
            this.btnCancel = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.contextStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.chkCustomOrder = new System.Windows.Forms.CheckBox();
            this.lstLoadcases = new pelrora.UI.ListViewEx();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            System.Windows.Forms.Button btnOK = new System.Windows.Forms.Button();
            this.contextStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F);
            btnOK.Location = new System.Drawing.Point(59, 300);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(100, 35);
            btnOK.TabIndex = 2;
            btnOK.Text = "OK";
            this.toolTip1.SetToolTip(btnOK, "Copies the type of the selected attribute to the clipboard.");
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F);
            this.btnCancel.Location = new System.Drawing.Point(165, 300);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 35);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.toolTip1.SetToolTip(this.btnCancel, "Closes the dialog.");
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // contextStrip1
            // 
            this.contextStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyNameToolStripMenuItem,
            this.copyTypeToolStripMenuItem});
            this.contextStrip1.Name = "contextMenuStrip1";
            this.contextStrip1.Size = new System.Drawing.Size(136, 48);
            // 
            // copyNameToolStripMenuItem
            // 
            this.copyNameToolStripMenuItem.Name = "copyNameToolStripMenuItem";
            this.copyNameToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this.copyNameToolStripMenuItem.Text = "Copy name";
            // 
            // copyTypeToolStripMenuItem
            // 
            this.copyTypeToolStripMenuItem.Name = "copyTypeToolStripMenuItem";
            this.copyTypeToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this.copyTypeToolStripMenuItem.Text = "Copy type";
            // 
            // chkCustomOrder
            // 
            this.chkCustomOrder.AutoSize = true;
            this.chkCustomOrder.Location = new System.Drawing.Point(13, 7);
            this.chkCustomOrder.Name = "chkCustomOrder";
            this.chkCustomOrder.Size = new System.Drawing.Size(88, 17);
            this.chkCustomOrder.TabIndex = 0;
            this.chkCustomOrder.Text = "Custom order";
            this.chkCustomOrder.UseVisualStyleBackColor = true;
            this.chkCustomOrder.CheckedChanged += new System.EventHandler(this.chkCustomOrder_CheckedChanged);
            // 
            // lstLoadcases
            // 
            this.lstLoadcases.AllowDragToReorder = true;
            this.lstLoadcases.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstLoadcases.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2});
            this.lstLoadcases.FullRowSelect = true;
            this.lstLoadcases.HideSelection = false;
            this.lstLoadcases.Location = new System.Drawing.Point(13, 31);
            this.lstLoadcases.Name = "lstLoadcases";
            this.lstLoadcases.ReorderLineColor = System.Drawing.Color.DarkGray;
            this.lstLoadcases.Size = new System.Drawing.Size(252, 263);
            this.lstLoadcases.TabIndex = 1;
            this.lstLoadcases.UseCompatibleStateImageBehavior = false;
            this.lstLoadcases.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Loadcase";
            this.columnHeader2.Width = 0;
            // 
            // ReorderLoadcases
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(277, 347);
            this.Controls.Add(this.lstLoadcases);
            this.Controls.Add(this.chkCustomOrder);
            this.Controls.Add(btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(245, 386);
            this.Name = "ReorderLoadcases";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Reorder loadcases";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ReorderLoadcases_FormClosing);
            this.Load += new System.EventHandler(this.ReorderLoadcases_Load);
            this.contextStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
