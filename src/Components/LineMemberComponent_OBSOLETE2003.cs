using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.Converter;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Parameters;
using Rhino.Geometry;

namespace pelrora.Components
{
	/// <summary>
	/// Hidden from the toolbar; the fixed GUID lets documents that already contain it keep loading.
	/// </summary>
	[Obsolete]
	public class LineMemberComponent_OBSOLETE2003 : GH_Component
	{
		public static readonly string COMPONENT_LONG_NAME = "Line member";

		/// <summary>
		/// State from the previous solution, compared by hasChanged to decide whether
		/// m_lastModified moves. A value of -1 means no solution has run yet.
		/// </summary>
		LineMeshGoo m_lastLineMesh;
		HashSet<uint> m_lastCurveCRCs = new HashSet<uint>();
		List<MaterialGoo> m_lastMaterials = new List<MaterialGoo>();
		List<SectionGoo> m_lastSections = new List<SectionGoo>();
		List<IGH_Goo> m_lastOtherAttributes = new List<IGH_Goo>();
		HashSet<string> m_lastGroups = new HashSet<string>();
		long m_lastModified = -1;

		public LineMemberComponent_OBSOLETE2003()
				: base(COMPONENT_LONG_NAME, "LnMember", "Create a LORVILOR line member with all of its attributes.", "LORVILOR", "1.Members")
		{
		}

		public override GH_Exposure Exposure => GH_Exposure.hidden;
		protected override System.Drawing.Bitmap Icon => Properties.Resources.line_member;
		public override Guid ComponentGuid => new Guid("85d4fb0c-72a7-4e91-a923-9a2709680cc7");

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddCurveParameter("Curve", "Crv", "Member curve.", GH_ParamAccess.list);

			string inputParameterDescription = ComponentTooltips.buildInputParameterTooltipDescription(
				"Member material, which can be assigned multiple times for separate analyses.",
				false,
				IsotropicMaterialComponent.COMPONENT_LONG_NAME, LibraryMaterialComponent.COMPONENT_LONG_NAME, AssignMaterialComponent.COMPONENT_LONG_NAME
			);
			pManager.AddParameter(new MaterialParameter(), "Material", "Mat", inputParameterDescription, GH_ParamAccess.list);

			inputParameterDescription = ComponentTooltips.buildInputParameterTooltipDescription(
				$"Member section, which can be assigned multiple times for separate analyses. To specify a section rotation, use the \"{AssignLineMeshComponent.COMPONENT_LONG_NAME}\" component for the \"Mesh\" input.",
				false,
				ArbitrarySectionComponent.COMPONENT_LONG_NAME, ParametricSectionComponent.COMPONENT_LONG_NAME, LibrarySectionComponent.COMPONENT_LONG_NAME, AssignSectionComponent.COMPONENT_LONG_NAME
			);
			pManager.AddParameter(new SectionParameter(), "Section", "Sec", inputParameterDescription, GH_ParamAccess.list);

			inputParameterDescription = ComponentTooltips.buildInputParameterTooltipDescription(
				$"Line mesh for the member. It is possible to specify a section rotation by using the {AssignLineMeshComponent.COMPONENT_LONG_NAME} component.",
				false,
				LineMeshComponent.COMPONENT_LONG_NAME, AssignLineMeshComponent.COMPONENT_LONG_NAME
			);
			pManager.AddParameter(new LineMeshParameter(), "Mesh", "Msh", inputParameterDescription, GH_ParamAccess.item);

			inputParameterDescription = ComponentTooltips.buildInputParameterTooltipDescription(
				"Custom attributes assigned to the member.",
				false,
				ReferAttributeComponent.COMPONENT_LONG_NAME, CustomAttributeComponent.COMPONENT_LONG_NAME
			);
			pManager.AddParameter(new OtherAttributeParameter(), "Custom attributes", "Attrs", inputParameterDescription, GH_ParamAccess.list);

			pManager.AddTextParameter("Groups", "Grps", "Define group names to add this member to.", GH_ParamAccess.list);

			// Chained assignment makes inputs 1 to 5 optional; only curves are required.
			pManager[1].Optional =
			pManager[2].Optional =
			pManager[3].Optional =
			pManager[4].Optional =
			pManager[5].Optional =
				true;
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddParameter(new LineMemberParameter(), "Line member", "Mem", "Line member for a LORVILOR model.", GH_ParamAccess.list);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			List<Curve> curves = new List<Curve>();
			List<MaterialGoo> materials = new List<MaterialGoo>();
			List<SectionGoo> sections = new List<SectionGoo>();
			LineMeshGoo lineMesh = null;
			List<IGH_Goo> otherAttributes = new List<IGH_Goo>();
			List<string> groups = new List<string>();

			// Without curve data the component stays silent instead of reporting an error.
			if (!DA.GetDataList(0, curves))
				return;

			// Input connected but yielding no items is treated as invalid, unlike input left
			// unconnected.
			if (DA.GetDataList(1, materials) && materials.Count == 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid material specified.");
				return;
			}

			if (DA.GetDataList(2, sections) && sections.Count == 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid section specified.");
				return;
			}

			if (DA.GetData(3, ref lineMesh) && lineMesh == null)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid line mesh specified.");
				return;
			}

			DA.GetDataList(4, otherAttributes);
			DA.GetDataList(5, groups);

			bool errors = false;
			if (curves.Count == 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one curve must be specified.");
				errors = true;
			}
			if (materials.Any(m => m == null))
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one of the materials specified is invalid.");
				errors = true;
			}
			if (sections.Any(s => s == null))
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one of the sections specified is invalid.");
				errors = true;
			}
			if (groups.Any(s => string.IsNullOrEmpty(s)))
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Group names cannot be empty.");
				errors = true;
			}

			if (errors)
				return;

			// Each material must target its own analysis. Example: two materials both for analysis
			// A give a set of 1 against a count of 2, which is an error.
			int materialAnalysesCount = materials.Select(m => m?.analysis).ToHashSet().Count;
			int sectionAnalysesCount = sections.Select(s => s?.analysis).ToHashSet().Count;

			if (materialAnalysesCount != materials.Count)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Different materials must be assigned to different analyses.");
				errors = true;
			}

			if (sectionAnalysesCount != sections.Count)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Different sections must be assigned to different analyses.");
				errors = true;
			}

			if (errors)
				return;

			// Duplicate group names collapse to one entry.
			var filteredGroups = groups.ToHashSet();
			// Filtered after the count check, so input made only of invalid curves gives an empty
			// output and no error.
			curves = curves.Where(c => c != null && c.IsValid).ToList();

			// Check and update the timestamp if anything changed
			if (hasChanged())
				m_lastModified = DateTime.Now.Ticks;

			List<LineMemberGoo> lineMembers = new List<LineMemberGoo>();

			foreach (Curve curve in curves)
			{
				// Converted one curve at a time so every resulting member carries its own source
				// curve. One Rhino curve may produce several members.
				var lpiCurves = GeometryConversions.rhinoCurvesToLPICurves(new[] { curve });
				List<LineMemberGoo> tmpLineMembers = lpiCurves.Select(c => new LineMemberGoo(new GHLineMember(c, materials, sections, lineMesh, otherAttributes, filteredGroups), curve, InstanceGuid, m_lastModified)).ToList();
				lineMembers.AddRange(tmpLineMembers);
			}
			DA.SetDataList(0, lineMembers);

			// Store current run data
			m_lastCurveCRCs = Utils.getGeometryCRCs(curves);
			m_lastMaterials = materials;
			m_lastSections = sections;
			m_lastLineMesh = lineMesh;
			m_lastOtherAttributes = otherAttributes;
			m_lastGroups = filteredGroups;

			// List inputs are compared by count and membership, so reordering materials, sections
			// or attributes does not count as a change.
			bool hasChanged()
			{
				if (m_lastCurveCRCs.Count != Utils.getGeometryCRCs(curves).Count)
					return true;

				if (!m_lastGroups.SetEquals(filteredGroups))
					return true;

				if (m_lastMaterials.Count != materials.Count)
					return true;
				foreach (MaterialGoo m in m_lastMaterials)
					if (!materials.Contains(m))
						return true;

				if (m_lastSections.Count != sections.Count)
					return true;
				foreach (SectionGoo s in m_lastSections)
					if (!sections.Contains(s))
						return true;

				// Two null meshes compare equal.
				if (!EqualityComparer<LineMeshGoo>.Default.Equals(m_lastLineMesh, lineMesh))
					return true;

				if (m_lastOtherAttributes.Count != otherAttributes.Count)
					return true;
				foreach (IGH_Goo g in m_lastOtherAttributes)
					if (!otherAttributes.Contains(g))
						return true;

				if (!Utils.getGeometryCRCs(curves).SetEquals(m_lastCurveCRCs))
					return true;

				return false;
			}
		}
	}
}
