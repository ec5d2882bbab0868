/*
 * Builds volume members for a model from closed breps, attaching materials, an optional volume
 * mesh, other attributes and group names. SolveInstance reads and validates the inputs, splits the
 * group text into names, converts each solid brep into surfaces and one LPIVolume, and outputs the
 * wrapped members along with the filtered breps. The last accepted inputs are cached in fields,
 * and a local function compares them with the current inputs so that the m_lastModified timestamp
 * moves only when something changed. The cache is refreshed at the end of each solve that reaches
 * the outputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using pelrora.Common;
using pelrora.Converter;
using pelrora.DataModels;

using pelrora.Goos;
using pelrora.Parameters;
using Grasshopper.Kernel;
using Rhino.Geometry;

using BIMExport.LPIGeometry;

namespace pelrora.Components
{
    public class VolumeMemberComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Volume member";

        // caching the last inputs. Having separate variables for each input is probably overkill,
        // but it's easier to debug.
        private BIMExport.LPIModelObjects.LPIVolumeMesh m_lastMesh;
        /// <summary>
        /// CRCs of the last output breps, kept as a set, so equal geometries collapse into one
        /// entry.
        /// </summary>
        private HashSet<uint> m_lastBrepCRCs = new HashSet<uint>();
        private List<MaterialGoo> m_lastMaterials = new List<MaterialGoo>();
        private List<Grasshopper.Kernel.Types.IGH_Goo> m_lastOtherAttributes = new List<Grasshopper.Kernel.Types.IGH_Goo>();
        private HashSet<string> m_lastGroups = new HashSet<string>();
        /// <summary>
        /// Timestamp in DateTime ticks handed to every member; starts at -1 and is replaced with
        /// the current ticks whenever a change in the inputs is detected.
        /// </summary>
        private long m_lastModified = -1;

        public VolumeMemberComponent()
            : base(COMPONENT_LONG_NAME,
                  "VolMember",
                  "Create a LORVILOR volume member with all of its attributes.",
                  "LORVILOR",
                  "1.Members")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon => pelrora.Properties.Resources.volume_member;

        public override Guid ComponentGuid => new Guid("54839613-69f1-4b28-a68a-032977f78c81");

        public override string pdfDestinationName => "nd_volume_member";

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "Brp", "Brep object for the volume geometry. Each brep must be closed as a solid to be valid.", GH_ParamAccess.list);
            var matTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Member material, which can be assigned multiple times for separate analyses.", isNumeric: false,
                new string[] { IsotropicMaterialComponent.COMPONENT_LONG_NAME, LibraryMaterialComponent.COMPONENT_LONG_NAME, AssignMaterialComponent.COMPONENT_LONG_NAME });
            pManager.AddParameter(new MaterialParameter(), "Material", "Mat", matTooltip, GH_ParamAccess.list);
            var volumeMeshTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Volume mesh for the member.", isNumeric: false,
                new string[] { VolumeMeshComponent.COMPONENT_LONG_NAME });
            pManager.AddParameter(new VolumeMeshParameter(), "Mesh", "Msh", volumeMeshTooltip, GH_ParamAccess.item);
            var otherAttributesTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Other attributes assigned to the member.", isNumeric: false,
                new string[] { ReferAttributeComponent.COMPONENT_LONG_NAME, CustomAttributeComponent.COMPONENT_LONG_NAME, ActivateDeactivateComponent.COMPONENT_LONG_NAME });
            pManager.AddParameter(new OtherAttributeParameter(), "Other attributes", "Attrs", otherAttributesTooltip, GH_ParamAccess.list);
            pManager.AddTextParameter("Groups", "Grps", "Define group names to add this member to.", GH_ParamAccess.list);
            // Only the brep input is required; inputs 1 to 4 may be left unconnected.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new VolumeMemberParameter(), "Volume member", "Mem", "Volume member for a LORVILOR model.", GH_ParamAccess.list);
            pManager.AddBrepParameter("Brep", "Brp", "Outputs the input member breps for convenience.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // inputs
            var breps = new List<Brep>();
            var materials = new List<MaterialGoo>();
            BIMExport.LPIModelObjects.LPIVolumeMesh volumeMesh = null;
            var otherAttributes = new List<Grasshopper.Kernel.Types.IGH_Goo>();
            var groups = new List<string>();

            var anyErrors = false;

            // With no brep data the solve ends here, with no message and no output.
            if (!DA.GetDataList(0, breps))
                return;
            // An unconnected optional input makes GetDataList return false, so this error fires
            // only when data was supplied but none of it came through.
            if (DA.GetDataList(1, materials) && materials.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid material specified.");
                anyErrors = true;
            }
            if (DA.GetData(2, ref volumeMesh) && volumeMesh == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid surface mesh specified.");
                anyErrors = true;
            }

            // not having any properties is allowed
            DA.GetDataList(3, otherAttributes);
            DA.GetDataList(4, groups);

            if (breps.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one brep or surface must be specified.");
                anyErrors = true;
            }

            // Items that failed to convert into MaterialGoo arrive as nulls.
            if (materials.Any(m => m == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one of the materials specified are invalid.");
                anyErrors = true;
            }

            // an extremely basic check is to see if any element at all is an invalid geometry
            breps = breps.Where(b => b != null && b.isValid(out _)).ToList();

            // Errors are collected first and then checked here, so that every message is shown in
            // one run.
            if (anyErrors)
                return;

            // check for duplicate analyses in the material list
            var analysesInMaterials = materials.Select(m => m.analysis).ToHashSet();
            if (analysesInMaterials.Count != materials.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Different materials must be assigned to different analyses.");
                anyErrors = true;
            }

            if (anyErrors)
                return;

            // prepare to check the groups. Each line is a new group name.
            var filteredGroups = new HashSet<string>();
            foreach (var group in groups)
            {
                // Each text item may hold several names, one per line, e.g. "A", newline, "B"
                // gives A and B. Empty lines are dropped, and the set removes names repeated
                // across items.
                string[] newGroups = group.Split(new string[] { Environment.NewLine },
                    StringSplitOptions.RemoveEmptyEntries);
                filteredGroups.UnionWith(newGroups);
            }

            // This call must come before the cache fields are overwritten at the end of the solve,
            // because it compares against the previous solve's values.
            if (haveComponentInputsChanged())
                m_lastModified = DateTime.Now.Ticks;

            var volumes = new List<VolumeMemberGoo>();
            var anySurfacesConverted = false;
            var skippedCount = 0;
            foreach (var brep in breps)
            {
                // A non-solid brep is only counted, and a single warning reports the total after
                // the loop.
                if (!brep.IsSolid)
                {
                    skippedCount++;
                    continue;
                }

                var surfaces = GeometryConversions.rhinoBrepToLPISurfaces(brep, out var newMessages);

                // pass all messages onto the messages bar
                if (newMessages != null)
                {
                    newMessages.ForEach(m => AddRuntimeMessage(m.Item1, m.Item2));
                    // Warnings count as well as errors, so a brep that still converts can trigger
                    // the subdivide hint.
                    if (newMessages.Any(m => m.Item1 == GH_RuntimeMessageLevel.Warning || m.Item1 == GH_RuntimeMessageLevel.Error))
                    {
                        anySurfacesConverted = true;
                    }
                }

                // A brep whose conversion reported an error yields no member, while warnings alone
                // still let it through.
                if (!newMessages.Any(m => m.Item1 == GH_RuntimeMessageLevel.Error))
                {
                    var volume = new LPIVolume(surfaces.Select(v => v.Item1).ToList());
                    // Every member shares the same material list, mesh, attribute list and group
                    // set, and carries this component's InstanceGuid and the current timestamp.
                    volumes.Add(new VolumeMemberGoo(new GHVolumeMember(volume, materials, volumeMesh, otherAttributes, filteredGroups), brep, surfaces, InstanceGuid, m_lastModified));
                }
            }

            if (anySurfacesConverted)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Try to subdivide the surfaces to fix the conversion issues.");
            }
            if (skippedCount > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{skippedCount} non-solid breps were not converted.");
            }

            DA.SetDataList(0, volumes);
            // This is the filtered list, so it includes non-solid breps that produced no member
            // and can be longer than the member output.
            DA.SetDataList(1, breps);

            // The cache is updated only here, so an early return leaves the previous values in
            // place for the next comparison.
            m_lastBrepCRCs = Utils.getGeometryCRCs(breps);
            m_lastMaterials = materials;
            m_lastMesh = volumeMesh;
            m_lastOtherAttributes = otherAttributes;
            m_lastGroups = filteredGroups;

            // Local function that reads the current locals and the cached fields, and returns true
            // as soon as any difference is found.
            bool haveComponentInputsChanged()
            {
                var newBrepCRCs = Utils.getGeometryCRCs(breps);
                // The cheap count and set checks run before the item-by-item loops.
                if (m_lastBrepCRCs.Count != newBrepCRCs.Count) { return true; }
                else if (!m_lastGroups.SetEquals(filteredGroups)) { return true; }
                else if (m_lastMaterials.Count != materials.Count) { return true; }
                // Once the counts match, each previous material is looked up in the current list
                // by Equals, ignoring order.
                foreach (MaterialGoo goo in m_lastMaterials)
                {
                    if (!materials.Contains(goo))
                        return true;
                }
                // Uses the default equality of the mesh type, so a null on both sides counts as
                // equal.
                if (!EqualityComparer<BIMExport.LPIModelObjects.LPIVolumeMesh>.Default.Equals(m_lastMesh, volumeMesh)) { return true; }
                else if (m_lastOtherAttributes.Count != otherAttributes.Count) { return true; }
                foreach (var goo in m_lastOtherAttributes)
                {
                    if (!otherAttributes.Contains(goo))
                        return true;
                }
                // Runs last, after the counts have matched, and catches geometry that changed
                // while the number of distinct breps stayed the same.
                if (!newBrepCRCs.SetEquals(m_lastBrepCRCs))
                {
                    return true;
                }
                return false;
            }
        }
    }
}
