/*
 * Queries a live-linked structural model over COM for mesh results at chosen nodes or elements,
 * for one loadcase, one entity and a list of components, and returns them as Grasshopper data
 * trees plus a text table. The results location comes from a dropdown drawn on the component's
 * custom attributes. The dropdown index is saved and restored with the document, and changing it
 * forces a new solution. SolveInstance reads the inputs, checks the COM connection, and shows a
 * progress window whose cancel button reaches the running extractor. It then runs a nodal or
 * internal extractor for that location and fills the outputs. After each successful run it
 * snapshots node or element coordinates and warns when ids shared with the previous run have
 * moved; a separate helper button waits for one initialized modeller instance before opening a
 * dialog.
 */
using BIMExport;
using BIMExport.Common;
using BIMExport.Logging;
using BIMExport.UndoRedo;
using BIMExport.UI;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Results;
using pelrora.UI;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Runtime.InteropServices;
using BIMExport.ModellerLink;
using pelrora.Common;
using GH_IO.Serialization;
using Microsoft.CSharp.RuntimeBinder;
using static pelrora.Results.Common;

namespace pelrora.Components
{
    public class MeshResultsComponent : LorvilorComponent 
    {
        #region Properties & Variables
        public static readonly string COMPONENT_LONG_NAME = "Mesh results";
        public static readonly string HELPER_BUTTON_TITLE = "Show components";
        /// <summary>
        /// Key under which Write stores the dropdown's selected index and from which Read restores
        /// it.
        /// </summary>
        private const string STORED_LOCATION = "Stored_Location";

        /// <summary>
        /// Created in CreateAttributes and read by SolveInstance, Write and Read, so attributes
        /// must exist before any of those run; its selectedIndex is cast straight to
        /// ResultsLocation.
        /// </summary>
        private CustomDropdownListControl m_locationList;
        
        /// <summary>
        /// Set by progressWindowCancelled while helperClicked is polling for modeller instances;
        /// the polling loop reads it once per pass and resets it to false before aborting.
        /// </summary>
        private bool m_connectionCancelled = false;
        /// <summary>
        /// Location and coordinate snapshot of the last successful solve; both stay unset until one
        /// succeeds, and the snapshot is compared with the next one only when the location is
        /// unchanged.
        /// </summary>
        private ResultsLocation m_lastResultsLocation;
        private MeshResultsInfoCache m_lastResultsInfoCache;

        /// <summary>
        /// Extractor of the solve in progress, assigned before getResults blocks so the cancel
        /// handler can reach it; it is not cleared afterwards.
        /// </summary>
        private IResultsExtractor m_runningExtractor = null;

        #endregion


        #region Constructor
        public MeshResultsComponent() : base(
            COMPONENT_LONG_NAME,
            "MshRes",
            "Enables getting results for the specified mesh nodes/elements from a linked LORVILOR model.",
            "LORVILOR",
            "6.Results"
            )
        {
        }
        #endregion

        #region Override Methods
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.mesh_results;
        public override Guid ComponentGuid => new Guid("029d2e27-8fdc-4946-b3ec-bc0c18dc1b12");
        public override string pdfDestinationName => "nd_mesh_results";

        public override void AddedToDocument(GH_Document document)
        {
            if (Grasshopper.Instances.ActiveCanvas != null)
            {
                // The scale factor is initialised only when a canvas is active.
                CustomControlGraphics.initScaleFactor(Grasshopper.Instances.ActiveCanvas);
            }
            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Releases the layout control that CreateAttributes built for the dropdown, label and
            // button.
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        /// <summary>
        /// SolveInstance reads these inputs by index 0 to 7, so their order here must match the
        /// indices used there.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            string linkedModelInputParamDescription = ComponentTooltips.buildInputParameterTooltipDescription(
                "LORVILOR model connected with a live link to this script.", false,
                LinkComponent.COMPONENT_LONG_NAME, SolveComponent.COMPONENT_LONG_NAME
                );
            pManager.AddParameter(new LinkedLorvilorInstanceParameter(), "Linked model", "LnkMdl", linkedModelInputParamDescription, GH_ParamAccess.item);
            pManager.AddIntegerParameter("Element ids", "E ids", "Element ids to get results for. The specified element ids must exist in the linked LORVILOR model.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Node ids", "N ids", "Node ids to get results for. The specified node ids must exist in the linked LORVILOR model.", GH_ParamAccess.list);
            string loadcaseInputParamDescription = ComponentTooltips.buildInputParameterTooltipDescription(
                "Loadcase to get results for. For envelopes/smart combinations, the full loadcase name including Min/Max must be defined.", false,
                "Plain text (e.g. Panel)", LoadcaseComponent.COMPONENT_LONG_NAME
                );
            pManager.AddParameter(new LoadcaseInputParameter(), "Loadcase", "LC", loadcaseInputParamDescription, GH_ParamAccess.item);
            pManager.AddTextParameter("Entity", "Ent", "Results entity to query (for example \"Displacement\", \"Reaction\", \"Force/Moment - Thick 3D Beam\" etc).", GH_ParamAccess.item);
            pManager.AddTextParameter("Components", "Comp", "Results component to query for the specified entity (for example \"DX\"/\"DY\"/\"DZ\", \"FX\"/\"FY\"/\"FZ\" etc).", GH_ParamAccess.list);
            pManager.AddTextParameter("Primary entity", "PrEnt", "Primary entity for envelopes/smart combinations. If both primary entity/component are left empty, max/min for each component individually will be assumed.", GH_ParamAccess.item);
            pManager.AddTextParameter("Primary component", "PrComp", "Primary component for envelopes/smart combinations. If both primary entity/component are left empty, max/min for each component individually will be assumed.", GH_ParamAccess.item);

            // Element ids, node ids, primary entity and primary component may be left unconnected;
            // SolveInstance still demands at least one id list.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // SolveInstance writes outputs by index 0 to 5 in this same order; the first five are
            // trees and the table is a single item.
            pManager.AddIntegerParameter("Element ids", "E ids", "Element ids as a data tree with 3 paths {a;b;c}. The paths correspond to the results output.", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Node ids", "N ids", "Node ids as a data tree with 3 paths {a;b;c}. The paths correspond to the results output.", GH_ParamAccess.tree);
            pManager.AddTextParameter("Loadcases", "LC", "Loadcases as a data tree with 3 paths {a;b;c}. The paths correspond to the results output.", GH_ParamAccess.tree);
            pManager.AddTextParameter("Components", "Comp", "Results components as a data tree with 3 paths {a;b;c}. The paths correspond to the results output.", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Results", "Res", "Results as a data tree with 3 paths {a;b;c}. Path a is the results component index, b is the element/node id index and c is the component's iteration index (i.e. when multiple inputs are connected to parameters that expect one e.g Loadcase).", GH_ParamAccess.tree);
            pManager.AddTextParameter("Table", "Tab", "Results in readable tabular form.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Reads the inputs, picks the loadcase name, runs the extractor matching the dropdown
        /// location, and sets outputs only when the extractor reports success. Messages from the
        /// extractor are forwarded as runtime messages either way, and the progress window is
        /// always closed in the finally block.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            LinkedLorvilorInstanceGoo linkedLorvilorInstanceGoo = null;
            List<int> elementIds = new List<int>();
            List<int> nodeIds = new List<int>();
            IGH_Goo loadcaseGoo = null;
            string entity = null;
            List<string> components = new List<string>();
            // The dropdown index maps directly to a ResultsLocation value by cast.
            ResultsLocation location = (ResultsLocation)m_locationList.selectedIndex;
            string primaryEntity = null;
            string primaryComponent = null;


            // Without a linked model nothing else is read, and the component only warns.
            if (!DA.GetData(0, ref linkedLorvilorInstanceGoo))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Linked model is invalid.");
                return;
            }
            // Records whether each id list was supplied; an unconnected list stays empty, and the
            // check further down rejects the case where both are missing.
            bool elementIdsSet = DA.GetDataList(1, elementIds);
            bool nodeIdsSet = DA.GetDataList(2, nodeIds);
            // Missing loadcase, entity or components ends the solve without a message from this
            // method.
            if (!DA.GetData(3, ref loadcaseGoo)) { return; }
            if (!DA.GetData(4, ref entity)) { return; }
            if (!DA.GetDataList(5, components)) { return; }
            // Optional values that stay null when unconnected and are passed through to the
            // extractor as they are.
            DA.GetData(6, ref primaryEntity);
            DA.GetData(7, ref primaryComponent);


            string loadcase = null;
            // The loadcase may arrive as a LoadcaseGoo, whose name is used, or as plain text,
            // taken verbatim; any other goo type produces a warning and ends the solve.
            if (loadcaseGoo is LoadcaseGoo)
            {
                var loadcaseGooTemp = loadcaseGoo as LoadcaseGoo;
                if (loadcaseGooTemp == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "At least one of the loadcases specified is invalid.");
                    return;
                }
                loadcase = loadcaseGooTemp.Value.name;
            }
            else if (loadcaseGoo is GH_String)
            {
                var loadcaseGooTemp = loadcaseGoo as GH_String;
                loadcase = loadcaseGooTemp.Value;
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Could not convert {nameof(LoadcaseComponent)} to a loadcase.");
                return;
            }

            if (!elementIdsSet && !nodeIdsSet)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "At least one element/node id must be specified.");
                return;
            }

            // Trims each component name and drops blank ones, e.g. [" DX", "", "DY "] becomes
            // ["DX", "DY"]; the list may end up empty and is still passed on.
            components = components.Select(c => c.Trim()).Where(c => !string.IsNullOrWhiteSpace(c) && !string.IsNullOrEmpty(c)).ToList();

            // Points match only if all three axes agree within the absolute tolerance 1e-06 and
            // relative tolerance 1e-08 passed to MathHelpers.isEqual.
            bool pointsCoincide(Point3d p1, Point3d p2)
            {
                return 
                    MathHelpers.isEqual(p1.X, p2.X, dTol: 1e-06, rTol: 1e-08) &&
                    MathHelpers.isEqual(p1.Y, p2.Y, dTol: 1e-06, rTol: 1e-08) &&
                    MathHelpers.isEqual(p1.Z, p2.Z, dTol: 1e-06, rTol: 1e-08);
            }

            // COM object held as dynamic, so every call on it is bound at runtime and a wrong
            // member name fails only when reached.
            dynamic modeller = linkedLorvilorInstanceGoo.Value.modeller;

            // Builds a snapshot from the ids actually returned in the outputs and compares it with
            // the previous snapshot only when the location matches and a previous one exists. It
            // then replaces the stored snapshot and location, so each run is compared with the one
            // just before.
            void cacheAndCompareLastResultsInfo(List<long> nodeIds, List<long> elementIds)
            {
                //Attempt to cache the current solution so that we can compare with the previous one, and see if the same model is linked to the component.
                MeshResultsInfoCache resultsInfoCache;
                if (isNodal(location))
                {
                    resultsInfoCache = MeshResultsInfoCache.createFromNodes(nodeIds, modeller);
                }
                else
                {
                    resultsInfoCache = MeshResultsInfoCache.createFromElements(elementIds, modeller);
                }

                if (m_lastResultsLocation == location && m_lastResultsInfoCache != null)
                {
                    compareResultsInfo(resultsInfoCache);
                }

                m_lastResultsInfoCache = resultsInfoCache;
                m_lastResultsLocation = location;
            }

            // Checks only ids present in both snapshots, re-reading their current coordinates from
            // the model and comparing them with the stored ones; ids new in this run are skipped.
            // Any mismatches are reported in one warning.
            void compareResultsInfo(MeshResultsInfoCache thisCache)
            {
                // The caller guarantees a stored snapshot before calling, so this guard stops
                // comparing nodal with elemental data.
                if (m_lastResultsInfoCache == null || m_lastResultsInfoCache.isNodal != thisCache.isNodal) { throw new InvalidOperationException("Last cache empty or caches not from the same source (nodal/elemental)."); }

                if (thisCache.isNodal)
                {
                    List<long> differentNodeCoordinateIds = new List<long>();
                    foreach (long nodeId in thisCache.nodeIds)
                    {
                        // Linear search; the index found selects the matching entry in the stored
                        // coordinate arrays.
                        int lastNodeIdIndex = Array.IndexOf(m_lastResultsInfoCache.nodeIds, nodeId);
                        if (lastNodeIdIndex >= 0)
                        {
                            dynamic node = modeller.db().getObject("Node", nodeId);
                            double x = 0, y = 0, z = 0;
                            node.getXYZ(ref x, ref y, ref z);
                            if (!pointsCoincide(m_lastResultsInfoCache.nodeCoordinates[lastNodeIdIndex], new Point3d(x, y, z)))
                            {
                                differentNodeCoordinateIds.Add(nodeId);
                            }
                        }
                    }
                    if (differentNodeCoordinateIds.Any())
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Following nodes coordinates do not match with last solution: " + string.Join(",", differentNodeCoordinateIds));
                    }
                }
                else
                {
                    List<long> differentElementCoordinateIds = new List<long>();
                    foreach (long elementId in thisCache.elementIds)
                    {
                        int lastElementIdIndex = Array.IndexOf(m_lastResultsInfoCache.elementIds, elementId);
                        if (lastElementIdIndex >= 0)
                        {
                            //Check number of nodes first
                            dynamic element = modeller.db().getObject("Element", elementId);
                            dynamic[] nodes = element.getNodes();
                            // A changed node count marks the element as different without
                            // comparing coordinates.
                            if (m_lastResultsInfoCache.elementNodeCoordinates[lastElementIdIndex].Length != nodes.Length)
                            {
                                differentElementCoordinateIds.Add(elementId);
                            }
                            else
                            {
                                //Go through each nodes' coordinates and compare them
                                for (int i = 0; i < nodes.Length; i++)
                                {
                                    double x = 0, y = 0, z = 0;
                                    nodes[i].getXYZ(ref x, ref y, ref z);
                                    if (!pointsCoincide(m_lastResultsInfoCache.elementNodeCoordinates[lastElementIdIndex][i], new Point3d(x, y, z)))
                                    {
                                        differentElementCoordinateIds.Add(elementId);
                                        // only need to check one node in order to add to list, so we break;
                                        break;
                                    }
                                }
                            }

                        }
                    }
                    if (differentElementCoordinateIds.Any())
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Following element coordinates do not match with last solution: " + string.Join(",", differentElementCoordinateIds));
                    }
                }
            }

            // AveragedNodal and ElementNodal are the locations whose snapshot is built from node
            // ids; the others use element ids.
            bool isNodal(ResultsLocation _location)
            {
                return _location == ResultsLocation.AveragedNodal || location == ResultsLocation.ElementNodal;
            }

            // Output trees filled by the ResultsComponentOutput helpers; they are handed to DA
            // only when extraction succeeds.
            var resultElementIds = new Grasshopper.DataTree<long>();
            var resultNodeIds = new Grasshopper.DataTree<long>();
            var resultLoadcases = new Grasshopper.DataTree<string>();
            var resultComponents = new Grasshopper.DataTree<string>();
            var resultValues = new Grasshopper.DataTree<double>();

            try
            {
                // A cheap call that detects a dead COM server before any progress window opens;
                // only server-unavailable COM exceptions are caught, and others propagate.
                modeller.db(); //Check connection...
            }
            catch (COMException ex) when (COMExceptions.isServerUnavailableException(ex))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Linked LORVILOR instance unavailable. Please re-run the Live link component to connect to a LORVILOR instance.");
                return;
            }

            // The progress window and its cancel subscription exist only in interactive runs with
            // a document editor; setMessage below is called in either case.
            if (!GlobalHelpers.isQArun() && Grasshopper.Instances.DocumentEditor != null)
            {
                OperationProgressWindow.CancelClicked += progressWindowCancelledDuringResults;

                OperationProgressWindow.showThreaded(
                      new ExternalApplicationWindow(Grasshopper.Instances.DocumentEditor.Handle)
                    , true, true, true
                    );

                
            }
            OperationProgressWindow.setMessage(this, "Connecting to LORVILOR");

            string results_tabular = null;

            try
            {




                // Nodal locations use NodalResultsExtractor with averaged or unaveraged results,
                // while internal and Gauss locations use InternalResultsExtractor with element ids
                // only. Each case stores its extractor and routes its operation updates to the
                // progress window before calling getResults.
                switch (location)
                {
                    case ResultsLocation.AveragedNodal:
                        var nodalResultsExtractor = new NodalResultsExtractor(
                            modeller,
                            elementIds.ToArray(),
                            nodeIds.ToArray(),
                            loadcase,
                            entity,
                            components.ToArray(),
                            NodalResultsType.Averaged,
                            primaryEntity,
                            primaryComponent
                            );
                        // Assigned before getResults so that a cancel click during extraction
                        // reaches this extractor.
                        m_runningExtractor = nodalResultsExtractor;
                        m_runningExtractor.CurrentOperationChanged += OperationProgressWindow.setMessage;


                        NodalResultsStorage nodalResults = nodalResultsExtractor.getResults();
                        // On failure the trees stay empty and results_tabular stays null.
                        if (nodalResultsExtractor.succeeded)
                        {
                            var results = nodalResults.getAllResults();
                            results_tabular = nodalResults.getTabularResults();
                            // DA.Iteration is passed so the helper can place results under the
                            // iteration index, the c index of the {a;b;c} paths.
                            ResultsComponentOutput.fillNodalResultsComponentOutputs(
                                results, nodalResults.components, DA.Iteration,
                                ref resultElementIds, ref resultNodeIds, ref resultLoadcases, ref resultComponents, ref resultValues
                            );
                        }
                        break;
                    case ResultsLocation.ElementNodal:
                        var elementalNodalResultsExtractor = new NodalResultsExtractor(
                            modeller,
                            elementIds.ToArray(),
                            nodeIds.ToArray(),
                            loadcase,
                            entity,
                            components.ToArray(),
                            NodalResultsType.Unaveraged,
                            primaryEntity,
                            primaryComponent
                        );
                        m_runningExtractor = elementalNodalResultsExtractor;
                        m_runningExtractor.CurrentOperationChanged += OperationProgressWindow.setMessage;


                        NodalResultsStorage elementalNodalResults = elementalNodalResultsExtractor.getResults();
                        if (elementalNodalResultsExtractor.succeeded)
                        {
                            var results = elementalNodalResults.getAllResults();
                            results_tabular = elementalNodalResults.getTabularResults();
                            ResultsComponentOutput.fillNodalResultsComponentOutputs(
                                results, elementalNodalResults.components, DA.Iteration,
                                ref resultElementIds, ref resultNodeIds, ref resultLoadcases, ref resultComponents, ref resultValues
                            );
                        }
                        break;
                    // Internal and Gauss extraction take no node ids, so the node id output tree
                    // stays empty for these locations.
                    case ResultsLocation.InternalPoints:
                        var internalResultsExtractor = new InternalResultsExtractor(
                            modeller,
                            elementIds.ToArray(),
                            loadcase,
                            entity,
                            components.ToArray(),
                            InternalResultsType.Internal,
                            primaryEntity,
                            primaryComponent
                            );
                        m_runningExtractor = internalResultsExtractor;
                        m_runningExtractor.CurrentOperationChanged += OperationProgressWindow.setMessage;


                        InternalResultsStorage internalResults = internalResultsExtractor.getResults();
                        if (internalResultsExtractor.succeeded)
                        {
                            var results = internalResults.getAllResults();
                            results_tabular = internalResults.getTabularResults();
                            ResultsComponentOutput.fillInternalResultsComponentOutputs(
                                results, internalResults.components, DA.Iteration,
                                ref resultElementIds, ref resultLoadcases, ref resultComponents, ref resultValues
                            );
                        }
                        break;
                    case ResultsLocation.GaussPoints:
                        var gaussResultsExtractor = new InternalResultsExtractor(
                            modeller,
                            elementIds.ToArray(),
                            loadcase,
                            entity,
                            components.ToArray(),
                            InternalResultsType.Gauss,
                            primaryEntity,
                            primaryComponent
                            );
                        m_runningExtractor = gaussResultsExtractor;
                        m_runningExtractor.CurrentOperationChanged += OperationProgressWindow.setMessage;


                        InternalResultsStorage gaussResults = gaussResultsExtractor.getResults();
                        if (gaussResultsExtractor.succeeded)
                        {
                            var results = gaussResults.getAllResults();
                            results_tabular = gaussResults.getTabularResults();
                            ResultsComponentOutput.fillInternalResultsComponentOutputs(
                                results, gaussResults.components, DA.Iteration,
                                ref resultElementIds, ref resultLoadcases, ref resultComponents, ref resultValues
                            );
                        }
                        break;
                    default:
                        // Returning here still runs the finally block, which closes the progress
                        // window.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unexpected results location.");
                        return;
                }

                
                //Check for messages to display to user
                if (m_runningExtractor.hasMessages)
                {
                    foreach (var message in m_runningExtractor.getMessages())
                    {
                        AddRuntimeMessage(Helpers.messageSeverityToGHMessageLevel(message.Item1), message.Item2);
                    }
                }

                if (m_runningExtractor.succeeded)
                {
                    DA.SetDataTree(0, resultElementIds);
                    DA.SetDataTree(1, resultNodeIds);
                    DA.SetDataTree(2, resultLoadcases);
                    DA.SetDataTree(3, resultComponents);
                    DA.SetDataTree(4, resultValues);
                    // Limits the table to the given character budget of 60000 and appends the note
                    // when text is cut.
                    string trimmedComponentTabularOutput = Helpers.getTrimmedComponentTextualOutput(results_tabular, "Output was trimmed due to its large size.", 60000);
                    DA.SetData(5, trimmedComponentTabularOutput);

                    // AllData flattens the output trees into plain id lists for the snapshot.
                    cacheAndCompareLastResultsInfo(resultNodeIds.AllData(), resultElementIds.AllData());
                }


            }
            finally
            {
                // Unsubscribing here keeps later cancel clicks from reaching this solve, whether
                // it returned early, succeeded or threw.
                OperationProgressWindow.CancelClicked -= progressWindowCancelledDuringResults;

                OperationProgressWindow.close();
            }
        }

        /// <summary>
        /// Shows the cancelling state and asks the current extractor to stop; the call is skipped
        /// if no extractor has been assigned yet.
        /// </summary>
        private void progressWindowCancelledDuringResults(object sender, RoutedEventArgs e)
        {
            OperationProgressWindow.setMessage(this, "Cancelling");

            m_runningExtractor?.cancelRunningOperations();


        }

        /// <summary>
        /// Builds three rows on the custom attributes: a title label, the location dropdown and the
        /// helper button. Undo recording of control changes starts only after all of them are set
        /// up.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);
            attributes.layoutControl.addRow(1);
            var titleLabelLocation = CustomLabelControl.getStandardTitleLabel("lblLocation", "Results location");
            titleLabelLocation.tooltip = new CustomControlTooltip("Location menu", "Settings for the results location.");
            attributes.layoutControl.addControl(0, 0, titleLabelLocation, TableLayoutJustify.Center);

            attributes.layoutControl.addRow(1);
            m_locationList = new CustomDropdownListControl("cboLocation")
            {
                fillParent = true
            };
            m_locationList.tooltip = new CustomControlTooltip("Location droplist", "Select from the list of available results locations.");
            // Every ResultsLocation except InspectionLocation becomes an item, in enum order,
            // labelled with its description.
            foreach (ResultsLocation location in Enum.GetValues(typeof(ResultsLocation)))
            {
                if (location == ResultsLocation.InspectionLocation) continue; 
                string locationDescription = GlobalHelpers.getDescription(location);
                m_locationList.addItem(locationDescription);
            }
            // The default index is set before the change handler is attached, so building the
            // control does not force a solution.
            m_locationList.selectedIndex = 0;
            m_locationList.SelectedIndexChanged += locationSelectionChanged;
            attributes.layoutControl.addControl(1, 0, m_locationList, TableLayoutJustify.Center);



            attributes.layoutControl.addRow(1);
            //HELPER
            var helperButton = new CustomButtonControl("btnHelper", 80, 22);
            helperButton.text = HELPER_BUTTON_TITLE;
            helperButton.fillParent = true;
            helperButton.tooltip = new CustomControlTooltip(HELPER_BUTTON_TITLE +  " button", "Shows a dialog with all entities/components in an open LORVILOR model. Requires a running instance of LORVILOR.");
            attributes.layoutControl.addControl(2, 0, helperButton, TableLayoutJustify.Center);
            helperButton.Clicked += helperClicked;

            //GENERAL
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }
        #endregion
        private void envelopeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            this.forceSolution();
        }

        /// <summary>
        /// Runs on the UI thread and blocks it while polling; it shows the progress window, looks
        /// for exactly one initialized modeller instance and then opens ResultsHelper with it.
        /// Every failure path shows a message box, and the window is closed at the end in all
        /// cases.
        /// </summary>
        private void helperClicked(object sender, GH_CanvasMouseEvent e)
        {
            // Only one helper dialog is opened at a time.
            if (ResultsHelper.isShowing) { return; }

            OperationProgressWindow.showThreaded(new ExternalApplicationWindow(Grasshopper.Instances.DocumentEditor.Handle), true, true, true);
            OperationProgressWindow.CancelClicked += progressWindowCancelled;
            OperationProgressWindow.setMessage(this, "Connecting to LORVILOR");

            if (!ModellerInstanceManager.existsLorvilorInstance())
            {
                showErrorMessageBox("No LORVILOR instance found.");
            }
            else
            {


                double timeoutMilliseconds = 0;
                bool aborted = false;
                List<ModellerInstance> runningModellerInstances = new List<ModellerInstance>();
                // Each pass waits up to 30 s for the instance list and then sleeps 100 ms, adding
                // the pass's elapsed time to the total. For example, if each pass takes 2000 ms,
                // the total first exceeds 40000 on the 21st pass (42000), which aborts with the
                // busy message.
                do
                {
                    DateTime startGetModellerInstances = DateTime.Now;
                    Task<List<ModellerInstance>> modellerInstancesTask = getModellerInstances();

                    // Whichever finishes first, the 30 s delay or the lookup, ends the wait; an
                    // unfinished lookup is treated as a timeout.
                    Task.WaitAny(Task.Delay(TimeSpan.FromMilliseconds(30000)), modellerInstancesTask);

                    //Timed out
                    if (!modellerInstancesTask.IsCompleted)
                    {
                        showErrorMessageBox("Timeout: could not connect to Modeller via COM. Please make sure LORVILOR is running and try again.");
                        aborted = true;
                        break;
                    }


                    runningModellerInstances = modellerInstancesTask.Result;
                    if (runningModellerInstances == null || runningModellerInstances.Count == 0)
                    {
                        showErrorMessageBox("No running instance of LORVILOR found.");
                        aborted = true;
                        break;
                    }

                    //This shouldn't happen as link already checks if there are multiple instances etc
                    if (runningModellerInstances.Count > 1)
                    {
                        showErrorMessageBox("Multiple LORVILOR instances are running. Ensure that only one instance is running and try again.");
                        aborted = true;
                        break;
                    }

                    // Cancellation is noticed only here, after a lookup completes, so a click
                    // during a lookup takes effect after it.
                    if (m_connectionCancelled)
                    {
                        m_connectionCancelled = false;
                        aborted = true;
                        break;
                    }

                    System.Threading.Thread.Sleep(100);
                    timeoutMilliseconds += DateTime.Now.Subtract(startGetModellerInstances).TotalMilliseconds;

                    //if too long, modeller wait for (possibly) user input (e.g. user told to save file)
                    if (timeoutMilliseconds > 40000)
                    {
                        showErrorMessageBox("Timeout: running instance of LORVILOR is busy. Please close all open dialogs and try again.");
                        aborted = true;
                        break;
                    }
                } while (runningModellerInstances.Count == 1 && (runningModellerInstances[0] == null || !runningModellerInstances[0].hasInitialized));


                if (!aborted)
                {
                    // Reached only when the loop ended normally with one initialized instance.
                    ResultsHelper.show(runningModellerInstances.First().modeller);
                }
            }
            OperationProgressWindow.CancelClicked -= progressWindowCancelled;
            OperationProgressWindow.close();
        }


        /// <summary>
        /// Runs the instance lookup on a thread-pool task. ConfigureAwait(false) lets it complete
        /// without the UI thread, which helperClicked keeps blocked in Task.WaitAny.
        /// </summary>
        internal static async Task<List<ModellerInstance>> getModellerInstances()
        {

            var task =  Task<List<ModellerInstance>>.Factory.StartNew(
                modellerInstances => ModellerInstanceManager.getAllRunningModellerInstances(), null
            );

            await task.ConfigureAwait(false);


            return task.Result;
        }

        private void showErrorMessageBox(string message)
        {
            // Uses the helper button title as the caption, since all these errors come from the
            // helper flow.
            MessageBox.Show(message, HELPER_BUTTON_TITLE, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Only raises the flag; the polling loop in helperClicked decides when to stop.
        /// </summary>
        private void progressWindowCancelled(object sender, RoutedEventArgs e)
        {
            OperationProgressWindow.setMessage(this, "Cancelling");
            m_connectionCancelled = true;
        }


        /// <summary>
        /// Any change of results location forces a new solution with the newly selected location.
        /// </summary>
        private void locationSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            this.forceSolution();
        }


        #region Saving
        public override bool Write(GH_IWriter writer)
        {
            // Persists the raw dropdown index, which Read assigns back directly.
            writer.SetInt32(STORED_LOCATION, m_locationList.selectedIndex);
            return base.Write(writer);
        }

        /// <summary>
        /// Undo recording is paused so that restoring the saved index does not become an undo step.
        /// A missing key or a read failure falls back to index 0.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);

            try
            {
                if (reader.ItemExists(STORED_LOCATION))
                {
                    int selectedIndex = reader.GetInt32(STORED_LOCATION);
                    m_locationList.selectedIndex = selectedIndex;
                }
                else
                {
                    m_locationList.selectedIndex = 0;
                }
            }
            catch
            {
                m_locationList.selectedIndex = 0;
            }

            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
            return base.Read(reader);
        }

        #endregion
    }
}
