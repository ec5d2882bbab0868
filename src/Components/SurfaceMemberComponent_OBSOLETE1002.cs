/*
 * Hidden, obsolete Grasshopper component that turns Breps into LORVILOR surface-member items and
 * attaches the same material, section and mesh inputs to every surface it produces. SolveInstance
 * first runs all input checks and collects every error before returning, so the user sees them
 * together. It then requires each material and each section to belong to a distinct analysis. Each
 * valid Brep is converted by GeometryConversions into one or more surfaces. Conversion messages
 * are forwarded to the component, and a subdivision hint is added if any of them was a warning or
 * error.
 */
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.Common;
using pelrora.Converter;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Parameters;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace pelrora.Components
{
    [Obsolete]
    public class SurfaceMemberComponent_OBSOLETE1002 : GH_Component
    {
        public static readonly string COMPONENT_LONG_NAME = "Surface member";

        public SurfaceMemberComponent_OBSOLETE1002()
        : base(COMPONENT_LONG_NAME,
              "SurfMember",
              "Create a LORVILOR surface member with all of its attributes.",
              "LORVILOR",
              "1.Members")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override Bitmap Icon => Properties.Resources.surface_member;

        /// <summary>
        /// The GUID identifies this component in saved Grasshopper definitions, so it must not
        /// change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("ae77d4e8-9676-4ded-b014-7a95fd489775");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "Brep object for the surface geometry.",
                GH_ParamAccess.list);

            var matDesc = ComponentTooltips.buildInputParameterTooltipDescription(
                "Member material, which can be assigned multiple times for separate analyses.",
                isNumeric: false,
                acceptsInputFromComponentNames: new string[]
                {
                    IsotropicMaterialComponent.COMPONENT_LONG_NAME,
                    LibraryMaterialComponent.COMPONENT_LONG_NAME,
                    AssignMaterialComponent.COMPONENT_LONG_NAME
                }
            );
            pManager.AddParameter(new MaterialParameter(), "Material", "Mat", matDesc, GH_ParamAccess.list);

            var secDesc = ComponentTooltips.buildInputParameterTooltipDescription(
                "Member section, which can be assigned multiple times for separate analyses.",
                isNumeric: false,
                acceptsInputFromComponentNames: new string[]
                {
                    SurfaceSectionComponent.COMPONENT_LONG_NAME
                }
            );
            pManager.AddParameter(new SurfaceSectionParameter(), "Section", "Sec", secDesc, GH_ParamAccess.list);

            var meshDesc = ComponentTooltips.buildInputParameterTooltipDescription(
                "Surface mesh for the member.",
                isNumeric: false,
                acceptsInputFromComponentNames: new string[]
                {
                    SurfaceMeshComponent.COMPONENT_LONG_NAME
                }
            );
            pManager.AddParameter(new SurfaceMeshParameter(), "Mesh", "Msh", meshDesc, GH_ParamAccess.item);

            // Only the Brep input at index 0 is required. The indices follow the registration
            // order above, so reordering the Add calls would change which inputs are optional.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new SurfaceMemberParameter(), "Surface member", "Mem", "Surface member for a LORVILOR model.",
                GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Brep> breps = new List<Brep>();
            List<MaterialGoo> materials = new List<MaterialGoo>();
            List<SurfaceSectionGoo> sections = new List<SurfaceSectionGoo>();
            LPISurfaceMesh surfaceMesh = null;

            bool invalid = false;
            // Without Brep data the solve stops here, before adding any message of its own.
            if (!DA.GetDataList(0, breps))
            {
                return;
            }
            // Optional input.
            if (DA.GetDataList(1, materials) && materials.Count == 0)
            {
                // Data was supplied but produced an empty list, which counts as an invalid
                // material rather than as no input.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid material specified.");
                invalid = true;
            }
            // Optional input.
            if (DA.GetDataList(2, sections) && sections.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid section specified.");
                invalid = true;
            }
            // Optional input.
            if (DA.GetData(3, ref surfaceMesh) && surfaceMesh == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid surface mesh specified.");
                invalid = true;
            }

            // An empty Brep list is still reported as an error even though GetDataList succeeded.
            if (breps.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "At least one brep or surface must be specified.");
                invalid = true;
            }
            // A single null entry in the material or section lists fails the whole solve.
            if (materials.Any(m => m == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "At least one of the materials specified are invalid.");
                invalid = true;
            }
            if (sections.Any(s => s == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "At least one of the sections specified are invalid.");
                invalid = true;
            }

            // Every check above runs before this return, so all problems are reported in one pass.
            if (invalid)
                return;

            // Materials and sections must be in different analyses.
            var matAnalysisCount = materials.Select(m => m.analysis).ToHashSet().Count;
            // Duplicates collapse in the hash set, so a count below the list length means two
            // items share an analysis. For example, materials for analyses A, A and B give 2
            // distinct analyses against 3 items. Empty lists give 0 against 0 and pass.
            var secAnalysisCount = sections.Select(s => s.analysis).ToHashSet().Count;
            if (matAnalysisCount != materials.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,"Different materials must be assigned to different analyses.");
                invalid = true;
            }
            if (secAnalysisCount != sections.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,"Different sections must be assigned to different analyses.");
                invalid = true;
            }

            if (invalid)
                return;

            // One timestamp is shared by every member produced in this solve and is stored with
            // each item alongside the component's InstanceGuid.
            var time = DateTime.Now.Ticks;

            // Transform into LPI member objects.
            List<SurfaceMemberGoo> surfs = new List<SurfaceMemberGoo>();
            bool hasErrors = false;
            // Null Breps and Breps failing isValid are skipped without any runtime message.
            foreach (var b in breps.Where(b => b != null && b.isValid(out _)))
            {
                // A single Brep may yield several surfaces. Each tuple pairs a converted surface
                // with a second value that is passed on to the member item.
                var lpiSurfaces = GeometryConversions.rhinoBrepToLPISurfaces(b, out var errors);
                if (errors != null)
                {
                    errors.ForEach(m => AddRuntimeMessage(m.Item1, m.Item2));
                    // Only warnings and errors trigger the subdivision hint below; remarks are
                    // forwarded but otherwise ignored here.
                    if (errors.Any(m => m.Item1 == GH_RuntimeMessageLevel.Warning || m.Item1 == GH_RuntimeMessageLevel.Error))
                        hasErrors = true;
                }

                foreach (var lpiSurface in lpiSurfaces)
                {
                    // Every surface receives the same material, section and mesh inputs, so one
                    // set of attributes applies to all surfaces from this solve.
                    surfs.Add(new SurfaceMemberGoo(
                        new GHSurfaceMember(
                            lpiSurface.Item1, 
                            materials,
                            sections, 
                            surfaceMesh, 
                            null,
                            null
                            ), 
                        lpiSurface.Item2, 
                        InstanceGuid,
                        time));
                }
            }

            if (hasErrors)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Try to subdivide the surfaces to fix the conversion issues.");
            // Output is set even when conversion reported problems, and it holds whatever surfaces
            // were produced.
            DA.SetDataList(0, surfs);
        }
    }
}
