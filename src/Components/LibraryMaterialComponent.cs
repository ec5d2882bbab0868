/*
 * Lets the user pick a material from an installed material library through four cascading
 * drop-down lists: type, region, standard and grade. The library is loaded into shared state, and
 * a load flag guards its use. Choosing an item in one list refills the lists after it through the
 * selection handlers. The grade handler then re-solves the component, which looks up the chosen
 * combination, outputs it as a material and reports its density in model units. The four chosen
 * strings are saved with the document and restored into the lists on load, with undo recording
 * paused meanwhile.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using BIMExport.LPIModelObjects;
using Grasshopper;
using Grasshopper.Kernel;
using pelrora.Common;
using pelrora.Converter;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;

namespace pelrora.Components
{
    public class LibraryMaterialComponent : LorvilorComponent
    {
        #region Fields

        /// <summary>
        /// Index, in the order the library returns its material types, that is selected when the
        /// attributes are first created.
        /// </summary>
        private const int DEFAULT_SELECTED_TYPE = 11;
        /// <summary>
        /// Set by tryLoadLibrary, and once true it stays true. The solve, the selection lookup,
        /// attribute setup and document reading all check it before using the library.
        /// </summary>
        private bool m_couldLoadLibrary = false;
        private CustomDropdownListControl m_materialTypeList;
        private CustomDropdownListControl m_regionList;
        private CustomDropdownListControl m_gradeList;
        private CustomDropdownListControl m_standardList;

        #endregion

        #region Constants

        public static readonly string COMPONENT_LONG_NAME = "Library material";
        private readonly string STORED_MATERIAL_TYPE = "Stored_Material_Type";
        private readonly string STORED_MATERIAL_REGION = "Stored_Material_Region";
        private readonly string STORED_MATERIAL_GRADE = "Stored_Material_Grade";
        private readonly string STORED_MATERIAL_STANDARD = "Stored_Material_Standard";

        #endregion

        public LibraryMaterialComponent() : base(
            COMPONENT_LONG_NAME, "LibMat", "Select a material from the LORVILOR library.", "LORVILOR", "2.Attributes")
        {
            // A failed load here only adds a message; SolveInstance repeats the error on every
            // solve while the flag stays false.
            tryLoadLibrary();
            if (!m_couldLoadLibrary)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Could not load material library from a LORVILOR installation.");
        }

        #region Component methods

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override Bitmap Icon => Resources.library_material_book;

        public override Guid ComponentGuid => new Guid("{08cc3f35-a498-48e9-afa6-e3f7b58ab623}");

        public override string pdfDestinationName => "nd_library_material";

        public override void AddedToDocument(GH_Document document)
        {
            // Registration here is matched by the deregistration in RemovedFromDocument.
            ModelUnitsAwareComponents.registerComponent(document, this);

            // The scale factor for custom control drawing is set up only when a canvas is active.
            if (Instances.ActiveCanvas != null)
                CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);

            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            ModelUnitsAwareComponents.deregisterComponent(document, this);
            // The null-conditional skips disposal when the attributes hold no layout control.
            attributes.layoutControl?.Dispose();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Material name.", GH_ParamAccess.item);
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MaterialParameter(), "Material", "Mat", "Defines a LORVILOR material.",
                GH_ParamAccess.item);
            pManager.AddNumberParameter("Density", "ρ", "Material density.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!m_couldLoadLibrary)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not load material library from a LORVILOR installation.");
                return;
            }

            var selectedMaterial = getSelectedMaterial();
            // A null lookup result ends the solve with only a warning, and no output is set.
            if (selectedMaterial == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No material selected.");
                return;
            }

            var name = selectedMaterial.name;
            // The library entry's name is the default; a connected Name overrides it, and GetData
            // leaves it untouched when nothing is connected.
            if (DA.GetData(0, ref name) && string.IsNullOrWhiteSpace(name))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Name cannot be empty.");
                return;
            }

            var materialToUse = new LPILibraryMaterial(name, selectedMaterial.type, selectedMaterial.region,
                selectedMaterial.standard, selectedMaterial.grade, selectedMaterial.associatedMaterial);
            var material = new MaterialGoo(materialToUse);
            DA.SetData(0, material);

            if (materialToUse.associatedMaterial != null)
            {
                // Divides by the cube of one metre expressed in model units, so a density per
                // cubic metre becomes a density per cubic model unit. In millimetres the factor is
                // 1000, so 7850 becomes 7850 / 1e9 = 7.85e-6. The density output stays empty
                // without an associated material.
                var lengthFactor = GHUnitsConverter.convertLengthMToModelUnits(1);
                DA.SetData(1, materialToUse.associatedMaterial.density / BIMExport.MathHelpers.pow(lengthFactor, 3));
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            var selectedMaterial = getSelectedMaterial();
            // Nothing is written when the current selection resolves to no material; the base
            // class state is written in either case.
            if (selectedMaterial != null)
            {
                writer.SetString(STORED_MATERIAL_TYPE, selectedMaterial.type);
                writer.SetString(STORED_MATERIAL_REGION, selectedMaterial.region);
                writer.SetString(STORED_MATERIAL_STANDARD, selectedMaterial.standard);
                writer.SetString(STORED_MATERIAL_GRADE, selectedMaterial.grade);
            }

            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Undo recording is paused while the saved selection is replayed into the lists, so
            // loading a document adds no undo steps. It is resumed before the base class reads its
            // own state.
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);
            if (m_couldLoadLibrary)
            {
                try
                {
                    // Any exception while reading the keys, looking up the material or selecting
                    // items is caught and ignored, leaving the lists as they were.
                    var type = reader.GetString(STORED_MATERIAL_TYPE);
                    var region = reader.GetString(STORED_MATERIAL_REGION);
                    var standard = reader.GetString(STORED_MATERIAL_STANDARD);
                    var grade = reader.GetString(STORED_MATERIAL_GRADE);
                    var material = LorvilorMaterialLibrary.getMaterialWith(type, region, standard, grade);

                    if (material != null)
                    {
                        // Selection is restored from top to bottom, because each list's contents
                        // depend on the choice in the list above it.
                        m_materialTypeList.selectItem(material.type);
                        m_regionList.selectItem(material.region);
                        m_standardList.selectItem(material.standard);
                        m_gradeList.selectItem(material.grade);
                    }
                }
                catch { }
            }
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
            return base.Read(reader);
        }

        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);

            // The library is loaded here as well, guarded by the flag, so the type list can be
            // filled regardless of whether the constructor body has run yet.
            tryLoadLibrary();

            // Rows 0 to 3 hold the type, region, standard and grade lists in that order; each
            // addRow precedes the addControl that targets the new row.
            attributes.layoutControl.addRow(1);
            m_materialTypeList = new CustomDropdownListControl("cboMaterialType") { fillParent = true };
            m_materialTypeList.tooltip =
                new CustomControlTooltip("Material type droplist", "Select a material type.");
            m_materialTypeList.SelectedIndexChanged += new EventHandler<DropdownListSelectedIndexChangedEventArgs>(typeSelectionChanged);
            attributes.layoutControl.addControl(0, 0, m_materialTypeList, TableLayoutJustify.Center);

            attributes.layoutControl.addRow(1);
            m_regionList = new CustomDropdownListControl("cboRegion") { fillParent = true };
            m_regionList.tooltip =
                new CustomControlTooltip("Region droplist", "Select a region.");
            m_regionList.SelectedIndexChanged += new EventHandler<DropdownListSelectedIndexChangedEventArgs>(regionSelectionChanged);
            attributes.layoutControl.addControl(1, 0, m_regionList, TableLayoutJustify.Center);

            attributes.layoutControl.addRow(1);
            m_standardList = new CustomDropdownListControl("cboStandard") { fillParent = true };
            m_standardList.tooltip =
                new CustomControlTooltip("Standard droplist", "Select a standard.");
            m_standardList.SelectedIndexChanged += new EventHandler<DropdownListSelectedIndexChangedEventArgs>(standardSelectionChanged);
            attributes.layoutControl.addControl(2, 0, m_standardList, TableLayoutJustify.Center);

            attributes.layoutControl.addRow(1);
            m_gradeList = new CustomDropdownListControl("cboGrade") { fillParent = true };
            m_gradeList.tooltip =
                new CustomControlTooltip("Grade droplist", "Select a material grade.");
            m_gradeList.SelectedIndexChanged += new EventHandler<DropdownListSelectedIndexChangedEventArgs>(gradeSelectionChanged);
            attributes.layoutControl.addControl(3, 0, m_gradeList, TableLayoutJustify.Center);

            // When the library failed to load, nothing is added and all four lists stay empty.
            if (m_couldLoadLibrary)
            {
                var types = LorvilorMaterialLibrary.getMaterialTypes();
                foreach (var type in types)
                    m_materialTypeList.addItem(type);
                m_materialTypeList.selectedIndex = DEFAULT_SELECTED_TYPE;
            }

            // Undo recording starts only after the default selection is in place, so the initial
            // choices are not undoable steps.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        private void typeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            // The current region is remembered before the list is cleared, so it can be kept if
            // the new type also offers it.
            var previousRegionSelection = m_regionList.selectedIndex >= 0 ? m_regionList.selectedItem : "";

            var regions = LorvilorMaterialLibrary.getRegionsFor(m_materialTypeList.selectedItem);
            m_regionList.clearItems();
            foreach (var region in regions)
                m_regionList.addItem(region);

            var regionChanged = false;
            var localeRegion = BIMExport.Common.WindowsInterop.GeoLocation.getRegionFromLocale();

            // The region is chosen in this order: the previous region if the new list has it, then
            // the locale's region but only when there was no previous selection, otherwise the
            // first entry, or -1 for an empty list. For example, switching to a type that lacks
            // the previous region falls back to index 0 without trying the locale.
            if (!string.IsNullOrEmpty(previousRegionSelection))
            {
                if (regions.Contains(previousRegionSelection))
                {
                    m_regionList.selectItem(previousRegionSelection);
                    regionChanged = true;
                }
            }
            else
            {
                if (regions.Contains(localeRegion))
                {
                    m_regionList.selectItem(localeRegion);
                    regionChanged = true;
                }
            }

            if (!regionChanged)
            {
                if (m_regionList.items.Count > 0)
                    m_regionList.selectedIndex = 0;
                else
                    m_regionList.selectedIndex = -1;
            }
        }

        private void regionSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            var standards =
                LorvilorMaterialLibrary.getStandardsFor(m_materialTypeList.selectedItem, m_regionList.selectedItem);

            m_standardList.clearItems();
            foreach (var standard in standards)
                m_standardList.addItem(standard);

            if (m_standardList.items.Count == 0)
            {
                m_standardList.selectedIndex = -1;
            }
            else if (m_standardList.items.Count == 1)
            {
                m_standardList.selectedIndex = 0;
            }
            else
            {
                // With several standards and a first entry of "(None)", the second entry is
                // chosen. With exactly one entry, even "(None)", that entry is taken.
                if (m_standardList.items.First() == "(None)")
                    m_standardList.selectedIndex = 1;
                else
                    m_standardList.selectedIndex = 0;
            }
        }

        private void standardSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            var grades = LorvilorMaterialLibrary.getGradesFor(m_materialTypeList.selectedItem, m_regionList.selectedItem, m_standardList.selectedItem);
            m_gradeList.clearItems();
            foreach (var grade in grades)
                m_gradeList.addItem(grade);

            if (m_gradeList.items.Count < 1)
                m_gradeList.selectedIndex = -1;
            else
                m_gradeList.selectedIndex = 0;
        }

        private void gradeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            // Only a grade change starts a new solution, so the output is recomputed once the
            // cascade reaches the last list.
            this.forceSolution();
        }

        private LPILibraryMaterial getSelectedMaterial()
        {
            if (!m_couldLoadLibrary)
                return null;

            // The lookup key is the selected text of all four lists.
            return LorvilorMaterialLibrary.getMaterialWith(m_materialTypeList.selectedItem, m_regionList.selectedItem, m_standardList.selectedItem, m_gradeList.selectedItem);
        }

        private void tryLoadLibrary()
        {
            if (!m_couldLoadLibrary)
            {
                // Loading is tried twice: first the library's loader is called with an empty path,
                // then with materials.lsv under libs in the plugin directory. The flag stays false
                // if the plugin directory cannot be found. Once a load succeeds, later calls do
                // nothing.
                m_couldLoadLibrary = LorvilorMaterialLibrary.load("", false);
                if (!m_couldLoadLibrary)
                {
                    var pluginDir = Helpers.tryGetPluginDirectory();
                    if (string.IsNullOrEmpty(pluginDir))
                    {
                        m_couldLoadLibrary = false;
                        return;
                    }
                    var materialFilePath = Path.Combine(pluginDir, "libs", "materials.lsv");
                    m_couldLoadLibrary = LorvilorMaterialLibrary.load(materialFilePath, false);
                }
            }
        }
        #endregion
    }
}
