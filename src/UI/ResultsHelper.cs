/*
 * Shows a single modeless window listing the analyses, loadcases and post-processing loadsets of
 * the model held by a late-bound modeller object, and the results entities and components of
 * whichever loadcase is picked. Refreshing queries the modeller for analyses and post-processing
 * loadsets and fills the left tree through updateTreeView. Selecting a loadcase node there queries
 * that loadcase's entities and components and fills the right tree through the same method. The
 * copy buttons and the context menu put the selected entity or component text on the clipboard.
 * One static field keeps the open instance, and closing the form clears it so a later call can
 * open a new window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using LPILoadsetType = pelrora.Results.Common.LPILoadsetType;
using LPI = pelrora.LiveUpdate.LPIHelpers;
using Grasshopper;
using Microsoft.CSharp.RuntimeBinder;
using BIMExport;

namespace pelrora.UI
{
    public class ResultsHelper : Form
    {
        /// <summary>
        /// Prefix of the window title; the constructor appends the model file name, or "live model"
        /// when no name can be read.
        /// </summary>
        private const string DEFAULT_FORM_TITLE = "Entities/components in";
        /// <summary>
        /// Holds the open window, or null. It is set only by show and cleared only by the
        /// FormClosed handler, so at most one window exists at a time.
        /// </summary>
        private static ResultsHelper instance = null;

        internal static void show(dynamic modeller)
        {
            // When a window is already open, the call does nothing; it neither refreshes nor
            // activates the existing window.
            if (instance == null)
            {
                instance = new ResultsHelper(modeller);
                instance.Show(Instances.DocumentEditor);
            }
        }

        /// <summary>
        /// Every call on this object is late-bound, so a missing member or a failing modeller shows
        /// up as a runtime exception. The try/catch blocks in the data-loading methods turn those
        /// exceptions into a status message.
        /// </summary>
        private dynamic m_modeller;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TreeView treeLoadcases;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Button btnCopyEntity;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ContextMenuStrip contextStrip1;
        private System.Windows.Forms.ToolStripMenuItem copyEntityToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyComponentToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel lblStatus;
        private System.Windows.Forms.TreeView treeComponents;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;

        /// <summary>
        /// Checks if this window is currently open.
        /// </summary>
        public static bool isShowing
        {
            get
            {
                // True from show until the window's FormClosed event.
                return instance != null;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        private ResultsHelper(object modeller)
        {
            InitializeComponent();

            m_modeller = modeller;

            // Set the title to show the live model name if it is available.
            string liveModelName = getLiveModelName();
            // Example: if getDBFilename returns "models\beam.mdl", GetFileName gives "beam.mdl"
            // and the title becomes "Entities/components in beam.mdl".
            Text = !string.IsNullOrEmpty(liveModelName) ? $"{DEFAULT_FORM_TITLE} {liveModelName}" : $"{DEFAULT_FORM_TITLE} live model";

            // Parent our window to the current Grasshopper window if it is visible.
            if (Instances.DocumentEditor != null)
            {
                // Ties this form's window to the Grasshopper editor's window handle, so TopMost is
                // left off here. Without an editor, TopMost is set instead so the form stays
                // visible.
                SetWindowLong(Handle, -8, Instances.DocumentEditor.Handle);
                TopMost = false;
            }
            else
            {
                TopMost = true;
            }

            // Used to select tree node after right clicking it
            treeLoadcases.NodeMouseClick +=
                delegate (object sender, TreeNodeMouseClickEventArgs args)
                {
                    // A right click does not select a node by default. Selecting it here makes the
                    // context menu's copy actions work on the clicked node rather than on the
                    // previous selection.
                    if (args.Button == MouseButtons.Right)
                    {
                        treeLoadcases.SelectedNode = args.Node;
                    }
                };

            treeComponents.NodeMouseClick +=
                delegate (object sender, TreeNodeMouseClickEventArgs args)
                {
                    if (args.Button == MouseButtons.Right)
                    {
                        treeComponents.SelectedNode = args.Node;
                    }
                };

            // Show everything.
            resetTreeViews();
        }

        /// <summary>
        /// Returns one entry per results entity, mapped to its component names. Each name is
        /// wrapped in a one-element array so that updateTreeView, which expects that shape, builds
        /// only entity and component levels. If any call throws, the status reports the failure and
        /// whatever entries were already added are still returned.
        /// </summary>
        private Dictionary<string, List<string[]>> getLiveEntitiesComponents(string loadcase)
        {
            Dictionary<string, List<string[]>> entities = new Dictionary<string, List<string[]>>();

            try
            {
                // The active loadset must be set on this context before entity and component names
                // are read from it.
                dynamic resultsContext = m_modeller.newResultsContext(null);

                // Set the loadset to the selected loadset
                dynamic loadset = m_modeller.db().getLoadset(loadcase);
                // Loadsets that need associated values are activated with "Displacement" and "All"
                // as the associated-value arguments; others are activated directly.
                if (loadset.needsAssociatedValues())
                {
                    resultsContext.setActiveLoadsetAssocVal("Displacement", "All", loadset);
                }
                else
                {
                    resultsContext.setActiveLoadset(loadset);
                }

                // Show the entities in the layout table
                dynamic layoutTable = resultsContext.getShowResultsSet();
                // All model objects are added to the shown-results set before the entity names are
                // queried.
                layoutTable.Add(m_modeller.db().getObjects("all"));

                // Build treeview up from LPI data.
                foreach (string entity in (object[])resultsContext.getResultsEntityNames())
                {
                    // An entity named "None" is left out of the tree.
                    if (!string.Equals(entity, "None"))
                    {
                        object[] componentNames = (object[])resultsContext.getResultsComponentNames(entity);
                        entities.Add(entity, componentNames.Cast<string>().Select((string c) => new string[] { c }).ToList());
                    }
                }

                // Update label.
                string liveFileName = getLiveModelName();
                lblStatus.Text = $"Loaded entities/components for {loadcase} from the live model ({liveFileName}).";
            }
            catch
            {
                lblStatus.Text = "Failed to connect to a running instance of LORVILOR.";
            }

            return entities;
        }

        /// <summary>
        /// Gets the live model filename.
        /// </summary>
        /// <returns>The file name of the live model. null if it could not be obtained</returns>
        private string getLiveModelName()
        {
            try
            {
                // Any failure, including a missing database, gives null, which callers show as an
                // empty name in the status text.
                return System.IO.Path.GetFileName(m_modeller.db().getDBFilename());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the tree from scratch. Each key becomes a top-level node. Each string array
        /// becomes a child whose first element is its text, and any further elements become
        /// grandchildren. For example, {"A1": [["1 LC1", "2 R2"]]} gives A1 &gt; 1 LC1 &gt; 2 R2.
        /// Nodes made from array elements or post-processing names get Tag true, which
        /// treeLoadcases_AfterSelect uses to tell loadable nodes from grouping nodes. The optional
        /// post-processing data is added under a separate "Post processing" node.
        /// </summary>
        private void updateTreeView(TreeView treeView, Dictionary<string, List<string[]>> data, bool expand, bool enableContext,
            Dictionary<string, List<string>> postProcessingData = null)
        {
            // Remove all the existing nodes
            treeView.Nodes.Clear();

            // Check if the count of entities is zero.
            if (data.Count == 0)
            {
                // An empty result shows a single untagged "None" node. The early return also skips
                // the post-processing branch, so those loadsets are not shown when no analyses
                // were found.
                treeView.Nodes.Add("None");
                return;
            }

            // Add back in all the retrieved nodes
            foreach (string resultsEntity in data.Keys)
            {
                TreeNode entityNode = new TreeNode(resultsEntity);
                // When enabled, this one context menu is shared by every tagged node; key nodes
                // never get it.
                ContextMenuStrip sharedContextStrip = enableContext ? contextStrip1 : null;

                // Add the results components to the entity node.
                foreach (string[] resultsComponents in data[resultsEntity])
                {
                    TreeNode componentNode = new TreeNode(resultsComponents[0]) { ContextMenuStrip = sharedContextStrip, Tag = true };

                    // Check if the component node has associated values - Append them
                    if (resultsComponents.Length > 1)
                    {
                        componentNode.Nodes.AddRange(
                            resultsComponents
                            .Skip(1)
                            .Select((string n) => new TreeNode(n) { ContextMenuStrip = sharedContextStrip, Tag = true })
                            .ToArray());
                    }

                    entityNode.Nodes.Add(componentNode);
                }
                treeView.Nodes.Add(entityNode);
            }

            // Check if post-processing loadsets were selected
            if (postProcessingData != null)
            {
                // An empty dictionary adds no "Post processing" node.
                if (postProcessingData.Keys.Count > 0)
                {
                    // Add all the post-processing loadsets to the treeview
                    TreeNode postProcessingNode = new TreeNode("Post processing");

                    // Add the results components to the entity node.
                    foreach (string loadsetType in postProcessingData.Keys)
                    {
                        TreeNode loadsetTypeNode = new TreeNode(loadsetType);
                        ContextMenuStrip sharedContextStrip = enableContext ? contextStrip1 : null;

                        loadsetTypeNode.Nodes.AddRange(
                            postProcessingData[loadsetType]
                            .Select((string n) => new TreeNode(n) { ContextMenuStrip = sharedContextStrip, Tag = true})
                            .ToArray());

                        postProcessingNode.Nodes.Add(loadsetTypeNode);
                    }

                    treeView.Nodes.Add(postProcessingNode);
                }
            }

            // Expand all nodes if required.
            if (expand)
            {
                treeView.ExpandAll();
            }
        }

        private void ResultsHelper_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clearing the static instance lets show open a fresh window next time.
            instance = null;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            resetTreeViews();
        }

        /// <summary>
        /// Called to refresh the tree view data from the live model.
        /// </summary>
        private void resetTreeViews()
        {
            // Only clear on refresh
            treeLoadcases.Nodes.Clear();
            // The components tree stays empty until a loadcase is selected again.
            treeComponents.Nodes.Clear();

            var loadcases = getLiveAnalysesLoadcases();
            var postProcessing = getLivePostProcessingLoadsets();

            // The loadcases tree is always fully expanded and has no context menu. The status
            // label shows the post-processing query's message, because that query runs last and
            // overwrites the message from the analyses query.
            updateTreeView(treeLoadcases, loadcases, true, false, postProcessing);
        }

        /// <summary>
        /// Gets the currently open loadcases/analyses from a live model.
        /// </summary>
        /// <returns>A dictionary of the current analyses and their loadcases</returns>
        private Dictionary<string, List<string[]>> getLiveAnalysesLoadcases()
        {
            // Maps each analysis name to one array per loadcase. Element 0 is the loadcase's own
            // ID, name and description; any results loadcases after the first follow it. An
            // analysis with no loadcases gets no key. On an exception, the partly filled
            // dictionary is returned.
            var loadcases = new Dictionary<string, List<string[]>>();

            try
            {
                foreach (dynamic a in (object[])m_modeller.db().getAnalyses())
                {
                    string aName = a.getName();

                    foreach (dynamic lc in (object[])LPI.getLoadcasesInAnalysis(m_modeller.db(), aName))
                    {
                        // Get the next loadcase
                        List<string> currentLC = new List<string>();
                        currentLC.Add(lc.getIDAndNameAndDescription());

                        // Merge the two lists
                        object[] resultsLoadcases = (object[])lc.getResultsLoadcases();
                        if (resultsLoadcases.Length > 1)
                        {
                            // The first results loadcase is skipped; only entries from index 1 on
                            // are appended.
                            currentLC.AddRange(resultsLoadcases.Skip(1).Select((l) => ((dynamic)l).getIDAndNameAndDescription()).Cast<string>());
                        }

                        // Add to dictionary
                        if (!loadcases.ContainsKey(aName))
                        {
                            loadcases.Add(aName, new List<string[]>());
                        }

                        // Add the current loadset to the relevant analysis
                        loadcases[aName].Add(currentLC.ToArray());
                    }
                }


                // Update label.
                string liveFileName = getLiveModelName();
                lblStatus.Text = $"Loaded analyses/loadcases from the live model ({liveFileName}).";
            }
            catch
            {
                lblStatus.Text = "Failed to connect to a running instance of LORVILOR.";
            }

            return loadcases;
        }

        /// <summary>
        /// Gets any post-processing loadsets from a live model.
        /// </summary>
        /// <returns>A dictionary of the post-processing loadsets in the Live model</returns>
        private Dictionary<string, List<string>> getLivePostProcessingLoadsets()
        {
            var result = new Dictionary<string, List<string>>();

            try
            {
                // Loop over each loadset in the live model
                foreach (dynamic l in (object[])m_modeller.db().getLoadsets("all"))
                {
                    // Check the type of the loadset
                    int typecode = (int)l.getTypeCode();
                    // Only loadsets with a type code above 1 are collected. They are grouped by
                    // the description of that code read as an LPILoadsetType.
                    if (typecode > 1)
                    {
                        // Add to the new dictionary
                        string postLoadsetType = GlobalHelpers.getDescription((LPILoadsetType)typecode);
                        // The same ID, name and description string is later passed back to
                        // getLoadset when the node is selected.
                        string loadsetDescriptions = l.getIDAndNameAndDescription();
                        if (!result.ContainsKey(postLoadsetType))
                        {
                            result.Add(postLoadsetType, new List<string>());
                        }
                        result[postLoadsetType].Add(loadsetDescriptions);

                    }
                }

                // Update label.
                string liveFileName = getLiveModelName();
                lblStatus.Text = $"Loaded analyses/loadcases from the live model ({liveFileName}).";
            }
            catch
            {
                lblStatus.Text = "Failed to connect to a running instance of LORVILOR.";
            }

            return result;
        }

        private void btnCopyEntity_Click(object sender, EventArgs e)
        {
            copySelectedEntity();
        }

        private void copySelectedEntity()
        {
            if (treeComponents.SelectedNode == null)
            {
                lblStatus.Text = "No node selected";
            }
            else
            {
                string selectedEntity;
                // With the data built by getLiveEntitiesComponents, level 0 is an entity and level
                // 1 is one of its components, so a component selection copies its owning entity.
                switch (treeComponents.SelectedNode.Level)
                {
                    case 0:
                        // Already on to the entity - just copy the node text
                        selectedEntity = treeComponents.SelectedNode.Text;
                        break;
                    case 1:
                        // Copy the parent node text instead
                        selectedEntity = treeComponents.SelectedNode.Parent.Text;
                        break;
                    default:
                        throw new Exception("Unexpected node level.");
                }

                // Copy to the clipboard
                Clipboard.SetText(selectedEntity);
                lblStatus.Text = $"Copied \"{selectedEntity}\" to clipboard";
            }
        }

        private void copySelectedComponent()
        {
            // An entity node sits at level 0 and is treated the same as no selection, so only
            // component text is copied.
            if (treeComponents.SelectedNode == null || treeComponents.SelectedNode.Level < 1)
            {
                lblStatus.Text = "No node selected";
            }
            else
            {
                Clipboard.SetText(treeComponents.SelectedNode.Text);
                lblStatus.Text = $"Copied \"{treeComponents.SelectedNode.Text}\" to clipboard";
            }
        }

        private void btnCopyComponent_Click(object sender, EventArgs e)
        {
            copySelectedComponent();
        }

        private void copyEntityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            copySelectedEntity();
        }

        private void copyComponentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            copySelectedComponent();
        }

        private void treeLoadcases_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Only nodes tagged true are loadcases or loadsets. Analysis and post-processing
            // grouping nodes have no tag and do not trigger a query. The node's text is used as
            // the loadset identifier.
            if (e.Node.Tag is bool isLoadcase && isLoadcase)
            {
                // Get entities/components of loadcase and add to the components tree
                var entitiesComponents = getLiveEntitiesComponents(e.Node.Text);
                // The components tree is left collapsed, and its nodes get the copy context menu.
                updateTreeView(treeComponents, entitiesComponents, false, true);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The container owns the tooltip and the context menu strip, so disposing it releases
            // both.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed-size layout and wires every event handler. The copy-component button is
        /// a local variable, so it can only be reached through Controls. The context menu is not
        /// attached to either tree here; updateTreeView assigns it to individual nodes.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResultsHelper));
            this.treeLoadcases = new System.Windows.Forms.TreeView();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.btnCopyEntity = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.contextStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyEntityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyComponentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.treeComponents = new System.Windows.Forms.TreeView();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.Button btnCopyComp = new System.Windows.Forms.Button();
            this.contextStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCopyComp
            // 
            btnCopyComp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            btnCopyComp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F);
            btnCopyComp.Location = new System.Drawing.Point(316, 351);
            btnCopyComp.Name = "btnCopyComp";
            btnCopyComp.Size = new System.Drawing.Size(116, 35);
            btnCopyComp.TabIndex = 4;
            btnCopyComp.Text = "Copy component";
            this.toolTip1.SetToolTip(btnCopyComp, "Copies the selected component to the clipboard.");
            btnCopyComp.UseVisualStyleBackColor = true;
            btnCopyComp.Click += new System.EventHandler(this.btnCopyComponent_Click);
            // 
            // treeLoadcases
            // 
            this.treeLoadcases.HideSelection = false;
            this.treeLoadcases.Location = new System.Drawing.Point(12, 25);
            this.treeLoadcases.Name = "treeLoadcases";
            this.treeLoadcases.Size = new System.Drawing.Size(200, 314);
            this.treeLoadcases.TabIndex = 0;
            this.treeLoadcases.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeLoadcases_AfterSelect);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F);
            this.btnCancel.Location = new System.Drawing.Point(438, 351);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 35);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Close";
            this.toolTip1.SetToolTip(this.btnCancel, "Closes the dialog.");
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRefresh.BackgroundImage = global::pelrora.Properties.Resources.refresh;
            this.btnRefresh.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnRefresh.Location = new System.Drawing.Point(12, 352);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(32, 32);
            this.btnRefresh.TabIndex = 2;
            this.toolTip1.SetToolTip(this.btnRefresh, "Refresh the loadcase and component data from the live model.");
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // btnCopyEntity
            // 
            this.btnCopyEntity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCopyEntity.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F);
            this.btnCopyEntity.Location = new System.Drawing.Point(210, 351);
            this.btnCopyEntity.Name = "btnCopyEntity";
            this.btnCopyEntity.Size = new System.Drawing.Size(100, 35);
            this.btnCopyEntity.TabIndex = 3;
            this.btnCopyEntity.Text = "Copy entity";
            this.toolTip1.SetToolTip(this.btnCopyEntity, "Copies the selected entity to the clipboard.");
            this.btnCopyEntity.UseVisualStyleBackColor = true;
            this.btnCopyEntity.Click += new System.EventHandler(this.btnCopyEntity_Click);
            // 
            // contextStrip1
            // 
            this.contextStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyEntityToolStripMenuItem,
            this.copyComponentToolStripMenuItem});
            this.contextStrip1.Name = "contextMenuStrip1";
            this.contextStrip1.Size = new System.Drawing.Size(168, 48);
            // 
            // copyEntityToolStripMenuItem
            // 
            this.copyEntityToolStripMenuItem.Name = "copyEntityToolStripMenuItem";
            this.copyEntityToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.copyEntityToolStripMenuItem.Text = "Copy entity";
            this.copyEntityToolStripMenuItem.Click += new System.EventHandler(this.copyEntityToolStripMenuItem_Click);
            // 
            // copyComponentToolStripMenuItem
            // 
            this.copyComponentToolStripMenuItem.Name = "copyComponentToolStripMenuItem";
            this.copyComponentToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.copyComponentToolStripMenuItem.Text = "Copy component";
            this.copyComponentToolStripMenuItem.Click += new System.EventHandler(this.copyComponentToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus});
            this.statusStrip1.Location = new System.Drawing.Point(0, 392);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(550, 22);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 6;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // lblStatus
            // 
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(0, 17);
            // 
            // treeComponents
            // 
            this.treeComponents.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.treeComponents.HideSelection = false;
            this.treeComponents.Location = new System.Drawing.Point(241, 25);
            this.treeComponents.Name = "treeComponents";
            this.treeComponents.Size = new System.Drawing.Size(297, 314);
            this.treeComponents.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(86, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Select loadcase:";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(238, 5);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(152, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Available entities/components:";
            // 
            // ResultsHelper
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(550, 414);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.treeComponents);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.treeLoadcases);
            this.Controls.Add(btnCopyComp);
            this.Controls.Add(this.btnCopyEntity);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ResultsHelper";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Entities/components in live model";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ResultsHelper_FormClosed);
            this.contextStrip1.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
