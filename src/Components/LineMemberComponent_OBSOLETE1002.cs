/*
 * Grasshopper component that turns a list of curves into line members, each carrying the same
 * materials, sections and optional line mesh. SolveInstance reads the inputs in order and stops at
 * the first optional input that was supplied but came back empty. It then collects validation
 * errors so that all of them are reported together before returning. Materials, and separately
 * sections, must each belong to distinct analyses. Each curve is converted on its own, so every
 * resulting member can be tagged with its source curve, this component's instance id and a tick
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using pelrora.Converter;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Parameters;
using Rhino.Geometry;

namespace pelrora.Components
{
	[Obsolete]
	public class LineMemberComponent_OBSOLETE1002 : GH_Component
	{
		public static readonly string COMPONENT_LONG_NAME = "Line member";

		public LineMemberComponent_OBSOLETE1002()
				: base(LineMemberComponent_OBSOLETE1002.COMPONENT_LONG_NAME, "LnMember", "Create a LORVILOR line member with all of its attributes.", "LORVILOR", "1.Members")
		{
		}

		public override GH_Exposure Exposure => GH_Exposure.hidden;
		protected override System.Drawing.Bitmap Icon => Properties.Resources.line_member;
		/// <summary>
		/// Grasshopper matches saved documents to this component by this GUID, so changing it would
		/// break existing files.
		/// </summary>
		public override Guid ComponentGuid => new Guid("9762b76c-7d8e-489b-9442-f4598a362b6d");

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

			// These indices follow the registration order above (Material, Section, Mesh), so only
			// the Curve input at index 0 is required.
			pManager[1].Optional =
			pManager[2].Optional =
			pManager[3].Optional = true;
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

			if (!DA.GetDataList(0, curves))
				return;

			// A false return, such as an unconnected optional input, leaves the list empty and
			// processing continues without materials. Only data that was supplied yet produced no
			// items counts as an error.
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

			// When no mesh is supplied, lineMesh stays null and is passed to every member as null.
			if (DA.GetData(3, ref lineMesh) && lineMesh == null)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid line mesh specified.");
				return;
			}

			// Checks from here on accumulate into this flag instead of returning at once, so the
			// user sees every problem in one run.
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

			if (errors)
				return;

			// Counts distinct analysis values. For example, two materials both tied to analysis A
			// give a set size of 1 against a count of 2, which is an error. A null analysis is
			// also a single set key, so two materials with no analysis conflict as well.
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

			List<LineMemberGoo> lineMembers = new List<LineMemberGoo>();

			foreach (Curve curve in curves)
			{
				// The single-element array keeps conversion per curve. A converted curve may yield
				// several pieces, and every resulting member is linked back to the same original
				// curve.
				var lpiCurves = GeometryConversions.rhinoCurvesToLPICurves(new[] { curve });
				// The tick count is read again for each member, so members made in one solve need
				// not share the same value.
				lineMembers.AddRange(lpiCurves.Select(c => new LineMemberGoo(new GHLineMember(c, materials, sections, lineMesh, null, null), curve, InstanceGuid, DateTime.Now.Ticks)).ToList());
			}
			DA.SetDataList(0, lineMembers);
		}
	}
}
