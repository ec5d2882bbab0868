/*
 * Bundles an area support with the Breps it is applied to and a target kind and name, so the
 * bundle can travel between Grasshopper components as one value. The full constructor sets every
 * field, and nothing in the class changes them afterwards. Duplicate deep-copies only the support;
 * the Brep list, target, id and stamp reach the copy as they are. CastTo hands out the wrapper
 * itself rather than the support inside it.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using BIMExport;
using BIMExport.LPIModelObjects;
using BIMExport.Common;
using BIMExport.Common.Enums;

using pelrora.DataModels;
using pelrora.Common;

namespace pelrora.Goos
{
	public class AssignSupportAreaGoo : GH_Goo<LPISupport>, IModificationAwareGoo
	{
		private List<Brep> m_breps;
		private string m_targetName;
		private SupportAssignmentTarget m_assignmentTarget;
		private Guid m_componentId;
		private long m_lastModified;

		public AssignSupportAreaGoo()
		{
			this.Value = null;
		}
		public AssignSupportAreaGoo(List<Brep> breps, LPISupport support, SupportAssignmentTarget assignmentTarget, string targetName, Guid instanceGuid, long lastModified)
		{
			this.Value = support;
			m_breps = breps;
			m_assignmentTarget = assignmentTarget;
			m_targetName = targetName;

			m_componentId = instanceGuid;
			m_lastModified = lastModified;
		}


		public Guid componentId => m_componentId;
		public long lastModified => m_lastModified;

		/// <summary>
		/// This is a read-only wrapper around the stored list, so callers cannot change its
		/// membership, but they still see edits made through the original list.
		/// </summary>
		public IReadOnlyList<Brep> breps => m_breps.AsReadOnly();
		internal SupportAssignmentTarget assignmentTarget => m_assignmentTarget;
		internal string targetName => m_targetName;
		public override bool IsValid => Value != null;

		public override string TypeName => "AssignSupportArea";

		public override string TypeDescription => "Assign an area support.";

		public override IGH_Goo Duplicate()
		{
			// The support is deep-copied, while the copy receives the very same Brep list object.
			return (new AssignSupportAreaGoo(m_breps, Value.getDeepCopy(), m_assignmentTarget, m_targetName, componentId, lastModified));
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		public override bool CastTo<Q>(ref Q target)
		{
			// Only targets that can hold this wrapper succeed, for example AssignSupportAreaGoo,
			// IGH_Goo or object; asking for a bare LPISupport returns false.
			if (typeof(Q).IsAssignableFrom(typeof(AssignSupportAreaGoo)))
			{
				if (Value is null)
				{
					// An empty wrapper still counts as a successful cast, but the target is set to
					// null or default.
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
