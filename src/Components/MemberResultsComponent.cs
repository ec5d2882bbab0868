/*
 * Reads analysis results from a live-linked modeller for chosen members and outputs them as
 * Grasshopper data trees plus a text table. SolveInstance resolves the loadcase name and collects
 * element and node ids from each member's group in the model database. It checks the
 * inspection-location case, runs the extractor chosen by the location dropdown, then copies its
 * storage into output trees. The dropdown also reshapes the parameters through
 * VariableParameterMaintenance, so the inputs SolveInstance reads depend on it. The cancel button
 * of a shared progress window sets flags that the gathering loop and the helper-button connection
 * loop poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Grasshopper.Kernel;
using BIMExport;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using pelrora.Converter;
using System.Drawing;
using pelrora.Properties;
using pelrora.CustomControls.UndoRedo;
using pelrora.Parameters;
using BIMExport.UI;
using pelrora.Common;
using BIMExport.ModellerLink;
using BIMExport.Logging;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel.Parameters;
using pelrora.Results;
using pelrora.DataModels;
using BIMExport.Common;
using static pelrora.Results.Common;
using Grasshopper.Kernel.Data;
using pelrora.Goos;
using pelrora.CustomControls;
using pelrora.UI;

namespace pelrora.Components
{
	public class MemberResultsComponent : LorvilorComponent, IGH_VariableParameterComponent
	{
		/// <summary>
		/// Passed to the base constructor as the component's long name.
		/// </summary>
		public static readonly string COMPONENT_LONG_NAME = "Member results";
		public static readonly string HELPER_BUTTON_TITLE = "Show components";

		/// <summary>
		/// Key under which Write stores the dropdown index and Read restores it.
		/// </summary>
		private const string STORED_LOCATION = "Stored_Location";

		// indices for variable input parameters (location = inspection)
		private const int PARAM_INSP_LOCN_INDEX = 7;

		// indices for variable output parameters (location)
		private const int PARAM_ELEMENT_FEATURE_INDEX = 0;

		// indices for createparameter method
		private const int CREATE_INPUT_PARAMETER_INSP_LOCN = 1000;
		/// <summary>
		/// Not parameter positions: VariableParameterMaintenance passes these as the index argument
		/// to CreateParameter, which matches them exactly and throws for any other side and index
		/// pair.
		/// </summary>
		private const int CREATE_OUTPUT_PARAMETER_FEATURES = 1001;
		private const int CREATE_OUTPUT_PARAMETER_ELEMENTS = 1002;

		/// <summary>
		/// SolveInstance and VariableParameterMaintenance cast its selectedIndex straight to
		/// ResultsLocation. This only matches if the enum values run 0, 1, 2 … in the order
		/// CreateAttributes adds the items.
		/// </summary>
		private CustomDropdownListControl m_locationList;

		/// <summary>
		/// Set by the progress window's cancel button while the helper button polls for a modeller
		/// instance. Cleared when that loop sees it.
		/// </summary>
		private bool m_connectionCancelled;
		/// <summary>
		/// Reset at the start of each SolveInstance and set by
		/// progressWindowCancelledDuringResults. The id-gathering loop polls it after each geometry
		/// object.
		/// </summary>
		private bool m_userCancelled;

		/// <summary>
		/// True only while base.Read runs, so that VariableParameterMaintenance leaves the
		/// parameters that are being deserialized alone.
		/// </summary>
		private bool m_wasCalledFromRead;
		/// <summary>
		/// Guards VariableParameterMaintenance from touching Params before RegisterOutputParams has
		/// run.
		/// </summary>
		private bool m_hasRegisteredParams;
		/// <summary>
		/// The extractor of the latest solve. SolveInstance reads its messages and success flag
		/// after the switch, and the cancel handler asks it to stop.
		/// </summary>
		private IResultsExtractor m_runningExtractor;

		public MemberResultsComponent() : base(COMPONENT_LONG_NAME,
			"MemRes",
			"Enables getting results for the specified members created on a linked LORVILOR model by dedicated LORVILOR member components.",
			"LORVILOR", "6.Results")
		{ }

		public override GH_Exposure Exposure
		{
			get { return GH_Exposure.secondary; }
		}

		protected override Bitmap Icon
		{
			get { return Resources.member_results; }
		}

		public override Guid ComponentGuid
		{
			get { return new Guid("c49c2a40-b110-41e8-aa07-f1f7df8b78b9"); }
		}

		public override string pdfDestinationName
		{
			get { return "nd_member_results"; }
		}

		#region CUSTOM_GRAPHICS

		public override void AddedToDocument(GH_Document document)
		{
			if (Instances.ActiveCanvas != null)
			{
				CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
			}

			CentralSettings.CanvasFullNamesChanged -= OnCanvasFullNamesChanged; // once, also when a removal is undone
			CentralSettings.CanvasFullNamesChanged += OnCanvasFullNamesChanged;
			base.AddedToDocument(document);
		}

		public override void RemovedFromDocument(GH_Document document)
		{
			// Disposes the control layout that CreateAttributes built.
			attributes.layoutControl.Dispose();
			CentralSettings.CanvasFullNamesChanged -= OnCanvasFullNamesChanged;
			base.RemovedFromDocument(document);
		}

		#endregion

		#region IO

		/// <summary>
		/// Registers the seven fixed inputs, indices 0 to 6. Index 7 is only added by
		/// VariableParameterMaintenance when the inspection location is selected.
		/// </summary>
		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			string inputDescr =
				ComponentTooltips.buildInputParameterTooltipDescription(
					"LORVILOR model connected with a live link to this script.", false,
					new[] { LinkComponent.COMPONENT_LONG_NAME, SolveComponent.COMPONENT_LONG_NAME });
			pManager.AddParameter(new LinkedLorvilorInstanceParameter(), "Linked model", "LnkMdl",
				inputDescr, GH_ParamAccess.item);

			inputDescr = ComponentTooltips.buildInputParameterTooltipDescription(
				"Members to get results for.", false,
				new[]
				{
					PointMemberComponent.COMPONENT_LONG_NAME,
					LineMemberComponent.COMPONENT_LONG_NAME,
					SurfaceMemberComponent.COMPONENT_LONG_NAME,
					VolumeMemberComponent.COMPONENT_LONG_NAME,
					RigidLinkComponent.COMPONENT_LONG_NAME
				});
			pManager.AddParameter(new MemberParameter(), "Members", "Mem",
				inputDescr, GH_ParamAccess.list);

			inputDescr = ComponentTooltips.buildInputParameterTooltipDescription(
				"Loadcase to get results for. For envelopes/smart combinations, the full loadcase name including Min/Max must be defined.", false,
				new[] { "Plain text (e.g. Panel)", LoadcaseComponent.COMPONENT_LONG_NAME });
			pManager.AddParameter(new LoadcaseInputParameter(), "Loadcase", "LC",
				inputDescr, GH_ParamAccess.item);

			pManager.AddTextParameter("Entity", "Ent",
				"Results entity to query (for example \"Displacement\", \"Reaction\", \"Force/Moment - Thick 3D Beam\" etc).",
				GH_ParamAccess.item);

			pManager.AddTextParameter("Components", "Comp",
				"Results component to query for the specified entity (for example \"DX\"/\"DY\"/\"DZ\", \"FX\"/\"FY\"/\"FZ\" etc).",
				GH_ParamAccess.list);

			pManager.AddTextParameter("Primary entity", "PrEnt",
				"Primary entity for envelopes/smart combinations. If both primary entity/component are left empty, max/min for each component individually will be assumed.",
				GH_ParamAccess.item);

			pManager.AddTextParameter("Primary component", "PrComp",
				"Primary component for envelopes/smart combinations. If both primary entity/component are left empty, max/min for each component individually will be assumed.",
				GH_ParamAccess.item);

			// The primary entity and component inputs are optional. SolveInstance reads them
			// without checking, so they stay null when nothing is connected.
			pManager[5].Optional = true;

			pManager[6].Optional = true;
			CentralSettings.CanvasFullNamesChanged += OnCanvasFullNamesChanged;
		}

		/// <summary>
		/// Registers outputs 0 to 5. VariableParameterMaintenance may later replace output 0 with a
		/// text parameter of member names.
		/// </summary>
		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
			pManager.AddIntegerParameter("Element ids", "E ids",
				"Element ids as a data tree with 3 paths {a;b;c}. The paths correspond to the results output.", GH_ParamAccess.tree);

			pManager.AddIntegerParameter("Node ids", "N ids",
				"Node ids as a data tree with 3 paths {a;b;c}. The paths correspond to the results output.", GH_ParamAccess.tree);

			pManager.AddTextParameter("Loadcases", "LC",
				"Loadcases as a data tree with 3 paths {a;b;c}. The paths correspond to the results output.", GH_ParamAccess.tree);

			pManager.AddTextParameter("Components", "Comp",
				"Results components as a data tree with 3 paths {a;b;c}. The paths correspond to the results output.", GH_ParamAccess.tree);

			pManager.AddNumberParameter("Results", "Res",
				"Results as a data tree with 3 paths {a;b;c}. Path a is the results component index, b is the element/node id index and c is the component's iteration index (i.e. when multiple inputs are connected to parameters that expect one e.g Loadcase).",
				GH_ParamAccess.tree);

			pManager.AddTextParameter("Table", "Tab",
				"Results in readable tabular form.", GH_ParamAccess.item);

			// From here on, VariableParameterMaintenance may add or swap parameters.
			m_hasRegisteredParams = true;
		}

		/// <summary>
		/// Gathers ids from the members' groups, runs one extractor, and fills the output trees.
		/// Each early error return closes the progress window it may have opened.
		/// </summary>
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// input params
			LinkedLorvilorInstanceGoo linkedInstance = null;
			List<IGH_Goo> members = new List<IGH_Goo>();
			IGH_Goo loadcaseRaw = null;
			string entity = null;
			List<string> components = new List<string>();
			InspectionLocationGoo inspectionLocation = null;
			string pEntity = null;
			string pComponent = null;

			// location type (not input param, determined by droplist)
			ResultsLocation location = (ResultsLocation)m_locationList.selectedIndex;

			// Only a missing linked model gets a message of its own. The other required inputs
			// just end the solve when GetData fails.
			if (!DA.GetData(0, ref linkedInstance))
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Linked model is invalid.");
				return;
			}
			if (!DA.GetDataList(1, members))
				return;
			if (!DA.GetData(2, ref loadcaseRaw))
				return;
			if (!DA.GetData(3, ref entity))
				return;
			if (!DA.GetDataList(4, components))
				return;
			// The primary inputs are optional, so the result of GetData is ignored.
			DA.GetData(5, ref pEntity);
			DA.GetData(6, ref pComponent);

			// Input 7 only exists in inspection-location mode, so it is read only then.
			if (location == ResultsLocation.InspectionLocation)
			{
				// get input data for inspection location results
				if (!DA.GetData(PARAM_INSP_LOCN_INDEX, ref inspectionLocation))
					return;
			}

			// process loadcase input
			string loadcase;
			// The loadcase may come as a loadcase object, whose name is used, or as plain text.
			// Any other type ends the solve with a warning.
			if (loadcaseRaw is LoadcaseGoo lg)
			{
				if (lg == null)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "At least one of the loadcases specified is invalid.");
					return;
				}

				loadcase = lg.Value.name;
			}
			else if (loadcaseRaw is GH_String gstr)
			{
				loadcase = gstr.Value;
			}
			else
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Could not convert {typeof(LoadcaseComponent).Name} to a loadcase.");
				return;
			}

			// prepare components list
			components = components.Select(c => c.Trim()).Where(c => !string.IsNullOrWhiteSpace(c) && !string.IsNullOrEmpty(c)).ToList();

			// determine the Modeller instance and its database
			dynamic lorvilorInstance;
			dynamic database;

			try
			{
				// Both calls go through COM late binding. Only the server-unavailable COM
				// exception is turned into a message here, and any other exception propagates.
				lorvilorInstance = linkedInstance.Value.modeller;
				database = lorvilorInstance.db();
			}
			catch (System.Runtime.InteropServices.COMException exception) when (COMExceptions.isServerUnavailableException(exception))
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Linked LORVILOR instance unavailable. Please re-run the Live link component to connect to a LORVILOR instance.");
				return;
			}

			// set up progress window
			m_userCancelled = false;
			// The window is not shown in QA runs or when no document editor exists. The setMessage
			// calls that follow still run either way.
			if (!GlobalHelpers.isQArun() && Instances.DocumentEditor != null)
			{
				OperationProgressWindow.CancelClicked += progressWindowCancelledDuringResults;
				OperationProgressWindow.showThreaded(new ExternalApplicationWindow(Instances.DocumentEditor.Handle),
					true, true, true);
			}

			OperationProgressWindow.setMessage(this, "Gathering nodes/elements");

			// extract element/node ids for interface members
			var autogroups = members.Cast<IModificationAwareGoo>().Select(m => m.componentId).Select(id =>
				GHToLpiModelDataConverter.getAutoGroupName(id)).ToHashSet();

			List<int> elementIds = new List<int>();
			List<int> nodeIds = new List<int>();
			var selectedMembers = new List<(object, GeometryLPITypeCode)>();

			foreach (var g in autogroups)
			{
				// Fetches all geometry objects of the group from the model database.
				object[] geoms = database.getObject("Group", g).getObjects("all");
				foreach (dynamic geom in geoms)
				{
					// Point geometry contributes node ids only. All other geometry contributes the
					// ids of its elements and their nodes.
					if ((GeometryLPITypeCode)geom.getTypeCode() == GeometryLPITypeCode.Point)
					{
						object[] nl = geom.getNodes();
						nodeIds.AddRange(nl.Select(n => (int)((dynamic)n).getID()));
					}
					else
					{
						object[] elems = geom.getElements();
						for (int ei = 0; ei < elems.Length; ei++)
						{
							dynamic ele = elems[ei];
							object[] nl = ele.getNodes();
							// The element id is added once per node of that element, which keeps
							// elementIds and nodeIds the same length and paired by position. An
							// element 12 with 4 nodes adds 12 four times.
							elementIds.AddRange(nl.Select(n => (int)ele.getID()));
							nodeIds.AddRange(nl.Select(n => (int)((dynamic)n).getID()));
						}
					}
					// Every geometry object is kept with its type code. The inspection branch
					// checks and extracts from these objects rather than from ids.
					selectedMembers.Add((geom, (GeometryLPITypeCode)geom.getTypeCode()));

					// Cancellation is checked after each geometry object, so a large group stops
					// at the next object, not mid-object.
					if (m_userCancelled)
					{
						AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resources.OPERATION_CANCELLED_USER);
						closeProgressWindow();
						return;
					}
				}
			}

			if (location == ResultsLocation.InspectionLocation)
			{
				if (inspectionLocation == null)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid inspection location specified.");
					closeProgressWindow();
					return;
				}
				// The distinct type codes of the selected geometry. Mixing, for example, line and
				// surface members is rejected.
				var topologies = selectedMembers.Select(f => f.Item2).ToHashSet();
				if (topologies.Count > 1)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All members must be of the same type when extracting inspection location results (e.g. all line members).");
					closeProgressWindow();
					return;
				}
				// With no members, the type checks are skipped and the extractor gets an empty
				// array.
				if (selectedMembers.Any())
				{
					var type = selectedMembers.FirstOrDefault().Item2;
					switch (type)
					{
						case GeometryLPITypeCode.Line:
						case GeometryLPITypeCode.Surface:
						case GeometryLPITypeCode.Volume:
							break;
						default:
							AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Inspection location results are only valid for line, surface and volume members.");
							closeProgressWindow();
							return;
					}
					// The inspection location's target geometry must match the member type found
					// above.
					if (type == GeometryLPITypeCode.Line && inspectionLocation.Value.target != GeometryType.Line)
					{
						AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid inspection location defined for line members.");
						closeProgressWindow();
						return;
					}
					if (type == GeometryLPITypeCode.Surface && inspectionLocation.Value.target != GeometryType.Surface)
					{
						AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid inspection location defined for surface members.");
						closeProgressWindow();
						return;
					}
					if (type == GeometryLPITypeCode.Volume && inspectionLocation.Value.target != GeometryType.Volume)
					{
						AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid inspection location defined for volume members.");
						closeProgressWindow();
						return;
					}
				}
			}

			// Builds the path {idBranch;componentBranch;iteration}. For the second result and
			// first component in iteration 0, the path is {1;0;0}.
			GH_Path getResultsTreePath(int idBranch, int componentBranch)
			{
				return new GH_Path(idBranch, componentBranch, DA.Iteration);
			}

			DataTree<long> treeResultsElementIds = new DataTree<long>();
			DataTree<long> treeResultsNodeIds = new DataTree<long>();
			DataTree<string> treeResultsLocation = new DataTree<string>();
			DataTree<string> treeResultsComponent = new DataTree<string>();
			DataTree<double> treeResults = new DataTree<double>();
			DataTree<string> treeResultsFeatures = new DataTree<string>();

			// The finally block closes the progress window and removes the cancel handler even
			// when an extractor throws.
			try
			{
				string tabular = null;
				switch (location)
				{
					// The averaged and element-nodal cases differ only in the NodalResultsType
					// passed to the extractor.
					case ResultsLocation.AveragedNodal:
						{
							NodalResultsExtractor extractor = new NodalResultsExtractor(
								lorvilorInstance, elementIds.ToArray(), nodeIds.ToArray(), loadcase, entity,
								components.ToArray(), NodalResultsType.Averaged, pEntity, pComponent);
							m_runningExtractor = extractor;
							// Forwards the extractor's current-operation text to the progress
							// window.
							m_runningExtractor.CurrentOperationChanged += OperationProgressWindow.setMessage;
							NodalResultsStorage fieldResults = extractor.getResults();
							if (extractor.succeeded)
							{
								IEnumerable<NodalResults> results = fieldResults.getAllResults();
								tabular = fieldResults.getTabularResults();
								// The trees are filled through ref parameters and written to the
								// outputs only if the run succeeded.
								ResultsComponentOutput.fillNodalResultsComponentOutputs(results, fieldResults.components, DA.Iteration, ref treeResultsElementIds, ref treeResultsNodeIds, ref treeResultsLocation, ref treeResultsComponent, ref treeResults);
							}
							break;
						}
					case ResultsLocation.ElementNodal:
						{
							NodalResultsExtractor extractor = new NodalResultsExtractor(
								lorvilorInstance, elementIds.ToArray(), nodeIds.ToArray(), loadcase, entity,
								components.ToArray(), NodalResultsType.Unaveraged, pEntity, pComponent);
							m_runningExtractor = extractor;
							m_runningExtractor.CurrentOperationChanged += OperationProgressWindow.setMessage;
							NodalResultsStorage fieldResults = extractor.getResults();
							if (extractor.succeeded)
							{
								IEnumerable<NodalResults> results = fieldResults.getAllResults();
								tabular = fieldResults.getTabularResults();
								ResultsComponentOutput.fillNodalResultsComponentOutputs(results, fieldResults.components, DA.Iteration, ref treeResultsElementIds, ref treeResultsNodeIds, ref treeResultsLocation, ref treeResultsComponent, ref treeResults);
							}
							break;
						}
					// The internal and Gauss-point extractors take element ids only, so the
					// node-id tree stays empty in these modes.
					case ResultsLocation.InternalPoints:
						{
							InternalResultsExtractor extractor = new InternalResultsExtractor(
								lorvilorInstance, elementIds.ToArray(), loadcase, entity,
								components.ToArray(), InternalResultsType.Internal, pEntity, pComponent);
							m_runningExtractor = extractor;
							m_runningExtractor.CurrentOperationChanged += OperationProgressWindow.setMessage;
							InternalResultsStorage fieldResults = extractor.getResults();
							if (extractor.succeeded)
							{
								IEnumerable<InternalResults> results = fieldResults.getAllResults();
								tabular = fieldResults.getTabularResults();
								ResultsComponentOutput.fillInternalResultsComponentOutputs(results, fieldResults.components, DA.Iteration, ref treeResultsElementIds, ref treeResultsLocation, ref treeResultsComponent, ref treeResults);
							}
							break;
						}
					case ResultsLocation.GaussPoints:
						{
							InternalResultsExtractor extractor = new InternalResultsExtractor(
								lorvilorInstance, elementIds.ToArray(), loadcase, entity,
								components.ToArray(), InternalResultsType.Gauss, pEntity, pComponent);
							m_runningExtractor = extractor;
							m_runningExtractor.CurrentOperationChanged += OperationProgressWindow.setMessage;
							InternalResultsStorage fieldResults = extractor.getResults();
							if (extractor.succeeded)
							{
								IEnumerable<InternalResults> results = fieldResults.getAllResults();
								tabular = fieldResults.getTabularResults();
								ResultsComponentOutput.fillInternalResultsComponentOutputs(results, fieldResults.components, DA.Iteration, ref treeResultsElementIds, ref treeResultsLocation, ref treeResultsComponent, ref treeResults);
							}
							break;
						}
					case ResultsLocation.InspectionLocation:
						{
							// Receives the geometry objects collected earlier rather than element
							// or node ids.
							InspectionLocationResultsExtractor extractor = new InspectionLocationResultsExtractor(
								lorvilorInstance,
								selectedMembers.Select(f => f.Item1).ToArray(),
								loadcase,
								entity,
								components.ToArray(),
								inspectionLocation.Value, pEntity, pComponent);
							m_runningExtractor = extractor;
							InspectionLocationResultsStorage fieldResults = extractor.getResults();
							if (extractor.succeeded)
							{
								var results = fieldResults.getAllResults();
								tabular = fieldResults.getTabularResults();
								var comps = fieldResults.components.ToList();
								int resultIndex = 0;
								// Each result gets one branch per component. The feature, loadcase
								// and component name go in as single items, and all of that
								// component's values are appended to the same branch.
								foreach (var rlt in results)
								{
									for (int compIndex = 0; compIndex < comps.Count; compIndex++)
									{
										var resultsIndex = getResultsTreePath(resultIndex, compIndex);
										treeResultsFeatures.Add(rlt.feature.ToString(), resultsIndex);
										treeResultsLocation.Add(rlt.loadcase, resultsIndex);
										treeResultsComponent.Add(comps[compIndex], resultsIndex);
										treeResults.AddRange(rlt.resultsPerComponent[comps[compIndex]], resultsIndex);
									}
									resultIndex++;
								}
							}

							break;
						}
					// Returning here still runs the finally block.
					default:
						AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unexpected results location.");
						return;
				}

				// Extractor messages are reported whether or not the extraction succeeded.
				if (m_runningExtractor.hasMessages)
				{
					foreach ((MessageSeverity severity, string message) in m_runningExtractor.getMessages())
						AddRuntimeMessage(Helpers.messageSeverityToGHMessageLevel(severity), message);
				}

				// On failure, no output is set and the outputs stay empty for this solve.
				if (m_runningExtractor.succeeded)
				{
					// Output 0 holds element ids or member names depending on the mode. This
					// matches the parameter type VariableParameterMaintenance installed there.
					if (location != ResultsLocation.InspectionLocation)
						DA.SetDataTree(PARAM_ELEMENT_FEATURE_INDEX, treeResultsElementIds);
					else
						DA.SetDataTree(PARAM_ELEMENT_FEATURE_INDEX, treeResultsFeatures);
					DA.SetDataTree(PARAM_ELEMENT_FEATURE_INDEX + 1, treeResultsNodeIds);
					DA.SetDataTree(PARAM_ELEMENT_FEATURE_INDEX + 2, treeResultsLocation);
					DA.SetDataTree(PARAM_ELEMENT_FEATURE_INDEX + 3, treeResultsComponent);
					DA.SetDataTree(PARAM_ELEMENT_FEATURE_INDEX + 4, treeResults);
					
					// Caps the table text at 60000 and appends the given note when it is cut.
					string trimmedTabular = Helpers.getTrimmedComponentTextualOutput(tabular,
						"Output was trimmed due to its large size. Reduce the number of inputs to view all results.", 60000);
					DA.SetData(PARAM_ELEMENT_FEATURE_INDEX + 5, trimmedTabular);
				}
			}
			finally
			{
				OperationProgressWindow.CancelClicked -= progressWindowCancelledDuringResults;
				OperationProgressWindow.close();
			}

			closeProgressWindow();
		}

		/// <summary>
		/// Unsubscribes first, so a later cancel click no longer reaches this component's handler,
		/// then closes the window.
		/// </summary>
		private void closeProgressWindow()
		{
			OperationProgressWindow.CancelClicked -= progressWindowCancelledDuringResults;
			OperationProgressWindow.close();
		}

		/// <summary>
		/// Runs from the progress window's cancel button during a solve. It stops the id-gathering
		/// loop at its next check and asks the current extractor to stop what it is running.
		/// </summary>
		private void progressWindowCancelledDuringResults(object sender, RoutedEventArgs e)
		{
			OperationProgressWindow.setMessage(this, "Cancelling");
			m_userCancelled = true;
			m_runningExtractor?.cancelRunningOperations();
		}

		#endregion

		#region CUSTOM_UI

		/// <summary>
		/// Builds three rows: a title label in row 0, the location dropdown in row 1 and the helper
		/// button in row 2. Undo recording starts only after all controls exist, so building them
		/// records nothing.
		/// </summary>
		public override void CreateAttributes()
		{
			m_attributes = new CustomControlsAttributes(this);

			// location options (results row 0)
			attributes.layoutControl.addRow(1);
			CustomLabelControl labelLocn = CustomLabelControl.getStandardTitleLabel("lblLocation",
				"Results location");
			labelLocn.tooltip = new CustomControlTooltip("Location menu",
				"Settings for the results location.");
			attributes.layoutControl.addControl(0, 0, labelLocn, TableLayoutJustify.Center);

			// location options (results row 1)
			attributes.layoutControl.addRow(1);
			m_locationList =
				new CustomDropdownListControl("cboLocation") { fillParent = true };
			m_locationList.tooltip = new CustomControlTooltip("Location droplist",
				"Select from the list of available results locations.");

			// Items are added in enum order so that an item's index can be cast back to
			// ResultsLocation.
			foreach (var value in Enum.GetValues(typeof(ResultsLocation)))
			{
				string itemText = GlobalHelpers.getDescription((ResultsLocation)value);
				m_locationList.addItem(itemText);
			}

			m_locationList.selectedIndex = 0;
			m_locationList.SelectedIndexChanged += locationSelectionChanged;
			attributes.layoutControl.addControl(1, 0, m_locationList, TableLayoutJustify.Center);

			// helper button
			attributes.layoutControl.addRow(1);
			CustomButtonControl btnHelper =
				new CustomButtonControl("btnHelper", 80, 22);
			btnHelper.text = HELPER_BUTTON_TITLE;
			btnHelper.fillParent = true;
			btnHelper.tooltip = new CustomControlTooltip($"{HELPER_BUTTON_TITLE} button",
				"Shows a dialog with all entities/components in an open LORVILOR model. Requires a running instance of LORVILOR.");
			attributes.layoutControl.addControl(2, 0, btnHelper, TableLayoutJustify.Center);
			btnHelper.Clicked += helperClicked;
			CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
		}

		private void envelopeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
		{
			this.forceSolution();
		}

		/// <summary>
		/// Returns at once if the results dialog is already open. Otherwise it repeats the instance
		/// lookup until the single running modeller reports that it has initialized. It fails on
		/// none, on several, on a 30 s lookup wait or on more than 40 s in total, and it stops if
		/// cancel was clicked. The finally block closes the progress window on every return.
		/// </summary>
		private void helperClicked(object sender, GH_CanvasMouseEvent e)
		{
			if (ResultsHelper.isShowing)
				return;

			OperationProgressWindow.showThreaded(new ExternalApplicationWindow(Instances.DocumentEditor.Handle), true, true, true);
			OperationProgressWindow.CancelClicked += progressWindowCancelled;
			OperationProgressWindow.setMessage(this, "Connecting to LORVILOR");

			try
			{
				if (!ModellerInstanceManager.existsLorvilorInstance(null))
				{
					showErrorMessageBox("No LORVILOR instance found.");
				}
				else
				{
					double duration = 0.0;
					List<ModellerInstance> instances = new List<ModellerInstance>();
					do
					{
						DateTime startTime = DateTime.Now;
						Task<List<ModellerInstance>> connectTask = getRunningModellerInstancesAsync();

						// Blocks for at most 30 s. Afterwards IsCompleted tells whether the lookup
						// finished or the delay won.
						Task.WaitAny(Task.Delay(TimeSpan.FromMilliseconds(30000)), connectTask);

						if (!connectTask.IsCompleted)
						{
							showErrorMessageBox("Timeout: could not connect to Modeller via COM. Please make sure LORVILOR is running and try again.");
							return;
						}

						// The task has completed at this point, so Result does not block.
						instances = connectTask.Result;
						if (instances == null || instances.Count == 0)
						{
							showErrorMessageBox("No running instance of LORVILOR found.");
							return;
						}

						if (instances.Count > 1)
						{
							showErrorMessageBox("Multiple LORVILOR instances are running. Ensure that only one instance is running and try again.");
							return;
						}

						// The flag is only seen after a lookup attempt returns, so cancel cannot
						// cut the 30 s wait short.
						if (m_connectionCancelled)
						{
							m_connectionCancelled = false;
							return;
						}

						System.Threading.Thread.Sleep(100);
						// Each pass adds its lookup time plus the 100 ms sleep. At 100 ms or more
						// per pass, the 40000 ms limit allows at most about 400 passes.
						duration += DateTime.Now.Subtract(startTime).TotalMilliseconds;

						if (duration > 40000)
						{
							showErrorMessageBox("Timeout: running instance of LORVILOR is busy. Please close all open dialogs and try again.");
							return;
						}
					} while (instances.Count == 1 && (instances[0] == null || !instances[0].hasInitialized));

					ResultsHelper.show(instances.First().modeller);
				}
			}
			finally
			{
				OperationProgressWindow.CancelClicked -= progressWindowCancelled;
				OperationProgressWindow.close();
			}
		}

		/// <summary>
		/// Runs the blocking lookup on a pool thread. ConfigureAwait(false) lets the continuation
		/// avoid the calling thread, which helperClicked blocks in Task.WaitAny.
		/// </summary>
		internal static async Task<List<ModellerInstance>> getRunningModellerInstancesAsync()
		{
			return await Task<List<ModellerInstance>>.Factory.StartNew(modellerInstances => ModellerInstanceManager.getAllRunningModellerInstances(null), null).ConfigureAwait(false);
		}

		/// <summary>
		/// Shows a warning box titled with the helper button's text.
		/// </summary>
		private void showErrorMessageBox(string message)
		{
			MessageBox.Show(message, HELPER_BUTTON_TITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		/// <summary>
		/// Only sets the flag that helperClicked reads after its current lookup attempt.
		/// </summary>
		private void progressWindowCancelled(object sender, RoutedEventArgs e)
		{
			OperationProgressWindow.setMessage(this, "Cancelling");
			m_connectionCancelled = true;
		}

		/// <summary>
		/// Reshapes the parameters before re-solving, so SolveInstance finds input 7 exactly when
		/// the inspection location is selected.
		/// </summary>
		private void locationSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
		{
			VariableParameterMaintenance();
			this.forceSolution();
		}

		#endregion

		/// <summary>
		/// Saves the dropdown index before the base class writes the parameters.
		/// </summary>
		public override bool Write(GH_IWriter writer)
		{
			writer.SetInt32(STORED_LOCATION, m_locationList.selectedIndex);

			return base.Write(writer);
		}

		/// <summary>
		/// A missing key or a failed read falls back to index 0. The base read runs with
		/// m_wasCalledFromRead set, so VariableParameterMaintenance does not add or remove the
		/// parameters being restored.
		/// </summary>
		public override bool Read(GH_IReader reader)
		{
			CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);
			// supress undo actions cause not sure how to handle visibility changes

			// restore location selection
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

			m_wasCalledFromRead = true;
			CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
			bool result = base.Read(reader);
			m_wasCalledFromRead = false;

			return result;
		}

		#region IGH_VariableParameterComponent members
		/// <summary>
		/// Users cannot add parameters from the canvas. Only VariableParameterMaintenance changes
		/// the parameter lists.
		/// </summary>
		public bool CanInsertParameter(GH_ParameterSide side, int index)
		{
			return false;
		}
		public bool CanRemoveParameter(GH_ParameterSide side, int index)
		{
			return false;
		}
		
		/// <summary>
		/// Builds only three parameters: the inspection-location input, the member-name output and
		/// the element-id output. Each is picked by its key constant.
		/// </summary>
		public IGH_Param CreateParameter(GH_ParameterSide side, int index)
		{
			if (side == GH_ParameterSide.Input && index == CREATE_INPUT_PARAMETER_INSP_LOCN)
			{
				InspectionLocationParameter insp = new InspectionLocationParameter();
				insp.Name = "Inspection location";
				insp.NickName = "InspLoc";
				insp.MutableNickName = false;
				insp.Description = "Defines inspection locations on the members for extracting results";
				insp.Access = GH_ParamAccess.item;
				insp.Optional = false;
				return insp;
			}
			else if (side == GH_ParameterSide.Output)
			{
				if (index == CREATE_OUTPUT_PARAMETER_ELEMENTS)
				{
					Param_Integer iParam = new Param_Integer();
					iParam.Name = "Element ids";
					iParam.NickName = "E ids";
					iParam.MutableNickName = false;
					iParam.Description = "Element ids.";
					iParam.Access = GH_ParamAccess.list;
					return iParam;
				}
				else if (index == CREATE_OUTPUT_PARAMETER_FEATURES)
				{
					Param_String pString = new Param_String();
					pString.Name = "Members";
					pString.NickName = "Memb";
					pString.MutableNickName = false;
					pString.Description = "Processed member names.";
					pString.Access = GH_ParamAccess.list;
					return pString;
				}
			}

			throw new ArgumentException("Invalid argument combination.");
		}
		
		/// <summary>
		/// Lets Grasshopper discard any parameter that is unregistered.
		/// </summary>
		public bool DestroyParameter(GH_ParameterSide side, int index)
		{
			return true;
		}
		
		/// <summary>
		/// Compares the current parameters with the selected location and changes only what
		/// differs, so repeated calls leave them as they are. In inspection mode it ensures input 7
		/// exists and output 0 is text. Otherwise it disconnects and removes input 7 and restores
		/// an integer output 0. Grasshopper is notified only if something changed.
		/// </summary>
		public void VariableParameterMaintenance()
		{
			if (m_wasCalledFromRead || !m_hasRegisteredParams)
				return;

			ResultsLocation location = (ResultsLocation)m_locationList.selectedIndex;

			bool changes = false;
			switch (location)
			{
				case ResultsLocation.InspectionLocation:
					// prepare input parameters
					if (Params.Input.Count < PARAM_INSP_LOCN_INDEX + 1)
					{
						Params.RegisterInputParam(CreateParameter(GH_ParameterSide.Input, CREATE_INPUT_PARAMETER_INSP_LOCN));
						changes = true;
					}

					// prepare output parameters
					if (Params.Output[PARAM_ELEMENT_FEATURE_INDEX] is Param_Integer)
					{
						Params.UnregisterOutputParameter(Params.Output[PARAM_ELEMENT_FEATURE_INDEX]);
						Params.RegisterOutputParam(CreateParameter(GH_ParameterSide.Output, CREATE_OUTPUT_PARAMETER_FEATURES), PARAM_ELEMENT_FEATURE_INDEX);
						changes = true;
					}
					break;
				default:
					// prepare input parameters
					if (Params.Input.Count >= PARAM_INSP_LOCN_INDEX + 1)
					{
						// Sources are removed before the parameter is unregistered, so no wires
						// are left pointing at it.
						Params.Input[PARAM_INSP_LOCN_INDEX].RemoveAllSources();
						Params.UnregisterInputParameter(Params.Input[PARAM_INSP_LOCN_INDEX]);
						changes = true;
					}

					// prepare output parameters
					if (!(Params.Output[PARAM_ELEMENT_FEATURE_INDEX] is Param_Integer))
					{
						Params.UnregisterOutputParameter(Params.Output[PARAM_ELEMENT_FEATURE_INDEX]);
						Params.RegisterOutputParam(CreateParameter(GH_ParameterSide.Output, CREATE_OUTPUT_PARAMETER_ELEMENTS), PARAM_ELEMENT_FEATURE_INDEX);
						changes = true;
					}
					break;
			}

			if (changes)
			{
				Params.OnParametersChanged();
				UpdateParamNames();
			}
		}
		
		/// <summary>
		/// Copies each parameter's full name into its nickname when full names are on. Otherwise
		/// nicknames stay as they are.
		/// </summary>
		protected void UpdateParamNames()
		{
			for(int i = 0; i < Params.Input.Count; i++)
				Params.Input[i].NickName = CentralSettings.CanvasFullNames ? Params.Input[i].Name : Params.Input[i].NickName;
			for(int i = 0; i < Params.Output.Count; i++)
				Params.Output[i].NickName = CentralSettings.CanvasFullNames ? Params.Output[i].Name : Params.Output[i].NickName;
		}
		
		/// <summary>
		/// Handler for the global full-names setting. AddedToDocument, RegisterInputParams and
		/// RemovedFromDocument subscribe and unsubscribe it.
		/// </summary>
		private void OnCanvasFullNamesChanged()
		{
			UpdateParamNames();
		}
		#endregion
	}
}
