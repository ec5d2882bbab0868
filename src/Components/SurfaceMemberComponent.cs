/*
 * Turns a list of breps plus optional materials, sections, a surface mesh, other attributes and
 * group names into surface members for a LORVILOR model, one per surface the brep converter
 * returns. SolveInstance reads the six inputs by index and rejects empty or null entries and
 * materials or sections that share an analysis. It then splits the group text into a set. Before
 * converting, needModified compares the inputs with the snapshot fields saved at the end of the
 * last successful solve, and a new tick timestamp is taken only when something differs; every
 * emitted member carries that timestamp.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using pelrora.Common;
using pelrora.Goos;
using pelrora.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BIMExport.LPIGeometry;
using pelrora.Converter;
using pelrora.DataModels;
using BIMExport.LPIModelObjects;
using Rhino.Geometry;

namespace pelrora.Components
{
    /// <summary>
    /// Grasshopper component for creating a surface member with a pre-existing surface mesh.
    /// </summary>
    public class SurfaceMemberComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Surface member";

        // State to keep track of the last solve to avoid the component firing its update if the inputs are the same as last time
        private LPISurfaceMesh m_lastMesh;
        /// <summary>
        /// CRCs of the breps kept in the last successful solve; as a set, two breps with equal CRCs
        /// count once.
        /// </summary>
        private HashSet<uint> m_lastBrepCRCs = new();
        private List<MaterialGoo> m_lastMaterials = new();
        private List<SurfaceSectionGoo> m_lastSections = new();
        private List<IGH_Goo> m_lastOtherAttributes = new();
        private HashSet<string> m_lastGroups = new();
        /// <summary>
        /// DateTime.Now ticks at the last detected input change. It stays -1 until needModified
        /// first reports a difference and is reused unchanged while inputs stay the same.
        /// </summary>
        private long m_lastModified = -1;

        /// <summary>
        /// Creates a new instance of the <see cref="SurfaceMemberComponent"/> class with default settings.
        /// </summary>
        public SurfaceMemberComponent()
          : base(COMPONENT_LONG_NAME, "SurfMember",
            "Create a LORVILOR surface member with all of its attributes.",
            "LORVILOR", "1.Members")
        {
        }

        /// <inheritdoc/>
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <inheritdoc/>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.surface_member;

        /// <inheritdoc/>
        public override Guid ComponentGuid => new Guid("3e477c54-46e2-4034-9ff3-0e998d6e9410");

        /// <inheritdoc/>
        public override string pdfDestinationName => "nd_surface_member";

        /// <inheritdoc/>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The order of these calls fixes the input indices: 0 brep, 1 material, 2 section, 3
            // mesh, 4 other attributes, 5 groups. SolveInstance reads them by these numbers, so a
            // reorder here must be mirrored there.
            pManager.AddBrepParameter("Brep", "Brp", "Brep object for the surface geometry.", GH_ParamAccess.list);
            string materialDescription = ComponentTooltips.buildInputParameterTooltipDescription("Member material, which can be assigned multiple times for separate analyses.", false,
                IsotropicMaterialComponent.COMPONENT_LONG_NAME, LibraryMaterialComponent.COMPONENT_LONG_NAME, AssignMaterialComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new MaterialParameter(), "Material", "Mat", materialDescription, GH_ParamAccess.list);
            string sectionDescription = ComponentTooltips.buildInputParameterTooltipDescription("Member section, which can be assigned multiple times for separate analyses.", false,
                SurfaceSectionComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new SurfaceSectionParameter(), "Section", "Sec", sectionDescription, GH_ParamAccess.list);
            string meshDescription = ComponentTooltips.buildInputParameterTooltipDescription("Surface mesh for the member.", false,
                SurfaceMeshComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new SurfaceMeshParameter(), "Mesh", "Msh", meshDescription, GH_ParamAccess.item);
            string attributesDescription = ComponentTooltips.buildInputParameterTooltipDescription("Other attributes assigned to the member.", false,
                ReferAttributeComponent.COMPONENT_LONG_NAME, CustomAttributeComponent.COMPONENT_LONG_NAME, ActivateDeactivateComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new OtherAttributeParameter(), "Other attributes", "Attrs", attributesDescription, GH_ParamAccess.list);
            pManager.AddTextParameter("Groups", "Grps", "Define group names to add this member to.", GH_ParamAccess.list);

            // Every input except the brep list at index 0 is optional.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        /// <inheritdoc/>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new SurfaceMemberParameter(), "Surface member", "Mem", "Surface member for a LORVILOR model.",
                GH_ParamAccess.list);
            // This echoes the breps after invalid ones are dropped, not the raw input list.
            pManager.AddBrepParameter("Brep", "Brp", "Outputs the input member breps for convenience.", GH_ParamAccess.list);
        }

        /// <inheritdoc/>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Brep> breps = new();
            List<MaterialGoo> materials = new();
            List<SurfaceSectionGoo> sections = new();
            LPISurfaceMesh? surfaceMesh = null;
            List<IGH_Goo> otherAttributes = new();
            List<string> groups = new();
            bool invalidInput = false;

            // Brep is mandatory input
            if (!DA.GetDataList(0, breps)) return;

            // The error fires only when the read reports success but the list holds no items; a
            // failed read just leaves the list empty.
            if (DA.GetDataList(1, materials) && materials.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid material specified.");
                invalidInput = true;
            }

            if (DA.GetDataList(2, sections) && sections.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid section specified.");
                invalidInput = true;
            }

            // The same rule applies to the single mesh item: a successful read that still leaves
            // the value null is an error.
            if (DA.GetData(3, ref surfaceMesh!) && surfaceMesh == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid surface mesh specified.");
                invalidInput = true;
            }
            DA.GetDataList(4, otherAttributes);
            DA.GetDataList(5, groups);

            // Validate brep input is not empty
            if (breps.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one brep or surface must be specified.");
                invalidInput = true;
            }

            // Validate the materials
            if (materials.Any(m => m == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one of the materials specified are invalid.");
                invalidInput = true;
            }

            // Validate the sections
            if (sections.Any(s => s == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one of the sections specified are invalid.");
                invalidInput = true;
            }

            // Remove any invalid breps
            breps = breps.Where(b => b != null && b.isValid(out _)).ToList();

            // If any invalid inputs, early exit
            if (invalidInput) return;

            // Counting distinct analysis values detects sharing: materials tagged with analyses A,
            // A and B give a set of 2 against a list of 3, so the error below is raised.
            int materialCount = materials.Select(m => m.analysis).ToHashSet().Count;
            int sectionCount = sections.Select(s => s.analysis).ToHashSet().Count;
            // Ensure different materials are specified for different analyses
            if (materialCount != materials.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Different materials must be assigned to different analyses.");
                invalidInput = true;
            }

            // ensure different sections are specified for different analyses
            if (sectionCount != sections.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Different sections must be assigned to different analyses.");
                invalidInput = true;
            }

            // Early exit if invalid input
            if (invalidInput) return;

            // Remove duplicated groups
            HashSet<string> filteredGroups = new();
            foreach (string g in groups)
            {
                // One entry may hold several names on separate lines. For example, entries "a" and
                // "a" newline "b" split into pieces a, a and b, which the set reduces to {a, b}.
                string[] gs = g.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                filteredGroups.UnionWith(gs);
            }

            // See if the inputs are different - if they are, update the modified time
            if (needModified(breps, materials, sections, surfaceMesh, otherAttributes, filteredGroups))
                m_lastModified = DateTime.Now.Ticks;

            // All inputs are now validated, so we can do the conversion to generate an LPI surface member
            List<SurfaceMemberGoo> surfaceMembers = new();
            bool needConversion = false;
            foreach (Brep brep in breps)
            {
                // One brep may yield several surfaces, each paired with the face it came from;
                // logs collects the converter's messages for that brep.
                List<(LPISurface, BrepFace)>? surfaces = GeometryConversions.rhinoBrepToLPISurfaces(brep, out List<(GH_RuntimeMessageLevel protoLevel, string protoMessage)>? logs);
                if (logs != null)
                {
                    logs.ForEach(m => AddRuntimeMessage(m.protoLevel, m.protoMessage));
                    // Any warning or error sets the flag that adds a single subdivision hint after
                    // all breps are processed.
                    if (logs.Any(m => m.protoLevel == GH_RuntimeMessageLevel.Warning || m.protoLevel == GH_RuntimeMessageLevel.Error))
                        needConversion = true;
                }

                // A brep whose log contains an error contributes no members; with only lower-level
                // messages, its surfaces are still used.
                if (!logs.Any(m => m.protoLevel == GH_RuntimeMessageLevel.Error))
                {
                    // Every member shares the same material, section, mesh, attribute and group
                    // inputs, and also gets its face, this component's InstanceGuid and the
                    // current modification ticks.
                    foreach ((LPISurface, BrepFace) s in surfaces)
                        surfaceMembers.Add(new(new GHSurfaceMember(s.Item1, materials, sections, surfaceMesh, otherAttributes, filteredGroups), s.Item2, InstanceGuid, m_lastModified));
                }
            }

            if (needConversion)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Try to subdivide the surfaces to fix the conversion issues.");

            DA.SetDataList(0, surfaceMembers);
            DA.SetDataList(1, breps);

            // The snapshot is saved only here, after the outputs are set. The early returns above
            // leave the previous snapshot in place.
            m_lastBrepCRCs = Utils.getGeometryCRCs(breps);
            m_lastMaterials = materials;
            m_lastSections = sections;
            m_lastMesh = surfaceMesh;
            m_lastOtherAttributes = otherAttributes;
            m_lastGroups = filteredGroups;
        }

        /// <summary>
        /// Returns true at the first difference between the current inputs and the snapshot,
        /// checking counts before membership. Materials, sections and attributes are matched with
        /// List.Contains, so the result depends on those types' Equals, and the mesh uses the
        /// default comparer of LPISurfaceMesh. On the first solve the snapshot is empty and the
        /// stored mesh is null, so any non-empty input counts as a change.
        /// </summary>
        private bool needModified(List<Brep> breps,
            List<MaterialGoo> materials,
            List<SurfaceSectionGoo> sections,
            LPISurfaceMesh? surfaceMesh,
            List<IGH_Goo> otherAttributes,
            HashSet<string> filteredGroups)
        {
            // Check brep count
            if (m_lastBrepCRCs.Count != Utils.getGeometryCRCs(breps).Count) return true;

            // Check group names
            if (!m_lastGroups.SetEquals(filteredGroups)) return true;

            // Check material number
            if (m_lastMaterials.Count != materials.Count) return true;

            // Check material types
            foreach (var m in m_lastMaterials)
            {
                if (!materials.Contains(m))
                    return true;
            }

            // Check section number
            if (m_lastSections.Count != sections.Count) return true;

            // Check section types
            foreach (var s in m_lastSections)
            {
                if (!sections.Contains(s))
                    return true;
            }

            // Check surface mesh
            if (!EqualityComparer<LPISurfaceMesh>.Default.Equals(m_lastMesh, surfaceMesh))
                return true;

            // Check number of attributes
            if (m_lastOtherAttributes.Count != otherAttributes.Count) return true;

            // Check attribute types
            foreach (var a in m_lastOtherAttributes)
            {
                if (!otherAttributes.Contains(a))
                    return true;
            }

            // Check geometry is same
            if (!Utils.getGeometryCRCs(breps).SetEquals(m_lastBrepCRCs))
                return true;

            // This is reached only when every check matched, which leaves m_lastModified
            // untouched.
            return false;
        }
    }
}
