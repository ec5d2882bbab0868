/*
 * Builds a surface mesh definition from three optional inputs (name, divisions, size) and five
 * dropdowns on the component face: analysis category, mesh type, shape, element order and
 * regularity. Choosing a category refills the type list with the types that category allows.
 * Choosing a type refills the shape and order lists. Each list keeps its enum values in its tag,
 * so a selected index maps back to a value. SolveInstance reads the current selections and inputs,
 * rejects conflicting or invalid values, and outputs either a size-based irregular mesh or a
 * spacing-based regular one. Write stores the selections as enum names plus a regularity index,
 * and Read parses them back with undo recording paused, falling back to defaults if parsing fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;
using BIMExport;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using pelrora.Common;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;

namespace pelrora.Components
{
    /// <summary>
    /// The solution depends on the dropdown state as well as the wired inputs, so every dropdown
    /// handler ends up triggering a new solution.
    /// </summary>
    public class SurfaceMeshComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Surface mesh";

        #region data members

        // default parameter values
        private const int DEFAULT_DIVISIONS = 4;
        /// <summary>
        /// These defaults are used only in Read's fallback branch. The default category also picks
        /// the default mesh type through getDefaultTypeForAnalysisCategory.
        /// </summary>
        private const LPIAnalysisCategory DEFAULT_ANALYSIS_CATEGORY = LPIAnalysisCategory.BENDING;
        private const SurfaceMeshElementOrder DEFAULT_ELEMENT_ORDER = (SurfaceMeshElementOrder)0;
        private const SurfaceMeshShape DEFAULT_SHAPE = (SurfaceMeshShape)1;
        /// <summary>
        /// Regularity index 0 is "Regular" in m_regularityOptions.
        /// </summary>
        private const int DEFAULT_REGULARITY = 0;

        // parameter keys for write and read
        private const string STORED_MESH_TYPE = "Stored_MeshType";
        /// <summary>
        /// These are the keys under which Write stores and Read looks up the selections. Changing a
        /// key changes what Read finds in files saved earlier.
        /// </summary>
        private const string STORED_MESH_SHAPE = "Stored_MeshShape";
        private const string STORED_MESH_ELEMENT_ORDER = "Stored_MeshElementOrder";
        private const string STORED_MESH_REGULARITY = "Stored_Regularity";
        private const string STORED_MESH_ANALYSIS_CATEGORY = "Stored_AnalysisCategory";

        // controls
        private CustomDropdownListControl m_categoryList;
        /// <summary>
        /// The category and type lists keep a List of enum values in their tag, and the shape and
        /// order lists keep an array. In each case the tag is in display order, so selectedIndex
        /// indexes straight into it. The regularity list has no tag.
        /// </summary>
        private CustomDropdownListControl m_typeList;
        private CustomDropdownListControl m_shapeList;
        private CustomDropdownListControl m_orderList;
        private CustomDropdownListControl m_regularityList;

        /// <summary>
        /// SolveInstance relies on these positions: index 2 means irregular, and index 1 becomes
        /// the true flag passed to LPISurfaceMeshSpacing.
        /// </summary>
        private readonly string[] m_regularityOptions = new string[]
        {
            "Regular",
            "Regular (allow irregular)",
            "Irregular"
        };

        #endregion

        #region constructor

        /// <summary>
        /// Registers the display name, nickname, description, and the tab and panel the component
        /// appears under.
        /// </summary>
        public SurfaceMeshComponent() :
            base(COMPONENT_LONG_NAME, "SurfMsh", "Define a surface mesh. By default an automatic surface mesh is created if no inputs are given.",
                "LORVILOR", "2.Attributes")
        { }
        #endregion

        #region overrides
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override Bitmap Icon => Resources.surface_mesh;
        public override Guid ComponentGuid => new Guid("e21acff9-f7a9-42db-94a7-010ea93001fa");
        public override string pdfDestinationName => "nd_surface_mesh";

        /// <summary>
        /// Initialises the custom-control scale factor from the active canvas, when there is one,
        /// before the base registration runs.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            if (Grasshopper.Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Grasshopper.Instances.ActiveCanvas);
            }
            base.AddedToDocument(document);
        }
        /// <summary>
        /// Disposes the layout control that CreateAttributes built when the component leaves the
        /// document.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }
        /// <summary>
        /// All three inputs are optional. SolveInstance treats divisions and size as mutually
        /// exclusive and falls back to a default spacing when neither is given.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Surface mesh name.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Divisions", "Div", "Surface mesh divisions in both surface directions as a positive number. Divisions cannot be defined for irregular meshes", GH_ParamAccess.item);
            pManager.AddNumberParameter("Size", "Sz", "Element size as a positive number.", GH_ParamAccess.item);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new SurfaceMeshParameter(), "Surface mesh", "SurfMsh", "Mesh for surface members.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Example: with "Regular (allow irregular)" (index 1), Size 0.5 and no Divisions, the
        /// result is new LPISurfaceMeshSpacing(true, 0.5). With "Irregular" (index 2), the same
        /// size goes straight into LPISurfaceMesh and no spacing object is built.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These values stand when an input has no data, so an unwired Divisions leaves the
            // default of 4.
            string name = "";
            int divisions = DEFAULT_DIVISIONS;
            double size = 0;

            // Regularity comes from the dropdown, not from an input.
            int regularityIndex = m_regularityList.selectedIndex;

            DA.GetData(0, ref name);
            // The bool returned by GetData tells whether the input supplied data, and those two
            // flags choose the branch below.
            bool divisionsSet = DA.GetData(1, ref divisions);
            bool sizeSet = DA.GetData(2, ref size);

            // When both are given, the method returns before any mesh is built, so no output is
            // set.
            if (sizeSet && divisionsSet)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Divisions and size cannot be simultaneously defined. Please define either one.");
                return;
            }

            // These helpers read the dropdown tags through their selected indices, so they depend
            // on the lists having been filled by the selection handlers.
            SurfaceMeshType meshType = getSelectedMeshType();
            SurfaceMeshShape meshShape = getSelectedShape();
            SurfaceMeshElementOrder elementOrder = getSelectedElementOrder();

            LPISurfaceMesh surfaceMesh;

            // irregular mesh
            if (regularityIndex == 2)
            {
                // An irregular mesh takes only a size, so a wired Divisions is an error in this
                // branch.
                if (divisionsSet)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Divisions cannot be defined for an irregular mesh.");
                    return;
                }

                // Size is checked only when it was supplied. Otherwise it stays at its initial 0
                // and is passed on as is.
                if (sizeSet && size < 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Size must be a positive number.");
                    return;
                }

                // The irregular branch uses the size overload of LPISurfaceMesh, with no spacing
                // object.
                surfaceMesh = new LPISurfaceMesh(name, meshType, meshShape, elementOrder, size);

            }
            else
            {
                // In the regular branch, the bool passed to each spacing constructor is true only
                // for "Regular (allow irregular)".
                LPISurfaceMeshSpacing spacing;

                if (!sizeSet && !divisionsSet)
                {
                    // With neither input given, the spacing is built from the regularity flag
                    // alone.
                    spacing = new LPISurfaceMeshSpacing(regularityIndex == 1);
                }
                else if (sizeSet)
                {
                    if (size < 0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Size must be a positive number.");
                        return;
                    }

                    // The size overload of the spacing constructor is used, e.g. size 0.5 with
                    // regularity index 0 gives LPISurfaceMeshSpacing(false, 0.5).
                    spacing = new LPISurfaceMeshSpacing(regularityIndex == 1, size);
                }
                else
                {
                    // Divisions must be at least 1, so 0 and negative counts stop the solution
                    // with an error.
                    if (divisions <= 0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Divisions must be a positive number larger than 0.");
                        return;
                    }

                    spacing = new LPISurfaceMeshSpacing(regularityIndex == 1, divisions);
                }

                surfaceMesh = new LPISurfaceMesh(name, meshType, meshShape, elementOrder, spacing);
            }

            // The mesh is wrapped in a SurfaceMeshGoo for the output parameter.
            DA.SetData(0, new SurfaceMeshGoo(surfaceMesh));
        }


        /// <summary>
        /// Enum selections are stored by name through ToString, so Read can parse them back with
        /// Enum.TryParse. Regularity is stored as the raw list index. This assumes the dropdowns
        /// already have selections.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            LPIAnalysisCategory category = getSelectedAnalysisCategory();
            SurfaceMeshType meshType = getSelectedMeshType();
            SurfaceMeshShape meshShape = getSelectedShape();
            SurfaceMeshElementOrder elementOrder = getSelectedElementOrder();

            writer.SetString(STORED_MESH_ANALYSIS_CATEGORY, category.ToString());
            writer.SetString(STORED_MESH_TYPE, meshType.ToString());
            writer.SetString(STORED_MESH_SHAPE, meshShape.ToString());
            writer.SetString(STORED_MESH_ELEMENT_ORDER, elementOrder.ToString());
            writer.SetInt32(STORED_MESH_REGULARITY, m_regularityList.selectedIndex);

            return base.Write(writer);
        }

        /// <summary>
        /// Pausing undo recording keeps the programmatic control changes out of the undo history.
        /// Recording resumes after both the normal path and the fallback path.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // stop recording actions to avoid resetting actions
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);

            try
            {
                string category;
                
                // using ItemExists to retain backwards compatibility
                if (reader.ItemExists(STORED_MESH_ANALYSIS_CATEGORY))
                {
                    category = reader.GetString(STORED_MESH_ANALYSIS_CATEGORY);
                }
                else
                {
                    // Files without a stored category load as BENDING.
                    category = LPIAnalysisCategory.BENDING.ToString();
                }

                // These four keys are read without an existence check, so any exception here lands
                // in the catch and resets to defaults.
                string meshType = reader.GetString(STORED_MESH_TYPE);
                string meshShape = reader.GetString(STORED_MESH_SHAPE);
                string meshElementOrder = reader.GetString(STORED_MESH_ELEMENT_ORDER);
                int regularity = reader.GetInt32(STORED_MESH_REGULARITY);

                // when this step fails it means that a new parameter for the surface mesh was added or was updated
                (LPIAnalysisCategory analysisCategory,
                    SurfaceMeshType storedType,
                    SurfaceMeshShape storedShape,
                    SurfaceMeshElementOrder storedOrder) = getStoredValuesAsEnumValues(category, meshType, meshShape, meshElementOrder);

                // The values are applied through updateControls, which falls back to index 0 for
                // any value the refreshed lists do not contain.
                updateControls(analysisCategory, storedType, storedShape, storedOrder, regularity);

            }
            catch
            {
                // reset to default values
                var defaultType = LPISurfaceMesh.getDefaultTypeForAnalysisCategory(DEFAULT_ANALYSIS_CATEGORY);
                // Any exception in the try block, including a stored name that no longer parses,
                // resets all five controls to the defaults.
                updateControls(DEFAULT_ANALYSIS_CATEGORY, defaultType, DEFAULT_SHAPE, DEFAULT_ELEMENT_ORDER, DEFAULT_REGULARITY);
            }

            // start recording actions
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);

            // The base class reads its own data only after the controls are restored and undo
            // recording has resumed.
            return base.Read(reader);
        }

        /// <summary>
        /// Parses each stored name into its enum type. The first one that fails throws, and Read's
        /// catch turns that into a reset to defaults. Enum.TryParse also accepts numeric strings,
        /// so a digit string parses even when it matches no named value.
        /// </summary>
        private (LPIAnalysisCategory, SurfaceMeshType, SurfaceMeshShape, SurfaceMeshElementOrder) getStoredValuesAsEnumValues(string category, string type, string shape, string order)
        {
            // when this step fails it means that a new parameter for the surface mesh was added or was updated
            if (!Enum.TryParse(category, out LPIAnalysisCategory analysisCategory))
            {
                throw new InvalidCastException("Analysis category " + category + " was not found.");
            }
            if (!Enum.TryParse(type, out SurfaceMeshType storedType))
            {
                throw new InvalidCastException("Surface mesh type " + type + " was not found.");
            }
            if (!Enum.TryParse(shape, out SurfaceMeshShape storedShape))
            {
                throw new InvalidCastException("Surface mesh shape " + shape + " was not found.");
            }
            if (!Enum.TryParse(order, out SurfaceMeshElementOrder storedOrder))
            {
                throw new InvalidCastException("Surface mesh element order " + order + " was not found.");
            }

            return (analysisCategory, storedType, storedShape, storedOrder);
        }

        /// <summary>
        /// Selects each value by searching its list's tag, and falls back to index 0 when the value
        /// is absent. Category and type are set first so their selection handlers can refill the
        /// dependent type, shape and order lists before shape and order are searched.
        /// </summary>
        private void updateControls(LPIAnalysisCategory category, SurfaceMeshType type, SurfaceMeshShape shape, SurfaceMeshElementOrder elementOrder, int regularity)
        {
            // check that next values are within the bounds, if not reset to 0
            int categoryIndex = (m_categoryList.tag as List<LPIAnalysisCategory>).IndexOf(category);
            if (categoryIndex >= 0)
            {
                m_categoryList.selectedIndex = categoryIndex;
            }
            else
            {
                m_categoryList.selectedIndex = 0;
            }

            // trySelectMeshType searches the type list's current tag, which the category step may
            // just have rebuilt.
            trySelectMeshType(type);


            var shapes = m_shapeList.tag as SurfaceMeshShape[];
            int shapeIndex = Array.IndexOf(shapes, shape);
            if (shapeIndex >= 0)
            {
                m_shapeList.selectedIndex = shapeIndex;
            }
            else
            {
                m_shapeList.selectedIndex = 0;
            }


            var orders = m_orderList.tag as SurfaceMeshElementOrder[];
            int orderIndex = Array.IndexOf(orders, elementOrder);
            if (orderIndex >= 0)
            {
                m_orderList.selectedIndex = orderIndex;
            }
            else
            {
                m_orderList.selectedIndex = 0;
            }

            // Regularity is an index rather than a tagged value, so it is checked against the item
            // count. For example, a stored 5 becomes 0.
            if (regularity >= 0 && regularity < m_regularityList.items.Count)
            {
                m_regularityList.selectedIndex = regularity;
            }
            else
            {
                m_regularityList.selectedIndex = 0;
            }

            // force updates
            this.forceRender();
            this.forceSolution();
        }


        #endregion

        #region attributes
        /// <summary>
        /// Replaces the default attributes with a custom-controls layout of six rows: a title label
        /// and five dropdowns. Only the category and regularity lists get items here. The type list
        /// depends on the BENDING selection at the end going through categorySelectionChanged, and
        /// the shape and order lists on the type selection that follows.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);

            // TYPE LABEL
            attributes.layoutControl.addRow(1);
            CustomLabelControl lblMeshType = new CustomLabelControl("lblMeshType", 20, 20, "Mesh type")
                { fillParent = true, title = true };
            lblMeshType.font = GH_FontServer.StandardBold;
            lblMeshType.tooltip = new CustomControlTooltip("Type menu", "Settings for the surface mesh type.");
            attributes.layoutControl.addControl(row: 0, column: 0, lblMeshType, TableLayoutJustify.Center);

            // CATEGORY
            attributes.layoutControl.addRow(1);
            m_categoryList = new CustomDropdownListControl("cboCategory") { fillParent = true };

            // reflection to get all analysis categories
            List<LPIAnalysisCategory> categoryList = new List<LPIAnalysisCategory>();
            // Adds one item per LPIAnalysisCategory value in enum order, labelled by its
            // description. categoryList is kept in the same order so that indices match.
            foreach (var cat in Enum.GetValues(typeof(LPIAnalysisCategory)))
            {
                var type = (LPIAnalysisCategory)cat;
                m_categoryList.addItem(type.getDescription());
                categoryList.Add(type);
            }

            // getSelectedAnalysisCategory and updateControls read this tag.
            m_categoryList.tag = categoryList;

            m_categoryList.tooltip = new CustomControlTooltip("Analysis category droplist", "Select an analysis category. Must match with the category on the LORVILOR model component.");
            m_categoryList.SelectedIndexChanged += categorySelectionChanged;
            attributes.layoutControl.addControl(row: 1, column: 0, m_categoryList, TableLayoutJustify.Center);

            // MESH TYPE
            attributes.layoutControl.addRow(1);
            m_typeList = new CustomDropdownListControl("cboType") { fillParent = true };
            m_typeList.tooltip = new CustomControlTooltip("Type droplist", "Select a surface mesh type.");
            m_typeList.SelectedIndexChanged += typeSelectionChanged;
            attributes.layoutControl.addControl(row: 2, column: 0, m_typeList, TableLayoutJustify.Center);

            // MESH SHAPE
            attributes.layoutControl.addRow(1);
            m_shapeList = new CustomDropdownListControl("cboShape") { fillParent = true };
            m_shapeList.tooltip = new CustomControlTooltip("Shape droplist", "Select a surface mesh shape.");
            m_shapeList.SelectedIndexChanged += shapeSelectionChanged;
            attributes.layoutControl.addControl(row: 3, column: 0, m_shapeList, TableLayoutJustify.Center);

            // ELEMENT ORDER
            attributes.layoutControl.addRow(1);
            m_orderList = new CustomDropdownListControl("cboOrder") { fillParent = true };
            m_orderList.tooltip = new CustomControlTooltip("Order droplist", "Select the surface mesh element order.");
            m_orderList.SelectedIndexChanged += orderSelectionChanged;
            attributes.layoutControl.addControl(row: 4, column: 0, m_orderList, TableLayoutJustify.Center);

            // REGULARITY
            attributes.layoutControl.addRow(1);
            m_regularityList = new CustomDropdownListControl("cboRegularity") { fillParent = true };
            m_regularityList.tooltip = new CustomControlTooltip("Regularity droplist", "Select the surface mesh regularity.");

            foreach (var option in m_regularityOptions)
            {
                m_regularityList.addItem(option);
            }

            // Regularity starts at "Regular".
            m_regularityList.selectedIndex = 0;

            m_regularityList.SelectedIndexChanged += regularitySelectionChanged;
            attributes.layoutControl.addControl(row: 5, column: 0, m_regularityList, TableLayoutJustify.Center);

            // This runs before undo recording starts, so the initial selection chain is not
            // recorded as an undo action.
            m_categoryList.selectItem(LPIAnalysisCategory.BENDING.getDescription());

            // start recording actions
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        /// <summary>
        /// Rebuilds the type list from every SurfaceMeshType whose AnalysisCategory flags contain
        /// the selected category. Because the check uses HasFlag, a type marked for several
        /// categories appears under each of them. It then selects the category's default type, or
        /// index 0 if that type is not in the list.
        /// </summary>
        private void categorySelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            LPIAnalysisCategory category = getSelectedAnalysisCategory();

            // this is necessary to lock the types
            List<SurfaceMeshType> allowedTypes = new List<SurfaceMeshType>();

            // remove existing types
            m_typeList.clearItems();

            foreach (var value in Enum.GetValues(typeof(SurfaceMeshType)))
            {
                var type = (SurfaceMeshType)value;

                // reflection to allow only values from the selected range
                if (type.getData().AnalysisCategory.HasFlag(category))
                {
                    // Labels come from each type's long name, while allowedTypes keeps the enum
                    // values at the same positions.
                    m_typeList.addItem(type.getData().LongName);
                    allowedTypes.Add(type);
                }
            }

            // The tag must be set before trySelectMeshType, which searches it.
            m_typeList.tag = allowedTypes;

            var defaultType = LPISurfaceMesh.getDefaultTypeForAnalysisCategory(category);
            trySelectMeshType(defaultType);
        }

        /// <summary>
        /// Regularity, shape and order changes alter no other list, so they only re-solve.
        /// </summary>
        private void regularitySelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            this.forceSolution();
        }

        private void shapeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            this.forceSolution();
        }
        private void orderSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            this.forceSolution();
        }

        /// <summary>
        /// Refills the shape and order lists from what LPISurfaceMesh allows for the selected type,
        /// and selects the first entry of each.
        /// </summary>
        private void typeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            // update shape
            SurfaceMeshType meshType = getSelectedMeshType();

            // remove existing types
            m_shapeList.clearItems();

            // this is necessary to lock the types
            SurfaceMeshShape[] allowedShapes = LPISurfaceMesh.getAllowedShapesFor(meshType);

            // Shape labels are the enum names, in the order of the allowed array.
            foreach (var meshShape in allowedShapes)
            {
                m_shapeList.addItem(meshShape.ToString());
            }

            // The tag is replaced before the index is reset, so getSelectedShape reads the new
            // array.
            m_shapeList.tag = allowedShapes;

            // reset tag selector
            m_shapeList.SelectedIndexChanged -= shapeSelectionChanged;
            m_shapeList.selectedIndex = 0;
            // With the shape handler detached, resetting the shape index does not call
            // forceSolution. The order reset below still goes through orderSelectionChanged.
            m_shapeList.SelectedIndexChanged += shapeSelectionChanged;


            // update order
            m_orderList.clearItems();

            // this is necessary to lock the types
            SurfaceMeshElementOrder[] allowedOrders = LPISurfaceMesh.getAllowedElementOrdersFor(meshType);

            // Order labels are the enum names, in the order of the allowed array.
            foreach (var meshOrder in allowedOrders)
            {
                m_orderList.addItem(meshOrder.ToString());
            }

            m_orderList.tag = allowedOrders;
            // Setting the index here raises orderSelectionChanged, which triggers the new
            // solution.
            m_orderList.selectedIndex = 0;
        }

        #endregion

        #region helpers

        /// <summary>
        /// Each of these getters returns the tag entry at the selected index. They throw if the tag
        /// is unset or of another type, because the as cast then yields null, or if the index is
        /// out of range.
        /// </summary>
        private LPIAnalysisCategory getSelectedAnalysisCategory()
        {
            return (m_categoryList.tag as List<LPIAnalysisCategory>)[m_categoryList.selectedIndex];
        }

        private SurfaceMeshType getSelectedMeshType()
        {
            return (m_typeList.tag as List<SurfaceMeshType>)[m_typeList.selectedIndex];
        }

        private SurfaceMeshElementOrder getSelectedElementOrder()
        {
            return (m_orderList.tag as SurfaceMeshElementOrder[])[m_orderList.selectedIndex];
        }

        private SurfaceMeshShape getSelectedShape()
        {
            return (m_shapeList.tag as SurfaceMeshShape[])[m_shapeList.selectedIndex];
        }

        /// <summary>
        /// Selects the given type if the current type tag contains it, otherwise index 0. For
        /// example, a stored type not allowed for the restored category falls back to the first
        /// listed type.
        /// </summary>
        private void trySelectMeshType(SurfaceMeshType meshType)
        {
            int typeIndex = (m_typeList.tag as List<SurfaceMeshType>).IndexOf(meshType);
            if (typeIndex >= 0)
            {
                m_typeList.selectedIndex = typeIndex;
            }
            else
            {
                m_typeList.selectedIndex = 0;
            }
        }

        #endregion
    }
}
