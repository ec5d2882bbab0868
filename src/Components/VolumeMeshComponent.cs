/*
 * Grasshopper component that turns optional name, divisions and size inputs, plus dropdown and
 * checkbox settings, into one volume mesh value. CreateAttributes builds the controls and stores
 * each dropdown's allowed enum values in its tag, so the getSelected helpers can translate a
 * selected index back into an enum value. Choosing a type repopulates the shape and order lists
 * and the read-only regularity display, and setting changes force a new solution. SolveInstance
 * reads the current selections, checks that divisions and size fit the regular or irregular case,
 * and outputs the mesh. Write and Read persist the selections as enum names, and Read pauses undo
 * recording while it restores a file.
 */
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using pelrora.Common;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace pelrora.Components
{
    public class VolumeMeshComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Volume mesh";

        #region Settings

        /// <summary>
        /// Keys under which Write stores the selections and Read looks them up. Both sides must use
        /// the same strings for saved documents to restore their settings.
        /// </summary>
        const string STORED_MESH_TYPE = "Stored_MeshType";
        const string STORED_MESH_SHAPE = "Stored_MeshShape";
        const string STORED_MESH_ELEMENT_ORDER = "Stored_MeshElementOrder";
        const string STORED_ALLOW_TRANS_PATTERN = "Stored_AllowTransPattern";

        CustomDropdownListControl m_typeList;
        CustomDropdownListControl m_shapeList;
        CustomDropdownListControl m_orderList;
        CustomDropdownListControl m_regularityList;
        /// <summary>
        /// Index 0 means regular and index 1 means irregular. setRegularity selects by these
        /// positions, so the order of this array matters.
        /// </summary>
        readonly string[] m_regularityOptions = new string[] { "Regular", "Irregular" };
        CustomCheckboxControl m_chkAllowTransPattern;
        CustomLabelControl m_lblAllowTransPattern;

        #endregion Settings

        #region Defaults

        private const int DEFAULT_DIVISIONS = 4;
        /// <summary>
        /// Fallback order and shape that Read applies when the stored settings cannot be read or
        /// parsed.
        /// </summary>
        private const VolumeMeshElementOrder DEFAULT_ELEMENT_ORDER = VolumeMeshElementOrder.FirstOrder;
        private const VolumeMeshShape DEFAULT_SHAPE = VolumeMeshShape.Hex;

        #endregion Defaults

        public VolumeMeshComponent()
            : base(COMPONENT_LONG_NAME, "VolMsh", "Define a volume mesh. By default an automatic volume mesh is created if no inputs are given.", "LORVILOR", "2.Attributes")
        { }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        protected override Bitmap Icon => Resources.volume_mesh;
        public override Guid ComponentGuid => new Guid("37df210b-01ee-402a-92db-ef3454aac6c7");
        public override string pdfDestinationName => "nd_volume_mesh";

        /// <summary>
        /// Initialises the control drawing scale from the active canvas before base registration,
        /// and only when a canvas exists.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            if (Grasshopper.Instances.ActiveCanvas != null)
                CustomControlGraphics.initScaleFactor(Grasshopper.Instances.ActiveCanvas);
            base.AddedToDocument(document);
        }

        /// <summary>
        /// Disposes the layout control that holds the custom controls, then lets the base class
        /// remove the component.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            attributes.layoutControl.Dispose();
            base.RemovedFromDocument(document);
        }

        /// <summary>
        /// All three inputs are optional, so the component can run with none connected. In that
        /// case GetData reports false and SolveInstance keeps its defaults.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Volume mesh name.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Divisions", "Div", "Volume mesh divisions in all directions as a positive number. Divisions cannot be defined for irregular meshes.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Size", "Sz", "Element size as a positive number. Can be defined only for irregular meshes.", GH_ParamAccess.item);

            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new VolumeMeshParameter(), "Volume mesh", "VolMsh", "Mesh for volume members.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Reads the inputs and reconciles them with the selected type, shape and order. It outputs
        /// one volume mesh, or stops with an error message and sets no output.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = "";
            int divisions = DEFAULT_DIVISIONS;
            double size = 0;

            DA.GetData(0, ref name);
            // hasDiv and hasSize record whether the inputs actually supplied values. When they did
            // not, the local defaults above stay in place.
            bool hasDiv = DA.GetData(1, ref divisions);
            bool hasSize = DA.GetData(2, ref size);
            // Divisions apply to regular meshes and size to irregular ones, so supplying both is
            // rejected before any control is touched.
            if (hasSize && hasDiv)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Divisions and size cannot be simultaneously defined. Please define either one.");
                return;
            }

            VolumeMeshType type = getSelectedMeshType();
            VolumeMeshShape shape = getSelectedShape();
            VolumeMeshElementOrder elementOrder = getSelectedElementOrder();
            // Regularity is decided by the selected type and shape together, not by any input.
            bool allowsRegular = LPIVolumeMesh.shapeAllowsRegular(type, shape);

            // The transition option applies only to a regular mesh whose spacing is automatic,
            // that is, one given no divisions.
            if (allowsRegular && !hasDiv)
            {
                m_chkAllowTransPattern.enabled = true;
                m_lblAllowTransPattern.enabled = true;
            }
            else
            {
                m_lblAllowTransPattern.enabled = false;
                m_chkAllowTransPattern.enabled = false;
                // The handler is detached while the checkbox is reset. This keeps the reset here
                // from calling forceSolution during the running solution.
                m_chkAllowTransPattern.ValueChanged -= allowTransPatternChanged;
                m_chkAllowTransPattern.value = false;
                m_chkAllowTransPattern.ValueChanged += allowTransPatternChanged;
            }

            // The flag is read after the reset above, so it is always false when divisions are
            // given or the shape is irregular.
            bool allowTransitionPattern = m_chkAllowTransPattern.value;

            LPIVolumeMesh mesh;
            if (!allowsRegular)
            {
                if (hasDiv)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Divisions cannot be defined for an irregular mesh.");
                    return;
                }

                // Only negative sizes are rejected. When no size is supplied, size stays 0 and is
                // passed on unchanged.
                if (hasSize && size < 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Size must be a positive number.");
                    return;
                }

                mesh = new LPIVolumeMesh(name, type, shape, elementOrder, size);
            }
            else
            {
                if (hasSize)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Size cannot be defined for a regular mesh.");
                    return;
                }


                LPIVolumeMeshSpacing spacing;
                if (hasDiv)
                {
                    if (divisions <= 0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Divisions must be a positive number larger than 0.");
                        return;
                    }

                    // The same count is used in all three directions, so divisions 3 gives a
                    // spacing of 3 by 3 by 3.
                    spacing = new LPIVolumeMeshSpacing(divisions, divisions, divisions);
                }
                else
                {
                    // Without divisions the spacing is automatic and carries only the
                    // transition-pattern flag.
                    spacing = new LPIVolumeMeshSpacing(allowTransitionPattern);
                }

                mesh = new LPIVolumeMesh(name, type, shape, elementOrder, spacing);
            }

            // The mesh is wrapped in VolumeMeshGoo so the VolumeMeshParameter output can carry it.
            DA.SetData(0, new VolumeMeshGoo(mesh));
        }

        #region IO

        /// <summary>
        /// Stores the three selections by enum name rather than by dropdown index, plus the
        /// checkbox state, then lets the base class write its own data.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            VolumeMeshType selectedMeshType = getSelectedMeshType();
            VolumeMeshShape selectedShape = getSelectedShape();
            VolumeMeshElementOrder selectedOrder = getSelectedElementOrder();
            writer.SetString(STORED_MESH_TYPE, selectedMeshType.ToString());
            writer.SetString(STORED_MESH_SHAPE, selectedShape.ToString());
            writer.SetString(STORED_MESH_ELEMENT_ORDER, selectedOrder.ToString());
            writer.SetBoolean(STORED_ALLOW_TRANS_PATTERN, m_chkAllowTransPattern.value);
            return base.Write(writer);
        }

        /// <summary>
        /// Restores the selections saved by Write. Undo recording is paused meanwhile, so the
        /// restored values are not recorded as user actions.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);

            try
            {
                string type = reader.GetString(STORED_MESH_TYPE);
                string shape = reader.GetString(STORED_MESH_SHAPE);
                string elementOrder = reader.GetString(STORED_MESH_ELEMENT_ORDER);
                bool allowTransitionPattern = reader.GetBoolean(STORED_ALLOW_TRANS_PATTERN);

                var valueTuple = getStoredValuesAsEnumValues(type, shape, elementOrder);
                VolumeMeshType meshType = valueTuple.Item1;
                VolumeMeshShape meshShape = valueTuple.Item2;
                VolumeMeshElementOrder meshOrder = valueTuple.Item3;

                updateControls(meshType, meshShape, meshOrder, allowTransitionPattern);
            }
            catch
            {
                // Any failure, such as a missing key or a stored name that does not parse, falls
                // back to the default type, shape and order with the transition pattern off.
                VolumeMeshType type = LPIVolumeMesh.getDefaultType();
                updateControls(type, DEFAULT_SHAPE, DEFAULT_ELEMENT_ORDER, false);
            }

            // Recording restarts on both paths, because the try and the catch both continue to
            // this point.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
            return base.Read(reader);
        }

        /// <summary>
        /// Converts the stored names back to enum values. It throws InvalidCastException at the
        /// first name that does not parse, which sends Read to its defaults.
        /// </summary>
        private (VolumeMeshType, VolumeMeshShape, VolumeMeshElementOrder) getStoredValuesAsEnumValues(string type, string shape, string order)
        {
            bool parseSuccess = Enum.TryParse(type, out VolumeMeshType meshType);
            if (!parseSuccess)
                throw new InvalidCastException($"Volume mesh type {type} was not found.");

            parseSuccess = Enum.TryParse(shape, out VolumeMeshShape meshShape);
            if (!parseSuccess)
                throw new InvalidCastException($"Volume mesh shape {shape} was not found.");

            parseSuccess = Enum.TryParse(order, out VolumeMeshElementOrder meshOrder);
            if (!parseSuccess)
                throw new InvalidCastException($"Volume mesh element order {order} was not found.");

            return (meshType, meshShape, meshOrder);
        }

        /// <summary>
        /// Applies restored or default settings to the controls, then redraws them and re-solves.
        /// </summary>
        private void updateControls(VolumeMeshType type, VolumeMeshShape shape, VolumeMeshElementOrder elementOrder, bool allowTransitionPattern)
        {
            // The shape and order lookups below need the tags to hold the arrays for the selected
            // type; typeSelectionChanged fills those tags.
            trySelectMeshType(type);

            VolumeMeshShape[] shapes = m_shapeList.tag as VolumeMeshShape[];
            int shapeIndex = Array.IndexOf(shapes, shape);
            // A shape that is not allowed for the selected type falls back to the first entry
            // instead of failing.
            if (shapeIndex >= 0)
            {
                m_shapeList.selectedIndex = shapeIndex;
            }
            else
            {
                m_shapeList.selectedIndex = 0;
            }

            VolumeMeshElementOrder[] orders = m_orderList.tag as VolumeMeshElementOrder[];
            // An order not allowed for the type likewise falls back to the first entry.
            int orderIndex = Array.IndexOf(orders, elementOrder);
            if (orderIndex >= 0)
            {
                m_orderList.selectedIndex = orderIndex;
            }
            else
            {
                m_orderList.selectedIndex = 0;
            }

            m_chkAllowTransPattern.value = allowTransitionPattern;
            // forceRender updates the drawn controls, and forceSolution recomputes the output with
            // the new selections.
            this.forceRender();
            this.forceSolution();
        }

        #endregion IO

        /// <summary>
        /// Builds six rows of controls: a title, then type, shape, order and regularity, and
        /// finally the transition-pattern label with its checkbox.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);

            // VOLUME MESH TYPE
            attributes.layoutControl.addRow(1);

            CustomLabelControl lblType = new CustomLabelControl("lblMeshType", 20, 20, "Mesh type")
            {
                fillParent = true,
                title = true
            };
            lblType.font = GH_FontServer.StandardBold;
            lblType.tooltip = new CustomControlTooltip("Type menu", "Settings for the volume mesh type.");
            attributes.layoutControl.addControl(0, 0, lblType, TableLayoutJustify.Center);

            attributes.layoutControl.addRow(1);
            m_typeList = new CustomDropdownListControl("cboType")
            {
                fillParent = true
            };
            m_typeList.tooltip = new CustomControlTooltip("Type droplist", "Select a volume mesh type.");

            // The type tag lists every enum value in enum order, so a dropdown index is also an
            // index into this list.
            var allowedTypes = new List<VolumeMeshType>();
            foreach (VolumeMeshType type in Enum.GetValues(typeof(VolumeMeshType)))
            {
                m_typeList.addItem(type.getData().LongName);
                allowedTypes.Add(type);
            }
            m_typeList.tag = allowedTypes;
            m_typeList.SelectedIndexChanged += typeSelectionChanged;
            attributes.layoutControl.addControl(1, 0, m_typeList, TableLayoutJustify.Center);

            // VOLUME MESH SHAPE
            attributes.layoutControl.addRow(1);
            m_shapeList = new CustomDropdownListControl("cboShape")
            {
                fillParent = true
            };
            m_shapeList.tooltip = new CustomControlTooltip("Shape droplist", "Select a volume mesh shape.");
            m_shapeList.SelectedIndexChanged += shapeSelectionChanged;
            attributes.layoutControl.addControl(2, 0, m_shapeList, TableLayoutJustify.Center);

            // VOLUME MESH ORDER
            attributes.layoutControl.addRow(1);
            m_orderList = new CustomDropdownListControl("cboOrder")
            {
                fillParent = true
            };
            m_orderList.tooltip = new CustomControlTooltip("Order droplist", "Select the volume mesh element order.");
            m_orderList.SelectedIndexChanged += orderSelectionChanged;
            attributes.layoutControl.addControl(3, 0, m_orderList, TableLayoutJustify.Center);

            // VOLUME MESH REGULARITY
            attributes.layoutControl.addRow(1);
            m_regularityList = new CustomDropdownListControl("cboRegularity")
            {
                fillParent = true
            };
            m_regularityList.tooltip = new CustomControlTooltip("Regularity droplist", "Volume mesh regularity (inferred from the shape).");
            foreach (string regularity in m_regularityOptions)
            {
                m_regularityList.addItem(regularity);
            }
            // Regularity is display-only. The user cannot change it, and setRegularity sets it
            // from the type and shape.
            m_regularityList.enabled = false;
            attributes.layoutControl.addControl(4, 0, m_regularityList, TableLayoutJustify.Center);

            // The last row holds two cells weighted 4 to 1, with the label on the left and the
            // checkbox on the right.
            attributes.layoutControl.addRow(2, new double[] { 4, 1 });
            m_lblAllowTransPattern = new CustomLabelControl("lblAllowTransPattern", 140, 20, "Allow transition pattern")
            {
                fillParent = true
            };
            m_lblAllowTransPattern.horizontalAlign = StringAlignment.Near;
            var transitionalTooltip = new CustomControlTooltip("Allow transition pattern checkbox", "Enables/disables allowance for transitional pattern. Specifying mesh divisions disables this option.");
            m_lblAllowTransPattern.tooltip = transitionalTooltip;
            m_chkAllowTransPattern = new CustomCheckboxControl("chkAllowTransPattern");
            m_chkAllowTransPattern.tooltip = transitionalTooltip;
            attributes.layoutControl.addControl(5, 0, m_lblAllowTransPattern, TableLayoutJustify.Left);
            attributes.layoutControl.addControl(5, 1, m_chkAllowTransPattern, TableLayoutJustify.Right);
            m_chkAllowTransPattern.value = false;
            // The handler is attached after the initial value is set, so that assignment does not
            // force a solution.
            m_chkAllowTransPattern.ValueChanged += allowTransPatternChanged;

            // INIT MESH TYPE
            m_typeList.selectItem(LPIVolumeMesh.getDefaultType().getData().LongName);

            // TRACK CHANGES
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        /// <summary>
        /// Any checkbox change recomputes the output.
        /// </summary>
        private void allowTransPatternChanged(object sender, EventArgs e)
        {
            this.forceSolution();
        }

        /// <summary>
        /// A new shape can switch the mesh between regular and irregular, so regularity is updated
        /// before re-solving.
        /// </summary>
        private void shapeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            setRegularity();
            this.forceSolution();
        }

        /// <summary>
        /// Set regularity depending on whether a shape supports regular or irregular meshes.
        /// </summary>
        private void setRegularity()
        {
            // Index 0 selects Regular and index 1 selects Irregular, matching the positions in
            // m_regularityOptions.
            VolumeMeshType type = getSelectedMeshType();
            VolumeMeshShape shape = getSelectedShape();
            if (LPIVolumeMesh.shapeAllowsRegular(type, shape))
            {
                m_regularityList.selectedIndex = 0;
            }
            else
            {
                m_regularityList.selectedIndex = 1;
            }
        }

        /// <summary>
        /// A new element order affects no other control, so it only needs a new solution.
        /// </summary>
        private void orderSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            this.forceSolution();
        }

        /// <summary>
        /// Rebuilds the shape and order lists for the newly selected type and resets both to their
        /// first entry.
        /// </summary>
        private void typeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            VolumeMeshType selectedType = getSelectedMeshType();

            // update shapes
            m_shapeList.clearItems();

            // The array is stored in the tag so getSelectedShape and updateControls can map
            // dropdown indexes back to shapes.
            VolumeMeshShape[] shapes = LPIVolumeMesh.getAllowedShapesFor(selectedType);
            foreach (VolumeMeshShape shape in shapes)
            {
                m_shapeList.addItem(shape.ToString());
            }
            m_shapeList.tag = shapes;
            // shapeSelectionChanged is detached while the index is reset, so regularity is updated
            // once below rather than through that event as well.
            m_shapeList.SelectedIndexChanged -= shapeSelectionChanged;
            m_shapeList.selectedIndex = 0;
            m_shapeList.SelectedIndexChanged += shapeSelectionChanged;

            // update regularity
            setRegularity();

            // update element order
            m_orderList.clearItems();

            // Element orders depend only on the type and are stored in the tag the same way as
            // shapes.
            VolumeMeshElementOrder[] orders = LPIVolumeMesh.getAllowedElementOrdersFor(selectedType);
            foreach (VolumeMeshElementOrder order in orders)
            {
                m_orderList.addItem(order.ToString());
            }
            m_orderList.tag = orders;
            m_orderList.selectedIndex = 0;
        }

        /// <summary>
        /// Maps the dropdown index to a type through the tag list, which CreateAttributes filled in
        /// the same order as the items.
        /// </summary>
        private VolumeMeshType getSelectedMeshType()
        {
            var allowedTypes = m_typeList.tag as List<VolumeMeshType>;
            VolumeMeshType selectedType = allowedTypes[m_typeList.selectedIndex];

            return selectedType;
        }

        /// <summary>
        /// Reads the order through the tag array. The tag must match the items shown, and
        /// typeSelectionChanged keeps them in step.
        /// </summary>
        private VolumeMeshElementOrder getSelectedElementOrder()
        {
            VolumeMeshElementOrder[] allowedOrders = m_orderList.tag as VolumeMeshElementOrder[];
            VolumeMeshElementOrder selectedOrder = allowedOrders[m_orderList.selectedIndex];

            return selectedOrder;
        }

        /// <summary>
        /// Reads the shape through the tag array. The index is valid only while the tag matches the
        /// list items set by typeSelectionChanged.
        /// </summary>
        private VolumeMeshShape getSelectedShape()
        {
            var allowedShapes = m_shapeList.tag as VolumeMeshShape[];
            VolumeMeshShape selectedShape = allowedShapes[m_shapeList.selectedIndex];

            return selectedShape;
        }

        /// <summary>
        /// Selects the given type if the dropdown holds it, and otherwise the first type.
        /// </summary>
        private void trySelectMeshType(VolumeMeshType meshType)
        {
            var allowedTypes = m_typeList.tag as List<VolumeMeshType>;
            int index = allowedTypes.IndexOf(meshType);

            if (index >= 0)
            {
                m_typeList.selectedIndex = index;
            }
            else
            {
                m_typeList.selectedIndex = 0;
            }
        }
    }
}
