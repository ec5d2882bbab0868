/*
 * Defines a line mesh for line members from a spacing (a number of divisions or an element length)
 * and three dropdown choices: analysis category, mesh type and element order. The lists are
 * linked: the category decides which mesh types are offered, and the type decides which element
 * orders are allowed. Each list keeps the enum values behind its display text in its tag, in the
 * same order, so the getSelected helpers read the tag at the list's selected index. SolveInstance
 * combines these selections with the inputs and optional releases into the mesh output. Write
 * saves the three enum names, and Read parses them and restores them through updateControls,
 * falling back to defaults when anything is missing or cannot be parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper;
using pelrora.Goos;
using pelrora.Properties;
using pelrora.Common;
using BIMExport;
using BIMExport.LPIModelObjects;
using Rhino.Geometry;

using GH_IO.Serialization;
using pelrora.Parameters;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;

namespace pelrora.Components
{
    public class LineMeshComponent : LorvilorComponent
    {
        #region COMPONENT ATTRIBUTES
        public static readonly string COMPONENT_LONG_NAME = "Line mesh";
        /// <summary>
        /// Spacing used when neither Divisions nor Length is connected; it is also shown in the
        /// component description.
        /// </summary>
        private const int DEFAULT_DIVISIONS = 4;
        /// <summary>
        /// Category selected when the attributes are built and used by Read's fallback path.
        /// </summary>
        private const LPIAnalysisCategory DEFAULT_ANALYSIS_CATEGORY = LPIAnalysisCategory.MaterialStrutTieCable;
        /// <summary>
        /// Element order restored by Read's fallback path together with the default category's
        /// default type.
        /// </summary>
        private const LineMeshElementOrder DEFAULT_ELEMENT_ORDER = LineMeshElementOrder.LinearTwoNoded;

        /// <summary>
        /// Keys for the saved enum names; Read treats only the analysis category key as optional
        /// and fills in MaterialStrutTieCable when it is absent.
        /// </summary>
        private const string STORED_MESH_TYPE = "Stored_MeshType";
        private const string STORED_MESH_ELEMENT_ORDER = "Stored_MeshElementOrder";
        private const string STORED_MESH_ANALYSIS_CATEGORY = "Stored_AnalysisCategory";
        #endregion

        #region COMPONENT LIFECYCLE METHODS
        public LineMeshComponent() : base(
            COMPONENT_LONG_NAME, "LineMesh", 
            "Define a line mesh. " +
            $"By default a line mesh with {DEFAULT_DIVISIONS} divisions is created if no inputs are given.",
            "LORVILOR", "2.Attributes")
        { }

        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }

        protected override Bitmap Icon
        {
            get { return Resources.line_mesh; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("3eecb5c1-d1e6-441f-a831-e6b8da0074bb"); }
        }

        public override string pdfDestinationName
        {
            get { return "nd_line_mesh"; }
        }

        public override void AddedToDocument(GH_Document document)
        {
            if (Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
            }

            base.AddedToDocument(document);
        }

        /// <summary>
        /// Disposes the layout control built in CreateAttributes before the base class finishes
        /// removal.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            attributes.layoutControl.Dispose();

            base.RemovedFromDocument(document);
        }
        #endregion

        #region PARAMETER SETTINGS
        /// <summary>
        /// All four inputs are optional, but SolveInstance accepts Divisions or Length, not both.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Line mesh name.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Divisions", "Div", "Line mesh divisions as a positive number.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Length", "Len", "Element length as a positive number.", GH_ParamAccess.item);

            // The tooltip refers the user to the releases component by its long name.
            string hint = ComponentTooltips.buildInputParameterTooltipDescription(
                "Releases for the start and end of the line mesh (use the dedicated Line mesh releases component to specify).",
                false, LineMeshReleasesComponent.COMPONENT_LONG_NAME);

            pManager.AddParameter(new LineMeshReleasesParameter(), "Releases", "Rel", hint, GH_ParamAccess.item);

            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new LineMeshParameter(), "Line mesh", "LnMsh", "Mesh for line members.", GH_ParamAccess.item);
        }
        #endregion

        #region SOLVER
        /// <summary>
        /// Chooses the spacing from which inputs are connected. With neither, it uses 4 divisions;
        /// with only Length 0.5, a length spacing of 0.5; with only Divisions 3, a three-division
        /// spacing. Both inputs, a negative length or zero or fewer divisions stop the solve with a
        /// warning and no output.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string lineMeshName = "";
            // GetData leaves these initial values unchanged when an input is not connected, which
            // is how the default of 4 divisions reaches the no-input case.
            int divisions = DEFAULT_DIVISIONS;
            double length = 0.0;
            // Stays null when Releases is not connected; the null-conditional access below then
            // passes null start and end releases to the mesh.
            LineMeshReleasesGoo? releases = null;

            // An unconnected Name leaves the name as an empty string.
            DA.GetData(0, ref lineMeshName);

            bool specifiesDivisions = DA.GetData(1, ref divisions);
            bool specifiesLength = DA.GetData(2, ref length);
            DA.GetData(3, ref releases);

            if (specifiesLength && specifiesDivisions)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Divisions and length cannot be simultaneously defined. Please define either one.");
                return;
            }

            LPILineMeshSpacing meshSpacing;

            if (!specifiesLength && !specifiesDivisions)
            {
                meshSpacing = new LPILineMeshSpacing(divisions);
            }
            else if (specifiesLength)
            {
                // Zero is accepted as a length, while zero divisions is rejected below.
                if (length < 0.0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Length must be a positive number or 0.");
                    return;
                }

                // The double argument selects the length-based constructor, unlike the int
                // divisions calls.
                meshSpacing = new LPILineMeshSpacing(length);
            }
            else
            {
                if (divisions <= 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Divisions must be a positive number larger than 0.");
                    return;
                }

                meshSpacing = new LPILineMeshSpacing(divisions);
            }

            // The analysis category is not passed to the mesh; it only limits which types the type
            // list offers.
            LineMeshType selectedMeshType = getSelectedMeshType();
            LineMeshElementOrder selectedElementOrder = getSelectedElementOrder();

            // Any exception from building the mesh becomes a warning, and the output stays empty.
            try
            {
                var lineMesh = new LPILineMesh(
                    lineMeshName, selectedMeshType, selectedElementOrder, meshSpacing, 
                    releases?.Value.startReleases, releases?.Value.endReleases);

                DA.SetData(0, new LineMeshGoo(lineMesh));
            }
            catch (System.Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);
                return;
            }
        }
        #endregion

        #region SAVE & LOAD COMPONENT
        /// <summary>
        /// Stores enum names with ToString, so Read can restore them only while those member names
        /// still exist.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            var analysisCategory = getSelectedAnalysisCategory();
            var meshType = getSelectedMeshType();
            var elementOrder = getSelectedElementOrder();

            writer.SetString(STORED_MESH_ANALYSIS_CATEGORY, analysisCategory.ToString());
            writer.SetString(STORED_MESH_TYPE, meshType.ToString());
            writer.SetString(STORED_MESH_ELEMENT_ORDER, elementOrder.ToString());

            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Prevents Read() from polluting the undo stack.
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);

            // Missing type or order keys, or names that no longer parse, end up in the catch,
            // which restores the default category, that category's default type and
            // LinearTwoNoded.
            try
            {
                string storedAnalysisCategory;

                // Only the analysis category is checked for presence; documents without it get
                // MaterialStrutTieCable.
                if (reader.ItemExists(STORED_MESH_ANALYSIS_CATEGORY))
                {
                    storedAnalysisCategory = reader.GetString(STORED_MESH_ANALYSIS_CATEGORY);
                }
                else
                {
                    storedAnalysisCategory = LPIAnalysisCategory.MaterialStrutTieCable.ToString();
                }

                string storedMeshType = reader.GetString(STORED_MESH_TYPE);
                string storedElementOrder = reader.GetString(STORED_MESH_ELEMENT_ORDER);

                var (analysisCategory, meshType, elementOrder) = getStoredValuesAsEnumValues(
                    storedAnalysisCategory, storedMeshType, storedElementOrder);

                updateControls(analysisCategory, meshType, elementOrder);
            }
            catch
            {
                LineMeshType defaultType = LPILineMesh.getDefaultTypeForAnalysisCategory(DEFAULT_ANALYSIS_CATEGORY);
                updateControls(DEFAULT_ANALYSIS_CATEGORY, defaultType, DEFAULT_ELEMENT_ORDER);
            }

            // Start recording undo operations for the UI.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);

            return base.Read(reader);
        }

        /// <summary>
        /// Sets category, then type, then order, because the type list and its tag are rebuilt by
        /// the category handler and the order list by the type handler. A value not found in its
        /// list falls back to the first entry. Rendering and solving are then forced so that the
        /// display and the output show the restored choices.
        /// </summary>
        private void updateControls(LPIAnalysisCategory category, LineMeshType meshType, LineMeshElementOrder elementOrder)
        {
            var categories = ((List<LPIAnalysisCategory>)m_categoryList.tag!);
            int analysisCategoryIndex = categories.IndexOf(category);

            if (analysisCategoryIndex >= 0)
            {
                m_categoryList.selectedIndex = analysisCategoryIndex;
            }
            else
            {
                m_categoryList.selectedIndex = 0;
            }

            trySelectMeshType(meshType);

            // The order tag holds the array returned by getAllowedElementOrdersFor, hence the
            // array cast and Array.IndexOf instead of a list lookup.
            var orders = (LineMeshElementOrder[])m_orderList.tag!;
            int elementOrderIndex = Array.IndexOf(orders, elementOrder);

            if (elementOrderIndex >= 0)
            {
                m_orderList.selectedIndex = elementOrderIndex;
            }
            else
            {
                m_orderList.selectedIndex = 0;
            }

            this.forceRender();
            this.forceSolution();
        }

        /// <summary>
        /// Searches the type list as currently filtered by category; a type that this category does
        /// not offer selects the first entry.
        /// </summary>
        private void trySelectMeshType(LineMeshType meshType)
        {
            var types = (List<LineMeshType>)m_typeList.tag!;
            int elementOrderIndex = types.IndexOf(meshType);

            if (elementOrderIndex >= 0)
            {
                m_typeList.selectedIndex = elementOrderIndex;
            }
            else
            {
                m_typeList.selectedIndex = 0;
            }
        }
        #endregion

        #region WIDGETS
        /// <summary>
        /// Each list's tag holds the enum values matching its display strings index for index; the
        /// getSelected helpers depend on that match.
        /// </summary>
        private CustomDropdownListControl m_categoryList;
        private CustomDropdownListControl m_typeList;
        private CustomDropdownListControl m_orderList;

        /// <summary>
        /// Lays out a title at row 0 and the category, type and order lists at rows 1 to 3. The
        /// category list is filled with the description of every enum value; selecting the default
        /// category after the handlers are attached lets the category handler fill the type list,
        /// and through it the order list.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);

            /* TITLE LABEL. */
            attributes.layoutControl.addRow(1);

            var lblTitle = CustomLabelControl.getStandardTitleLabel("lblMeshType", "Mesh type");

            lblTitle.tooltip = new CustomControlTooltip(
                "Type menu",
                "Settings for the line mesh type.");

            this.attributes.layoutControl.addControl(0, 0, lblTitle, TableLayoutJustify.Center);

            /* CATEGORY DROPLIST. */
            attributes.layoutControl.addRow(1);

            m_categoryList = new CustomDropdownListControl("cboCategory")
            {
                fillParent = true
            };

            // Holds the enum values themselves, added in the same order as the display
            // descriptions, so entry i of the dropdown maps to entry i of this list.
            var descriptions = new List<LPIAnalysisCategory>();

            foreach (LPIAnalysisCategory category in Enum.GetValues(typeof(LPIAnalysisCategory)))
            {
                m_categoryList.addItem(category.getDescription());
                descriptions.Add(category);
            }

            m_categoryList.tag = descriptions;

            m_categoryList.tooltip = new CustomControlTooltip(
                "Analysis category droplist",
                "Select an analysis category. Must match with the category on the LORVILOR model component.");

            m_categoryList.SelectedIndexChanged += categorySelectionChanged;

            this.attributes.layoutControl.addControl(1, 0, m_categoryList, TableLayoutJustify.Center);

            /* TYPE DROPLIST. */
            attributes.layoutControl.addRow(1);

            m_typeList = new CustomDropdownListControl("cboType")
            {
                fillParent = true
            };

            m_typeList.tooltip = new CustomControlTooltip(
                "Type droplist",
                "Select a line mesh type.");

            m_typeList.SelectedIndexChanged += typeSelectionChanged;

            this.attributes.layoutControl.addControl(2, 0, m_typeList, TableLayoutJustify.Center);

            /* ORDER DROPLIST. */
            attributes.layoutControl.addRow(1);

            m_orderList = new CustomDropdownListControl("cboOrder")
            {
                fillParent = true
            };

            m_orderList.tooltip = new CustomControlTooltip(
                "Order droplist",
                "Select the line mesh element order.");

            m_orderList.SelectedIndexChanged += orderSelectionChanged;

            this.attributes.layoutControl.addControl(3, 0, m_orderList, TableLayoutJustify.Center);

            /* POPULATE LISTS. */
            m_categoryList.selectItem(DEFAULT_ANALYSIS_CATEGORY.getDescription());

            // Start recording undo operations for the UI.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        /// <summary>
        /// Rebuilds the type list with the types whose analysis-category flags include the selected
        /// category. For example, a type flagged for two categories appears under either of them. A
        /// selected category whose value is zero would match every type, because HasFlag is true
        /// for a zero flag.
        /// </summary>
        private void categorySelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            LPIAnalysisCategory selectedAnalysisCategory = getSelectedAnalysisCategory();

            List<LineMeshType> types = new List<LineMeshType>();

            m_typeList.clearItems();

            foreach (LineMeshType type in Enum.GetValues(typeof(LineMeshType)))
            {
                var typeData = LineMeshExtensions.getData(type);

                if (typeData.AnalysisCategory.HasFlag(selectedAnalysisCategory))
                {
                    m_typeList.addItem(typeData.LongName);
                    types.Add(type);
                }
            }

            // The tag is replaced together with the items so that indexes into the list and the
            // tag stay matched.
            m_typeList.tag = types;

            // Selects the category's default type when the filtered list offers it, otherwise the
            // first type.
            LineMeshType defaultType = LPILineMesh.getDefaultTypeForAnalysisCategory(selectedAnalysisCategory);
            trySelectMeshType(defaultType);
        }

        private void typeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            LineMeshType selectedLineMeshType = getSelectedMeshType();

            m_orderList.clearItems();

            // The allowed orders depend only on the mesh type; the display text is each enum
            // member's name.
            var orders = LPILineMesh.getAllowedElementOrdersFor(selectedLineMeshType);

            foreach (LineMeshElementOrder order in orders)
            {
                m_orderList.addItem(order.ToString());
            }

            m_orderList.tag = orders;
            // Resets to the first allowed order whenever the type changes, so an order from the
            // previous type cannot remain selected.
            m_orderList.selectedIndex = 0;
        }

        private void orderSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            // An order change reruns the solution; category and type changes reach it through the
            // order list they refill.
            this.forceSolution();
        }

        /// <summary>
        /// Throws instead of returning defaults so that Read's catch handles every bad value the
        /// same way. Enum.TryParse with this overload is case-sensitive and also accepts numeric
        /// strings.
        /// </summary>
        private (LPIAnalysisCategory, LineMeshType, LineMeshElementOrder) getStoredValuesAsEnumValues(
            string category, string type, string order)
        {
            if (!Enum.TryParse(category, out LPIAnalysisCategory selectedAnalysisCategory))
                throw new InvalidCastException($"Analysis category {category} was not found.");

            if (!Enum.TryParse(type, out LineMeshType selectedLineMeshType))
                throw new InvalidCastException($"Line mesh type {type} was not found.");

            if (!Enum.TryParse(order, out LineMeshElementOrder selectedLineMeshElementOrder))
                throw new InvalidCastException($"Line mesh element order {order} was not found.");

            return (selectedAnalysisCategory, selectedLineMeshType, selectedLineMeshElementOrder);
        }

        /// <summary>
        /// Precondition: the type list has a selection within its tag's range; a selected index of
        /// -1 would make the list lookup throw.
        /// </summary>
        private LineMeshType getSelectedMeshType()
        {
            var typeTag = (List<LineMeshType>)m_typeList.tag!;

            var selectedType = typeTag[m_typeList.selectedIndex];
            return selectedType;
        }

        /// <summary>
        /// Reads the category through the same index matching as the other helpers; the category
        /// tag is a list built once in CreateAttributes.
        /// </summary>
        private LPIAnalysisCategory getSelectedAnalysisCategory()
        {
            var listTag = (List<LPIAnalysisCategory>)m_categoryList.tag!;

            var selectedCategory = listTag[m_categoryList.selectedIndex];
            return selectedCategory;
        }

        private LineMeshElementOrder getSelectedElementOrder()
        {
            // The tag is an array here, so an out-of-range selected index throws
            // IndexOutOfRangeException rather than a list's ArgumentOutOfRangeException.
            var orders = (LineMeshElementOrder[])m_orderList.tag!;
            var selectedLineMeshElementOrder = orders[m_orderList.selectedIndex];

            return selectedLineMeshElementOrder;
        }
        #endregion
    }
}
