/*
 * Builds line-member outputs from curves plus material, section, line mesh, extra attribute and
 * group inputs, one member for each converted curve. SolveInstance checks the inputs, then
 * compares them with the inputs saved from the previous solve through hasStateChanged. The
 * timestamp attached to every output member moves only when something differs. After output, the
 * current inputs become the saved state for the next solve, so the two methods share the m_last
 * fields and depend on running in that order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using Rhino.Geometry;
using pelrora.Converter;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;
using Grasshopper.Kernel.Types;

namespace pelrora.Components
{
    public class LineMemberComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Line member";

        /// <summary>
        /// Inputs saved at the end of the previous solve, read by hasStateChanged; curves are kept
        /// only as geometry CRCs, not as curve objects.
        /// </summary>
        private LineMeshGoo m_lastLineMesh;
        private HashSet<uint> m_lastCurveCRCs = new HashSet<uint>();
        private List<MaterialGoo> m_lastMaterials = new List<MaterialGoo>();
        private List<SectionGoo> m_lastSections = new List<SectionGoo>();
        private List<IGH_Goo> m_lastOtherAttributes = new List<IGH_Goo>();
        private HashSet<string> m_lastGroups = new HashSet<string>();
        /// <summary>
        /// Timestamp in DateTime ticks given to every output member. It starts at -1 and changes
        /// only when hasStateChanged reports a difference, so unchanged inputs keep producing
        /// members with the same value.
        /// </summary>
        private long m_lastModified = -1;

        public LineMemberComponent()
            : base(COMPONENT_LONG_NAME, "LnMember", "Create a LORVILOR line member with all of its attributes.", "LORVILOR", "1.Members")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Resources.line_member;

        public override Guid ComponentGuid => new Guid("e5409822-abb5-46ae-8920-8c5519632529");

        public override string pdfDestinationName => "nd_line_member";

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "Crv", "Member curve.", GH_ParamAccess.list);

            string materialTooltip = ComponentTooltips.buildInputParameterTooltipDescription("Member material, which can be assigned multiple times for separate analyses.", false, IsotropicMaterialComponent.COMPONENT_LONG_NAME, LibraryMaterialComponent.COMPONENT_LONG_NAME, AssignMaterialComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new MaterialParameter(), "Material", "Mat", materialTooltip, GH_ParamAccess.list);

            string sectionTooltip = ComponentTooltips.buildInputParameterTooltipDescription($"Member section, which can be assigned multiple times for separate analyses. To specify a section rotation, use the \"{AssignLineMeshComponent.COMPONENT_LONG_NAME}\" component for the \"Mesh\" input.", false, ArbitrarySectionComponent.COMPONENT_LONG_NAME, ParametricSectionComponent.COMPONENT_LONG_NAME, LibrarySectionComponent.COMPONENT_LONG_NAME, AssignSectionComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new SectionParameter(), "Section", "Sec", sectionTooltip, GH_ParamAccess.list);

            string meshTooltip = ComponentTooltips.buildInputParameterTooltipDescription($"Line mesh for the member. It is possible to specify a section rotation by using the {AssignLineMeshComponent.COMPONENT_LONG_NAME} component.", false, LineMeshComponent.COMPONENT_LONG_NAME, AssignLineMeshComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new LineMeshParameter(), "Mesh", "Msh", meshTooltip, GH_ParamAccess.item);

            string attributesTooltip = ComponentTooltips.buildInputParameterTooltipDescription("Other attributes assigned to the member.", false, ReferAttributeComponent.COMPONENT_LONG_NAME, CustomAttributeComponent.COMPONENT_LONG_NAME, ActivateDeactivateComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new OtherAttributeParameter(), "Other attributes", "Attrs", attributesTooltip, GH_ParamAccess.list);

            pManager.AddTextParameter("Groups", "Grps", "Define group names to add this member to.", GH_ParamAccess.list);

            // Every input except the curves is optional; the curve list is the only one whose
            // absence stops the solve without a message.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new LineMemberParameter(), "Line member", "Mem", "Line member for a LORVILOR model.", GH_ParamAccess.list);
            pManager.AddCurveParameter("Curve", "Crv", "Outputs the input member curves for convenience.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> curves = new List<Curve>();
            List<MaterialGoo> materials = new List<MaterialGoo>();
            List<SectionGoo> sections = new List<SectionGoo>();
            LineMeshGoo lineMesh = null;
            List<IGH_Goo> otherAttributes = new List<IGH_Goo>();
            List<string> groups = new List<string>();


            // The curve input is required, so if no data arrives the solve ends here with no
            // outputs set.
            if (!DA.GetDataList(0, curves))
            {
                return;
            }

            // GetDataList can succeed yet yield an empty list; an input that is connected but
            // produces no materials is treated as an error rather than as "no material".
            if (DA.GetDataList(1, materials))
            {
                if (materials.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid material specified.");
                    return;
                }
            }

            if (DA.GetDataList(2, sections))
            {
                if (sections.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid section specified.");
                    return;
                }
            }

            // A line mesh that is supplied but comes through as null is an error; an unconnected
            // input leaves lineMesh null and is accepted.
            if (DA.GetData(3, ref lineMesh))
            {
                if (lineMesh == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid line mesh specified.");
                    return;
                }
            }

            DA.GetDataList(4, otherAttributes);
            DA.GetDataList(5, groups);

            // check for warnings/errors
            bool error = false;

            // curves must not be blank
            if (curves.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one curve must be specified.");
                error = true;
            }

            // Null entries are rejected here, before the per-analysis check, so the analysis
            // projections below never see a null item.
            if (materials.Any(m => m == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one of the materials specified is invalid.");
                error = true;
            }

            if (sections.Any(s => s == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one of the sections specified is invalid.");
                error = true;
            }

            if (error)
            {
                return;
            }

            // Counts the distinct analyses. For example, three materials whose analyses are A, A
            // and B give a set of 2, which differs from 3 and raises the error below. Empty lists
            // give 0 == 0 and pass.
            int materialAnalyses = materials.Select(m => m?.analysis).ToHashSet().Count;
            int sectionAnalyses = sections.Select(s => s?.analysis).ToHashSet().Count;

            if (materialAnalyses != materials.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Different materials must be assigned to different analyses.");
                error = true;
            }

            if (sectionAnalyses != sections.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Different sections must be assigned to different analyses.");
                error = true;
            }

            if (error)
            {
                return;
            }

            // Each group string may hold several names separated by the platform newline. For
            // example, "Floor1" + NewLine + "Core" becomes {"Floor1", "Core"}, while empty pieces
            // and repeats across entries collapse in the set.
            HashSet<string> filteredGroups = new HashSet<string>();

            foreach (string groupName in groups)
            {
                string[] splitNames = groupName.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                filteredGroups.UnionWith(splitNames);
            }

            // filter inputs
            curves = curves.Where(c => c != null && c.IsValid).ToList();

            // hasStateChanged must run before the m_last fields are overwritten at the end of this
            // method, since it compares against them.
            if (hasStateChanged(curves, materials, sections, lineMesh, otherAttributes, filteredGroups))
            {
                m_lastModified = DateTime.Now.Ticks;
            }

            // set member outputs
            List<LineMemberGoo> lineMemberOutputs = new List<LineMemberGoo>();

            foreach (Curve curve in curves)
            {
                // Each curve is converted on its own so that every resulting member keeps a
                // reference to its source curve; one curve can yield several converted curves and
                // therefore several members sharing the same attributes.
                var memberGoos = GeometryConversions.rhinoCurvesToLPICurves(new[] { curve }).Select(c => new LineMemberGoo(new GHLineMember(c, materials, sections, lineMesh, otherAttributes, filteredGroups), curve, InstanceGuid, m_lastModified)).ToList();
                lineMemberOutputs.AddRange(memberGoos);
            }

            DA.SetDataList(0, lineMemberOutputs);
            DA.SetDataList(1, curves);

            // Saves the current inputs as the comparison state for the next solve; the lists are
            // kept by reference.
            m_lastCurveCRCs = Utils.getGeometryCRCs(curves);
            m_lastMaterials = materials;
            m_lastSections = sections;
            m_lastLineMesh = lineMesh;
            m_lastOtherAttributes = otherAttributes;
            m_lastGroups = filteredGroups;
        }

        /// <summary>
        /// Reports whether any input differs from the saved state. Cheap count checks run first,
        /// then order-insensitive membership checks using each item's default equality, and the
        /// full CRC set comparison last. On the first solve the saved state is empty, so any
        /// non-empty curve list returns true.
        /// </summary>
        private bool hasStateChanged(List<Curve> curves,  List<MaterialGoo> materials, List<SectionGoo> sections, LineMeshGoo lineMesh, List<IGH_Goo> otherAttributes, HashSet<string> filteredGroups)
        {
            // has input geometry changed?
            HashSet<uint> currentMeshCRCs = Utils.getGeometryCRCs(curves);

            // has inputs changed?
            if (m_lastCurveCRCs.Count != currentMeshCRCs.Count)
            {
                return true;
            }

            if (!m_lastGroups.SetEquals(filteredGroups))
            {
                return true;
            }

            if (m_lastMaterials.Count != materials.Count)
            {
                return true;
            }

            // Since the counts already match, checking that every old item is still present is
            // enough to treat the lists as equal regardless of order.
            foreach (var m in m_lastMaterials)
            {
                if (!materials.Contains(m))
                {
                    return true;
                }
            }

            if (m_lastSections.Count != sections.Count)
            {
                return true;
            }

            foreach (var m in m_lastSections)
            {
                if (!sections.Contains(m))
                {
                    return true;
                }
            }

            // The default comparer handles null on either side, so switching between no mesh and a
            // mesh counts as a change.
            if (!EqualityComparer<LineMeshGoo>.Default.Equals(m_lastLineMesh, lineMesh))
            {
                return true;
            }

            if (m_lastOtherAttributes.Count != otherAttributes.Count)
            {
                return true;
            }

            foreach (IGH_Goo a in m_lastOtherAttributes)
            {
                if (!otherAttributes.Contains(a))
                {
                    return true;
                }
            }

            // Catches edited geometry when the number of curves is unchanged, because a moved or
            // reshaped curve yields a different CRC.
            if (!currentMeshCRCs.SetEquals(m_lastCurveCRCs))
            {
                return true;
            }

            return false;
        }
    }
}
