using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using Rhino;
using System;
using System.Collections.Generic;
using BIMExport;
using BIMExport.LPIModelObjects;

using pelrora.DataModels;
using pelrora.Common;

namespace pelrora.Goos
{
	/// <summary>
	/// Carries a point support with its points, the assignment target and the target name, plus the
	/// component id and timestamp used to decide whether the model must be replaced.
	/// </summary>
	public class AssignSupportPointGoo : GH_Goo<LPISupport>, IModificationAwareGoo
	{
		private List<Point3d> m_points;
		private string m_targetName;
		private SupportAssignmentTarget m_assignmentTarget;
		private Guid m_componentId;
		private long m_lastModified;

		public AssignSupportPointGoo()
		{
			this.Value = null;
		}

		public AssignSupportPointGoo(List<Point3d> points, LPISupport support, SupportAssignmentTarget assignmentTarget, string targetName, Guid instanceGuid, long lastModified)
		{
			// The support and the point list are stored as given, without copying.
			this.Value = support;
			m_points = points;
			m_assignmentTarget = assignmentTarget;
			m_targetName = targetName;

			m_componentId = instanceGuid;
			m_lastModified = lastModified;
		}

		public Guid componentId => m_componentId;
		public long lastModified => m_lastModified;

		/// <summary>
		/// Read-only view over the stored list, which stays shared with the caller.
		/// </summary>
		public IReadOnlyList<Point3d> points => m_points.AsReadOnly();
		internal SupportAssignmentTarget assignmentTarget => m_assignmentTarget;
		internal string targetName => m_targetName;
		public override bool IsValid => Value != null;

		public override string TypeName => "AssignSupportPoint";

		public override string TypeDescription => "Assign a point support.";

		public override IGH_Goo Duplicate()
		{
			// Only the support is deep-copied. The point list, target and name are passed on
			// unchanged.
			return (new AssignSupportPointGoo(m_points, Value.getDeepCopy(), m_assignmentTarget, m_targetName, componentId, lastModified));
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		/// <summary>
		/// The cast yields the goo itself, not the LPISupport.
		/// </summary>
		public override bool CastTo<Q>(ref Q target)
		{
			if (typeof(Q).IsAssignableFrom(typeof(AssignSupportPointGoo)))
			{
				if (Value is null)
				{
					target = default;
				}
				else
				{
					target = (Q)(object)this;
				}
				return true;
			}
			target = default;
			return false;
		}

		public override bool CastFrom(object source)
		{
			return false;
		}
	}
}
