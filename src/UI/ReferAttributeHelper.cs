/*
 * Modeless window that lists the live LORVILOR model's support, loading and section attributes as
 * a tree and copies an attribute's name or type to the clipboard. show allows only one instance at
 * a time: the static field is set on creation and cleared on close, so calls while the window is
 * open do nothing. The tree is filled on Load and on Refresh through getLiveAttributes, which
 * reaches the modeller through dynamic calls. Failures appear as a status message rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Grasshopper;

namespace pelrora.UI
{
    internal class ReferAttributeHelper : Form
    {
        private const string DEFAULT_FORM_TITLE = "Attributes in";
        /// <summary>
        /// Named separately because only loading attributes carry a sub-type.
        /// </summary>
        private const string LOADING = "LOADING";
        // The attribute types listed (as recognised by LORVILOR).
        private static readonly string[] ATTRIBUTE_TYPES = new string[] { "STRUCTURAL SUPPORT", LOADING, "SECTION" };
        /// <summary>
        /// Holds the single open window and is null whenever none is shown.
        /// </summary>
        private static ReferAttributeHelper instance = null;

        internal static void show(dynamic modeller)
        {
            if (instance == null)
            {
                instance = new ReferAttributeHelper(modeller);
                // Show returns immediately, unlike ShowDialog, and the Grasshopper editor becomes
                // the owner window.
                instance.Show(Instances.DocumentEditor);
            }
        }

        private dynamic m_modeller;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TreeView treeAttributes;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Button btnCopyName;
        private System.Windows.Forms.Button btnCopyType;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ContextMenuStrip contextStrip1;
        private System.Windows.Forms.ToolStripMenuItem copyNameToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyTypeToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel lblStatus;

        private ReferAttributeHelper(object modeller)
        {
            InitializeComponent();

            m_modeller = modeller;

            // Used to select tree node after right clicking it
            treeAttributes.NodeMouseClick +=
                delegate (object sender, TreeNodeMouseClickEventArgs args)
                {
                    // Only the right button reassigns the selection, so the context menu's copy
                    // acts on the clicked node.
                    if (args.Button == MouseButtons.Right)
                    {
                        treeAttributes.SelectedNode = args.Node;
                    }
                };
        }

        /// <summary>
        /// Gets the attributes of the live model: type -> list of {name, sub-type (loading only, else null)}.
        /// </summary>
        internal static Dictionary<string, List<string[]>> getLiveAttributes(dynamic modeller)
        {
            var attributes = new Dictionary<string, List<string[]>>();
            dynamic db = modeller.db();

            foreach (string type in ATTRIBUTE_TYPES)
            {
                var list = new List<string[]>();
                // Each attribute becomes a {name, sub-type} pair, for example {name, null} for a
                // section. Any failure propagates to the caller.
                foreach (dynamic att in (object[])db.getAttributes(type))
                {
                    string subType = type == LOADING ? (string)att.getSubType() : null;
                    list.Add(new string[] { (string)att.getName(), subType });
                }
                attributes.Add(type, list);
            }

            return attributes;
        }

        /// <summary>
        /// Gets the live model filename.
        /// </summary>
        /// <returns>The file name of the live model. null if it could not be obtained</returns>
        private string getLiveModelName()
        {
            try
            {
                // Any failure yields null, and the title then falls back to "live model".
                return System.IO.Path.GetFileName(m_modeller.db().getDBFilename());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Called to refresh the tree view data from the live model.
        /// </summary>
        private void resetTreeView()
        {
            treeAttributes.Nodes.Clear();

            string liveModelName = getLiveModelName();
            Text = !string.IsNullOrEmpty(liveModelName) ? $"{DEFAULT_FORM_TITLE} {liveModelName}" : $"{DEFAULT_FORM_TITLE} live model";

            try
            {
                // The cast to object makes this a statically bound call instead of one dispatched
                // dynamically.
                foreach (var attributeType in getLiveAttributes((object)m_modeller))
                {
                    TreeNode typeNode = new TreeNode(attributeType.Key);
                    foreach (string[] att in attributeType.Value)
                    {
                        // Loading nodes show "name (sub-type)", but the Tag keeps only the name,
                        // which is what Copy name places on the clipboard.
                        string text = att[1] == null ? att[0] : $"{att[0]} ({att[1]})";
                        typeNode.Nodes.Add(new TreeNode(text) { Tag = att[0], ContextMenuStrip = contextStrip1 });
                    }
                    treeAttributes.Nodes.Add(typeNode);
                }
                treeAttributes.ExpandAll();

                lblStatus.Text = $"Loaded attributes from the live model ({liveModelName}).";
            }
            catch
            {
                lblStatus.Text = "Failed to connect to a running instance of LORVILOR.";
            }
        }

        private void copySelected(bool copyType)
        {
            TreeNode node = treeAttributes.SelectedNode;
            // Level 0 nodes are the attribute types, so only their children count as attributes,
            // and for a child the type is its parent's text.
            if (node == null || node.Level < 1)
            {
                lblStatus.Text = "No attribute selected";
            }
            else
            {
                string text = copyType ? node.Parent.Text : (string)node.Tag;
                Clipboard.SetText(text);
                lblStatus.Text = $"Copied \"{text}\" to clipboard";
            }
        }

        private void ReferAttributeHelper_Load(object sender, EventArgs e)
        {
            resetTreeView();
        }

        private void ReferAttributeHelper_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clearing the field lets the next show call open a fresh window.
            instance = null;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            resetTreeView();
        }

        private void btnCopyName_Click(object sender, EventArgs e)
        {
            copySelected(false);
        }

        private void btnCopyType_Click(object sender, EventArgs e)
        {
            copySelected(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the tree with a row of refresh, copy and close buttons and a status strip below
        /// it. The context menu items reuse the copy button click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.treeAttributes = new System.Windows.Forms.TreeView();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.btnCopyName = new System.Windows.Forms.Button();
            this.btnCopyType = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.contextStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.contextStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeAttributes
            // 
            this.treeAttributes.HideSelection = false;
            this.treeAttributes.Location = new System.Drawing.Point(12, 12);
            this.treeAttributes.Name = "treeAttributes";
            this.treeAttributes.Size = new System.Drawing.Size(420, 314);
            this.treeAttributes.TabIndex = 0;
            // 
            // btnRefresh
            // 
            this.btnRefresh.BackgroundImage = global::pelrora.Properties.Resources.refresh;
            this.btnRefresh.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnRefresh.Location = new System.Drawing.Point(12, 337);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(32, 32);
            this.btnRefresh.TabIndex = 1;
            this.toolTip1.SetToolTip(this.btnRefresh, "Refresh the attributes from the live model.");
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // btnCopyName
            // 
            this.btnCopyName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F);
            this.btnCopyName.Location = new System.Drawing.Point(120, 336);
            this.btnCopyName.Name = "btnCopyName";
            this.btnCopyName.Size = new System.Drawing.Size(100, 35);
            this.btnCopyName.TabIndex = 2;
            this.btnCopyName.Text = "Copy name";
            this.toolTip1.SetToolTip(this.btnCopyName, "Copies the name of the selected attribute to the clipboard.");
            this.btnCopyName.UseVisualStyleBackColor = true;
            this.btnCopyName.Click += new System.EventHandler(this.btnCopyName_Click);
            // 
            // btnCopyType
            // 
            this.btnCopyType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F);
            this.btnCopyType.Location = new System.Drawing.Point(226, 336);
            this.btnCopyType.Name = "btnCopyType";
            this.btnCopyType.Size = new System.Drawing.Size(100, 35);
            this.btnCopyType.TabIndex = 3;
            this.btnCopyType.Text = "Copy type";
            this.toolTip1.SetToolTip(this.btnCopyType, "Copies the type of the selected attribute to the clipboard.");
            this.btnCopyType.UseVisualStyleBackColor = true;
            this.btnCopyType.Click += new System.EventHandler(this.btnCopyType_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F);
            this.btnCancel.Location = new System.Drawing.Point(332, 336);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 35);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Close";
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
            this.copyNameToolStripMenuItem.Click += new System.EventHandler(this.btnCopyName_Click);
            // 
            // copyTypeToolStripMenuItem
            // 
            this.copyTypeToolStripMenuItem.Name = "copyTypeToolStripMenuItem";
            this.copyTypeToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this.copyTypeToolStripMenuItem.Text = "Copy type";
            this.copyTypeToolStripMenuItem.Click += new System.EventHandler(this.btnCopyType_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus});
            this.statusStrip1.Location = new System.Drawing.Point(0, 377);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(444, 22);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 5;
            // 
            // lblStatus
            // 
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(0, 17);
            // 
            // ReferAttributeHelper
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(444, 399);
            this.Controls.Add(this.treeAttributes);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.btnCopyName);
            this.Controls.Add(this.btnCopyType);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.statusStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = global::pelrora.Properties.Resources.refer_attribute1;
            this.MaximizeBox = false;
            this.Name = "ReferAttributeHelper";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Attributes in live model";
            this.Load += new System.EventHandler(this.ReferAttributeHelper_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ReferAttributeHelper_FormClosed);
            this.contextStrip1.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
