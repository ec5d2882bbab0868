/*
 * Builds one structural analysis from a name and a list of loadcases, and outputs it wrapped with
 * this component's instance GUID and a modification timestamp. Loadcases can arrive as loadcase
 * objects or as text with one name per line. Text is converted, blank names are culled, and names
 * must be unique. A stored LoadcaseOrdering decides the output order: plain input order normally,
 * or the user's custom order from the reorder dialog merged with the current inputs. Two
 * checkboxes and the reorder button are built in CreateAttributes, which must run before the
 * solve, read and write methods use those controls. Write and Read persist the checkbox states and
 * the custom order as loadcase names.
 */
using BIMExport.LPIModelObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using pelrora.CustomControls;
using pelrora.UI;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Grasshopper.GUI;
using Grasshopper;
using pelrora.Goos;
using pelrora.Common;
using pelrora.DataModels;
using pelrora.Parameters;
using pelrora.CustomControls.UndoRedo;

namespace pelrora.Components
{
    public class AnalysisComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Analysis";

        // Controls
        private CustomCheckboxControl m_chkBaseAnalysis;
        /// <summary>
        /// Its value becomes the gravity flag of each GHAnalysis built, and toggling it forces a
        /// new solution.
        /// </summary>
        private CustomCheckboxControl m_chkGravity;
        /// <summary>
        /// It is disabled at the start of every solve and re-enabled only after a solve that
        /// reached its end, so the dialog always works from the last valid loadcases.
        /// </summary>
        private CustomButtonControl m_btnReorder;

        // Control variables
        private LoadcaseOrdering m_lastLoadcaseOrdering;
        /// <summary>
        /// True once the user has chosen a custom order in the dialog. It decides whether
        /// SolveInstance merges the previous ordering with new inputs or rebuilds the ordering in
        /// input order, and whether Write stores the order.
        /// </summary>
        private bool m_customOrderEnabled;
        /// <summary>
        /// Reset in BeforeSolveInstance and set only on the last statement of SolveInstance, so any
        /// early return leaves it false.
        /// </summary>
        private bool m_lastSolutionSuccessful;

        // Last inputs for processing modified flag
        private string m_lastName;
        /// <summary>
        /// Loadcases from the last successful solve, in input order rather than the chosen order.
        /// They are passed to the reorder dialog and compared against new inputs.
        /// </summary>
        private List<LoadcaseGoo> m_lastLoadcases = new List<LoadcaseGoo>();
        /// <summary>
        /// Together with m_lastBaseAnalysis, it lets a checkbox toggle count as a modification even
        /// when the name and loadcases are unchanged.
        /// </summary>
        private bool m_lastGravity;
        private bool m_lastBaseAnalysis;
        /// <summary>
        /// -1 means no timestamp has been issued yet. The modification check treats it as changed,
        /// so the first successful solve always stamps DateTime.Now.Ticks.
        /// </summary>
        private long m_lastModified = -1;

        // Serialization strings
        private readonly string STORED_IS_BASE = "Stored_IsBaseAnalysis";
        private readonly string STORED_HAS_GRAVITY = "Stored_HasGravity";
        private readonly string STORED_CUSTOM_ORDER_ENABLED = "Stored_CustomOrderEnabled";
        /// <summary>
        /// Used both as the chunk name and as the key prefix for each entry; for example, the third
        /// loadcase name is stored under "Stored_LoadcaseOrder_2".
        /// </summary>
        private readonly string STORED_LOADCASE_ORDER = "Stored_LoadcaseOrder";
        /// <summary>
        /// Read uses the stored count to know how many indexed name entries to fetch from the
        /// chunk.
        /// </summary>
        private readonly string STORED_LOADCASE_ORDER_COUNT = "Stored_LoadcaseOrderCount";

        public AnalysisComponent() : base(
            COMPONENT_LONG_NAME, 
            "Analysis", 
            "Define a structural analysis with its loadcases.", 
            "LORVILOR",
            "5.Model")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.analysis;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("618d3db2-2b88-48be-8665-0e9c3efde553"); }
        }

        public override string pdfDestinationName => "nd_analysis";

        /// <summary>
        /// When a canvas is open, the custom control graphics take their scale factor from it
        /// before the base registration runs.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            if (Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
            }

            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // The layout control that holds the checkboxes and button is disposed when the
            // component leaves the document.
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Analysis descriptive name. Must be unique per model.", GH_ParamAccess.item);
            string loadcasesTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "List of loadcases to be associated with the analysis. The input can be plain text for the loadcase name or the output of the dedicated " + LoadcaseComponent.COMPONENT_LONG_NAME + " component.",
                false,
                "Plain text (e.g. Panel)",
                LoadcaseComponent.COMPONENT_LONG_NAME);
            // List access hands the whole set to one SolveInstance call, so uniqueness and
            // ordering apply across all inputs together.
            pManager.AddParameter(new LoadcaseInputParameter(), "Loadcases", "LC", loadcasesTooltip, GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new AnalysisParameter(), "Analysis", "An", "Analysis for a LORVILOR model.", GH_ParamAccess.item);
        }

        protected override void BeforeSolveInstance()
        {
            // Disabling happens before any validation, so a solve that exits on an error leaves
            // the reorder button unusable.
            m_btnReorder.enabled = false;
            m_lastSolutionSuccessful = false;
            base.BeforeSolveInstance();
        }

        protected override void AfterSolveInstance()
        {
            // Only a solve that reached its final statement re-enables the button.
            if (m_lastSolutionSuccessful)
            {
                m_btnReorder.enabled = true;
            }
            base.AfterSolveInstance();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = null;
            List<IGH_Goo> loadcases = new List<IGH_Goo>();
            bool failure = false;

            // If no name is available, the solve ends with no output and no runtime message.
            if (!DA.GetData(0, ref name))
            {
                return;
            }

            if (!DA.GetDataList(1, loadcases))
            {
                return;
            }

            // Check the name is not an empty string and not start with a number
            if (string.IsNullOrWhiteSpace(name) || char.IsNumber(name.First()))
            {
                // For example, "3rd floor" fails because '3' counts as numeric. The failure is
                // flagged instead of returned so that the other checks can still report in the
                // same pass.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Analysis name cannot be an empty string or start with a number.");
                failure = true;
            }

            // Check the name does not have a newline
            if (name.Contains(Environment.NewLine))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Analysis name cannot have multiple lines of text.");
                failure = true;
            }

            // Transform into LoadcaseGoo objects
            List<LoadcaseGoo> loadcaseGooItems = new List<LoadcaseGoo>();
            // Items that are neither LoadcaseGoo nor GH_String match no branch and are dropped
            // without a message.
            foreach (IGH_Goo loadcaseGoo in loadcases)
            {
                // Check its type
                if (loadcaseGoo is LoadcaseGoo lg)
                {
                    // Check the LC goo is valid
                    if (lg == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one of the loadcases specified is invalid.");
                        return;
                    }

                    loadcaseGooItems.Add(lg);
                }
                // String
                else if (loadcaseGoo is GH_String ghStr)
                {
                    // Split per newline
                    string[] separatedLoadcases = ghStr.Value.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    // On Windows, "Dead\r\nLive" gives two loadcases, each created as
                    // LoadcaseType.Linear with null for the last two arguments. RemoveEmptyEntries
                    // drops blank lines between them.
                    loadcaseGooItems.AddRange(separatedLoadcases.Select(l => new LoadcaseGoo(new LPILoadcase(l), LoadcaseType.Linear, null, null)));
                }
            }
            // Cull the loadcases that have a name that's just an empty space
            loadcaseGooItems = loadcaseGooItems.Where(lc => !string.IsNullOrWhiteSpace(lc.Value.name)).ToList();

            // The list is empty here if nothing usable was supplied, for example only whitespace
            // lines.
            if (loadcaseGooItems.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loadcase names cannot be an empty string.");
                failure = true;
            }
            
            // Returning only now lets the name errors and the empty-loadcase error all appear
            // together.
            if (failure)
            {
                return;
            }

            // The list of loadcases given must have unique names
            if (loadcaseGooItems.Count != loadcaseGooItems.Select(lg => lg.Value.name).ToHashSet().Count)
            {
                // The HashSet uses default string equality, so the check is case-sensitive. For
                // example, "Dead", "Live", "Dead" gives a count of 3 against 2 distinct names,
                // which is an error, while "Dead" and "dead" pass.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loadcase names must be unique within an analysis.");
                return;
            }

            // Update LoadcaseOrdering object
            if (m_lastLoadcaseOrdering == null || !m_customOrderEnabled)
            {
                // Without custom order, each solve discards the previous ordering and follows the
                // current input order.
                m_lastLoadcaseOrdering = new LoadcaseOrdering(loadcaseGooItems);
            }
            else
            {
                // We have inputs and reordering, need to merge the two
                m_lastLoadcaseOrdering = LoadcaseOrdering.getCombinedOrdering(m_lastLoadcaseOrdering, loadcaseGooItems);
            }

            // Both checkbox values are read at solve time, so toggling either box changes the next
            // analysis built.
            GHAnalysis analysis = new GHAnalysis(name, m_chkBaseAnalysis.value, m_chkGravity.value);

            // Add the loadcases
            List<LoadcaseGoo> orderedLoadcases = m_lastLoadcaseOrdering.getOrderedLoadcases().ToList();
            // Loadcases are added in the ordering's sequence, which can differ from the input
            // sequence when a custom order is active.
            foreach (LoadcaseGoo lcg in orderedLoadcases)
            {
                analysis.addLoadcase(lcg);
            }

            // Check if the inputs were modified
            if (inputsWereModified())
            {
                // The timestamp advances only on a real change. Repeated solves with identical
                // inputs therefore output goo carrying the same timestamp.
                m_lastModified = DateTime.Now.Ticks;
            }

            // Wrap into goo & output
            AnalysisGoo analysisGoo = new AnalysisGoo(analysis, InstanceGuid, m_lastModified);
            // The output goo carries InstanceGuid, which ties the analysis to this component
            // instance.
            DA.SetData(0, analysisGoo);

            // Store
            m_lastName = name;
            // The stored state is written only after the output is set. A solve that fails
            // validation leaves the previous state in place for the next comparison.
            m_lastLoadcases = loadcaseGooItems;
            m_lastBaseAnalysis = m_chkBaseAnalysis.value;
            m_lastGravity = m_chkGravity.value;

            // Marking success last means AfterSolveInstance re-enables the reorder button only if
            // every earlier step completed.
            m_lastSolutionSuccessful = true;

            // This local function reads the current name and loadcaseGooItems and compares them
            // with the stored fields, so it must run before those fields are overwritten.
            bool inputsWereModified()
            {
                // Always modified
                if (m_lastModified == -1)
                {
                    return true;
                }

                // Name has been modified
                if (!string.Equals(name, m_lastName))
                {
                    return true;
                }

                // Loadcases are different
                if (m_lastLoadcases.Count != loadcaseGooItems.Count)
                {
                    // A changed count is reported before the slower per-item search.
                    return true;
                }

                foreach (LoadcaseGoo newLoadcase in loadcaseGooItems)
                {
                    // A new loadcase matches if any stored one has the same name, type, controlLPI
                    // and gravityFactor. The check ignores order, so swapping two inputs does not
                    // count as a modification; reordering goes through the dialog instead.
                    if (!m_lastLoadcases.Any(l => l.Value.name == newLoadcase.Value.name && l.loadcaseType == newLoadcase.loadcaseType && l.controlLPI == newLoadcase.controlLPI && l.gravityFactor == newLoadcase.gravityFactor))
                    {
                        return true;
                    }
                }

                // Different component options
                if (m_lastBaseAnalysis != m_chkBaseAnalysis.value || m_lastGravity != m_chkGravity.value)
                {
                    // Checkbox changes count as modifications, so toggling a box gives a new
                    // timestamp even with identical loadcases.
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Only the checkbox states, the custom-order flag and the ordered loadcase names are
        /// stored. Types and other loadcase data are not saved.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean(STORED_IS_BASE, m_chkBaseAnalysis.value);
            writer.SetBoolean(STORED_HAS_GRAVITY, m_chkGravity.value);

            // Serialize the loadcase ordering & state
            writer.SetBoolean(STORED_CUSTOM_ORDER_ENABLED, m_customOrderEnabled);
            // The order chunk is written only when custom order is on. Read falls back to input
            // order whenever the chunk is absent.
            if (m_customOrderEnabled)
            {
                GH_IWriter orderChunk = writer.CreateChunk(STORED_LOADCASE_ORDER);
                List<LoadcaseGoo> orderedLoadcases = m_lastLoadcaseOrdering.getOrderedLoadcases().ToList();
                orderChunk.SetInt32(STORED_LOADCASE_ORDER_COUNT, orderedLoadcases.Count);
                for (int i = 0; i < orderedLoadcases.Count; i++)
                {
                    orderChunk.SetString($"{STORED_LOADCASE_ORDER}_{i}", orderedLoadcases[i].Value.name);
                }
            }

            return base.Write(writer);
        }

        /// <summary>
        /// Undo recording on the layout control is paused so that restoring checkbox values from
        /// file does not create undo entries. It is resumed after the try block, whether or not
        /// reading succeeded.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            // Prevent adding to undo stack
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);

            // Deserialize our stuff
            try
            {
                // Each missing key resets its value to false, so files written without these keys
                // load with both boxes unticked and no custom order.
                if (reader.ItemExists(STORED_IS_BASE))
                {
                    m_chkBaseAnalysis.value = reader.GetBoolean(STORED_IS_BASE);
                }
                else
                {
                    m_chkBaseAnalysis.value = false;
                }

                if (reader.ItemExists(STORED_HAS_GRAVITY))
                {
                    m_chkGravity.value = reader.GetBoolean(STORED_HAS_GRAVITY);
                }
                else
                {
                    m_chkGravity.value = false;
                }

                // Custom ordering state
                if (reader.ItemExists(STORED_CUSTOM_ORDER_ENABLED))
                {
                    m_customOrderEnabled = reader.GetBoolean(STORED_CUSTOM_ORDER_ENABLED);
                }
                else
                {
                    m_customOrderEnabled = false;
                }

                // Custom ordering items
                if (reader.ChunkExists(STORED_LOADCASE_ORDER))
                {
                    // The names are read in stored index order, which is the custom order the user
                    // set.
                    List<string> loadcaseOrdering = new List<string>();
                    
                    GH_IReader orderChunk = reader.FindChunk(STORED_LOADCASE_ORDER);
                    int numLoadcases = orderChunk.GetInt32(STORED_LOADCASE_ORDER_COUNT);
                    for (int i = 0; i < numLoadcases; i++)
                    {
                        loadcaseOrdering.Add(orderChunk.GetString($"{STORED_LOADCASE_ORDER}_{i}"));
                    }

                    // Rebuild the ordering if required
                    if (m_customOrderEnabled)
                    {
                        // The ordering is rebuilt from names alone, with each entry Linear and
                        // null for the last two arguments. The next solve merges it with the real
                        // inputs through getCombinedOrdering because custom order is enabled.
                        m_lastLoadcaseOrdering = new LoadcaseOrdering(loadcaseOrdering.Select(name => new LoadcaseGoo(new LPILoadcase(name), LoadcaseType.Linear, null, null)).ToList());
                    }
                }
            }
            catch
            {
            }

            // Add back to undo stack
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);

            // The base class reads its own data after the component's values are restored.
            return base.Read(reader);
        }

        public override void CreateAttributes()
        {
            // The attributes object must exist first, because every control below is added to its
            // layoutControl.
            m_attributes = new CustomControlsAttributes(this);

            // Base analysis
            this.attributes.layoutControl.addRow(2, 4, 1); // Row 0
            // The label and the checkbox share one tooltip object, so hovering over either shows
            // the same text.
            CustomLabelControl lblBaseAnalysis = new CustomLabelControl("lblBase", 70, 20, "Base analysis");
            m_chkBaseAnalysis = new CustomCheckboxControl("chkBaseAnalysis");
            var toolTip = new CustomControlTooltip("Base analysis checkbox", "Enable to set this as the base analysis. Attributes assigned to the base analysis (e.g. materials, sections, etc.) are automatically assigned to all analyses. Only one analysis can be set as base analysis.");
            lblBaseAnalysis.tooltip = toolTip;
            m_chkBaseAnalysis.tooltip = toolTip;
            this.attributes.layoutControl.addControl(0, 0, lblBaseAnalysis, TableLayoutJustify.Left);
            this.attributes.layoutControl.addControl(0, 1, m_chkBaseAnalysis, TableLayoutJustify.Right);
            m_chkBaseAnalysis.value = false;
            // Any checkbox change forces a new solution, which then detects the option change as a
            // modification.
            m_chkBaseAnalysis.ValueChanged += optionChanged;

            // Add gravity
            this.attributes.layoutControl.addRow(2, 4, 1); // Row 1
            CustomLabelControl lblGravity = new CustomLabelControl("lblGravity", 70, 20, "Add gravity");
            m_chkGravity = new CustomCheckboxControl("chkGravity");
            toolTip = new CustomControlTooltip("Add gravity checkbox", "Add gravity to the entire analysis.");
            lblGravity.tooltip = toolTip;
            m_chkGravity.tooltip = toolTip;
            this.attributes.layoutControl.addControl(1, 0, lblGravity, TableLayoutJustify.Left);
            this.attributes.layoutControl.addControl(1, 1, m_chkGravity, TableLayoutJustify.Right);
            // Both checkboxes start unticked. Read overwrites them when a saved file has stored
            // values.
            m_chkGravity.value = false;
            m_chkGravity.ValueChanged += optionChanged;

            // Reorder button
            attributes.layoutControl.addRow(1); // Row 2
            m_btnReorder = new CustomButtonControl("btnReorder", 60, 22);
            m_btnReorder.text = "Reorder loadcases";
            m_btnReorder.fillParent = true;
            m_btnReorder.tooltip = new CustomControlTooltip("Reorder loadcases button", "Set the order of loadcases within the analysis.");
            this.attributes.layoutControl.addControl(2, 0, m_btnReorder, TableLayoutJustify.Center);
            // Clicks open the reorder dialog through reorderClicked.
            m_btnReorder.Clicked += reorderClicked;

            // Restart the undo stack now controls have been added to the control
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        /// <summary>
        /// The dialog receives the current custom flag, ordering and last validated loadcases. On
        /// OK, the component adopts the dialog's ordering and flag.
        /// </summary>
        private void reorderClicked(object sender, GH_CanvasMouseEvent e)
        {
            // Launch UI
            ReorderLoadcases ro = new ReorderLoadcases(m_customOrderEnabled, m_lastLoadcaseOrdering, m_lastLoadcases);
            if (ro.ShowDialog(Instances.DocumentEditor) == DialogResult.OK)
            {
                // The comparison is made before the field is replaced. If only the custom flag
                // changes and the ordering compares equal, the flag is stored but no solve is
                // forced.
                bool updateComponent = !object.Equals(m_lastLoadcaseOrdering, ro.loadcaseOrdering);
                
                // Set new ordering
                m_lastLoadcaseOrdering = ro.loadcaseOrdering;
                m_customOrderEnabled = ro.customOrderEnabled;

                // Only re-run if something changed
                if (updateComponent)
                {
                    this.forceSolution();
                }
            }
        }

        private void optionChanged(object sender, EventArgs e)
        {
            // Both checkboxes share this handler.
            this.forceSolution();
        }
    }
}
