/*
 * Lets the user pick a structural section from a library through three linked dropdowns (country,
 * category, type) and outputs it as a section, optionally renamed, together with its area. The
 * library is loaded on demand by tryLoadLibrary, which both the constructor and CreateAttributes
 * call, and the m_couldLoadLibrary flag it sets decides whether the lists are filled, whether
 * getSelectedSection queries anything and whether SolveInstance runs. Each selection handler
 * refills the next list from the current selections and selects its first entry, and a type change
 * reruns the solution. Write saves the three selected strings, and Read looks them up again and
 * reselects them while undo recording is paused.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.Goos;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using pelrora.Common;
using pelrora.Parameters;
using Grasshopper;
using GH_IO.Serialization;
using pelrora.Properties;

namespace pelrora.Components
{
    public class LibrarySectionComponent : LorvilorComponent
    {
        #region COMPONENT ATTRIBUTES
        public static readonly string COMPONENT_LONG_NAME = "Library section";
        /// <summary>
        /// Index set on the country list once it is filled, so a new component starts on the first
        /// country returned by the library.
        /// </summary>
        private const int DEFAULT_SELECTED_COUNTRY = 0;

        /// <summary>
        /// Keys under which Write stores and Read looks up the three selected strings; the key text
        /// differs from the field names, and changing it would stop documents already saved with
        /// these keys from restoring their selection.
        /// </summary>
        private readonly string STORED_SECTION_COUNTRY = "Stored_Material_Type";
        private readonly string STORED_SECTION_CATEGORY = "Stored_Material_Region";
        private readonly string STORED_SECTION_TYPE = "Stored_Material_Grade";
        #endregion

        #region COMPONENT LIFECYCLE METHODS
        /// <summary>
        /// Loads the library before any attributes exist so the first solve can already report a
        /// load failure; the later call from CreateAttributes does nothing once loading has
        /// succeeded.
        /// </summary>
        public LibrarySectionComponent() : base(
            COMPONENT_LONG_NAME, "LibMat", 
            "Select a section from the LORVILOR library.", "LORVILOR", "2.Attributes")
        {
            tryLoadLibrary();
            
            if (!m_couldLoadLibrary)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, 
                    "Could not load section library from a LORVILOR installation.");
            }
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }

        protected override Bitmap Icon
        {
            get { return Resources.library_section_book; }
        }

        /// <summary>
        /// Grasshopper matches saved components by this id, so changing it detaches this class from
        /// existing documents.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("34d350ee-41a3-447c-8212-a902c6aa048e"); }
        }

        public override string pdfDestinationName
        {
            get { return "nd_library_section"; }
        }

        /// <summary>
        /// Registers with the model-units tracker for this document; the canvas check skips scale
        /// setup when no canvas is active.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            ModelUnitsAwareComponents.registerComponent(document, this);

            if (Instances.ActiveCanvas != null)
            {
                CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
            }

            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            ModelUnitsAwareComponents.deregisterComponent(document, this);
            // The null-conditional call lets removal go ahead even when the layout control was
            // never created.
            attributes.layoutControl?.Dispose();
            base.RemovedFromDocument(document);
        }
        #endregion

        #region PARAMETER SETTINGS
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Section name.", GH_ParamAccess.item);
            // When Name is not connected, SolveInstance keeps the library section's own name.
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new SectionParameter(), 
                "Section", "Sec", 
                "Section for a line member.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Area", "A", "Section area.", GH_ParamAccess.item);
        }
        #endregion

        #region SOLVER
        /// <summary>
        /// Produces no output when the library is missing or nothing is selected. A section without
        /// geometry gets an error message, but solving still goes on and outputs it.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!m_couldLoadLibrary)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not load section library from a LORVILOR installation.");
                return;
            }

            var lpiSection = getSelectedSection();

            if (lpiSection == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "No section selected.");
                return;
            }

            // A null associated section also yields null here and is reported the same way as
            // missing geometry.
            if (((LPISection)lpiSection.associatedSection)?.sectionGeometry == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Selected section has no available preview.");
            }

            string overrideName = lpiSection.name;

            // overrideName starts as the library name, and GetData leaves it unchanged and returns
            // false when no name is supplied. A supplied name that is empty or whitespace, such as
            // "  ", stops the solve with no output.
            if (DA.GetData(0, ref overrideName)
                && string.IsNullOrWhiteSpace(overrideName))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Name cannot be empty.");
                return;
            }

            // Builds a new section that keeps the library entry's country, category, type and
            // associated section but carries the chosen name, so the library's own entry keeps its
            // name.
            var namedSection = new LPILibrarySection(overrideName,
                lpiSection.country, lpiSection.category, lpiSection.type,
                lpiSection.associatedSection);

            var lorvilorSection = new SectionGoo(namedSection);

            DA.SetData(0, lorvilorSection);

            double area = Helpers.getSectionArea(namedSection);

            // The Area output is set only for a positive area; for zero or a negative result it
            // stays empty while the section is still output.
            if (area > 0.0)
            {
                DA.SetData(1, area);
            }
        }
        #endregion

        #region SAVE & LOAD COMPONENT
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            var section = getSelectedSection();

            // With no selection nothing is written here, so a later Read finds no stored selection
            // and the lists keep the selection made when the attributes were built.
            if (section != null)
            {
                writer.SetString(STORED_SECTION_COUNTRY, section.country);
                writer.SetString(STORED_SECTION_CATEGORY, section.category);
                writer.SetString(STORED_SECTION_TYPE, section.type);
            }

            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Prevents Read() from polluting the undo stack.
            CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);

            // Without a library the stored strings cannot be matched, so they are not read at all.
            if (m_couldLoadLibrary)
            {
                try
                {
                    string selectedCountry = reader.GetString(this.STORED_SECTION_COUNTRY);
                    string selectedCategory = reader.GetString(this.STORED_SECTION_CATEGORY);
                    string selectedType = reader.GetString(this.STORED_SECTION_TYPE);

                    // The stored triple is looked up in the loaded library so that only a
                    // combination that still exists is reselected; anything that throws along the
                    // way leaves the current selection.
                    LPILibrarySection? matchingSection =
                        LorvilorSectionLibrary.getSectionWith(selectedCountry, selectedCategory, selectedType);

                    if (matchingSection != null)
                    {
                        // Country, then category, then type: each list's contents are built from
                        // the lists above it by the change handlers, so this order follows that
                        // cascade.
                        m_countryList.selectItem(matchingSection.country);
                        m_categoryList.selectItem(matchingSection.category);
                        m_typeList.selectItem(matchingSection.type);
                    }
                }
                catch { /* Keep defaults. */ }
            }

            // Start recording undo operations for the UI.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);

            return base.Read(reader);
        }
        #endregion

        #region WIDGETS
        /// <summary>
        /// Field initializers run before the constructor body, so the constructor's tryLoadLibrary
        /// call always starts from false.
        /// </summary>
        private bool m_couldLoadLibrary = false;
        private CustomDropdownListControl m_countryList;
        private CustomDropdownListControl m_categoryList;
        private CustomDropdownListControl m_typeList;

        /// <summary>
        /// Builds three rows, country at row 0, category at row 1 and type at row 2, and attaches
        /// each handler before any list is filled. Calling tryLoadLibrary again covers the case
        /// where the constructor's attempt failed.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new CustomControlsAttributes(this);

            tryLoadLibrary();

            /* COUNTRY DROPDOWN LIST. */
            attributes.layoutControl.addRow(1);

            m_countryList = new CustomDropdownListControl("cboCountry")
            {
                fillParent = true
            };

            m_countryList.tooltip = new CustomControlTooltip(
                "Country droplist",
                "Select a country to filter sections for.");

            m_countryList.SelectedIndexChanged += countrySelectionChanged;

            this.attributes.layoutControl.addControl(0, 0, m_countryList, TableLayoutJustify.Center);

            /* CATEGORY DROPDOWN LIST. */
            attributes.layoutControl.addRow(1);

            m_categoryList = new CustomDropdownListControl("cboCategory")
            {
                fillParent = true
            };

            m_categoryList.tooltip = new CustomControlTooltip(
                "Category droplist",
                "Select a section category.");

            m_categoryList.SelectedIndexChanged += categorySelectionChanged;

            this.attributes.layoutControl.addControl(1, 0, m_categoryList, TableLayoutJustify.Center);

            /* TYPE DROPDOWN LIST. */
            attributes.layoutControl.addRow(1);

            m_typeList = new CustomDropdownListControl("cboType")
            {
                fillParent = true
            };

            m_typeList.tooltip = new CustomControlTooltip(
                "Type droplist",
                "Select a section type for the specified category.");

            m_typeList.SelectedIndexChanged += typeSelectionChanged;

            this.attributes.layoutControl.addControl(2, 0, m_typeList, TableLayoutJustify.Center);

            /* POPULATE LISTS. */
            if (m_couldLoadLibrary)
            {
                var countries = LorvilorSectionLibrary.getSectionCountries();

                foreach (var country in countries)
                {
                    m_countryList.addItem(country);
                }

                m_countryList.selectedIndex = DEFAULT_SELECTED_COUNTRY;
            }

            // Start recording undo operations for the UI.
            CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
        }

        private void countrySelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            // Clearing before refilling keeps categories of the previous country from staying in
            // the list. The entries appear in the set's enumeration order, which a HashSet does
            // not define as sorted.
            HashSet<string> categories = LorvilorSectionLibrary.getCategoriesFor(m_countryList.selectedItem);

            m_categoryList.clearItems();

            foreach (var category in categories)
            {
                m_categoryList.addItem(category);
            }

            m_categoryList.selectedIndex = 0;
        }

        private void categorySelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            // Types are filtered by both the selected country and the selected category, so a
            // category name shared by two countries can give different type lists.
            HashSet<string> sectionTypes = LorvilorSectionLibrary.getTypesFor(
                m_countryList.selectedItem, m_categoryList.selectedItem);

            m_typeList.clearItems();

            foreach (var type in sectionTypes)
            {
                m_typeList.addItem(type);
            }

            m_typeList.selectedIndex = 0;
        }

        private void typeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
        {
            // Only the type change reruns the solution; country and category changes reach it
            // through the type list they refill.
            this.forceSolution();
        }

        /* HELPERS */
        private LPILibrarySection? getSelectedSection()
        {
            // Returns null without touching the lists when the library is not loaded; otherwise
            // the result is whatever section matches the three current selections, and callers
            // treat null as nothing selected.
            if (!m_couldLoadLibrary)
                return null;

            var section = LorvilorSectionLibrary.getSectionWith(
                m_countryList.selectedItem, m_categoryList.selectedItem, m_typeList.selectedItem);

            return section;
        }

        /// <summary>
        /// Does work only while the flag is false, so repeated calls cost nothing after a success.
        /// The first load call gets an empty path; if that fails, it falls back to the library file
        /// in the plugin directory, and a missing plugin directory leaves the flag false.
        /// </summary>
        private void tryLoadLibrary()
        {
            if (!m_couldLoadLibrary)
            {
                m_couldLoadLibrary = LorvilorSectionLibrary.load("");

                if (!m_couldLoadLibrary)
                {
                    string? pluginDirectory = Helpers.tryGetPluginDirectory();

                    if (string.IsNullOrEmpty(pluginDirectory))
                    {
                        m_couldLoadLibrary = false;
                        return;
                    }
                        
                    // For a plugin directory P this builds P/libs/SectionLibraries.lsv.
                    string sectionsDatabaseFile = System.IO.Path.Combine(pluginDirectory, "libs", "SectionLibraries.lsv");

                    m_couldLoadLibrary = LorvilorSectionLibrary.load(sectionsDatabaseFile);
                }
            }
        }
        #endregion
    }
}
