/*
 * Bundles a load with the points it acts at and the loadcase scope it belongs to, so the bundle
 * can travel between Grasshopper components as one value. The full constructor sets every field,
 * and nothing in the class changes them afterwards. Duplicate deep-copies the load and the scope
 * but hands the same point list to the copy. The component id and modification stamp pass through
 * unchanged, so a copy still reports the same source and time.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using pelrora.Common;
using BIMExport.LPIModelObjects;

using pelrora.DataModels;

namespace pelrora.Goos
{
	public class AssignLoadPointGoo : GH_Goo<GHLoad>, IModificationAwareGoo
	{
		private List<Point3d> m_points;
		private LPILoadcaseAssignmentScope m_loadcaseAssignmentScope;
		private Guid m_componentId;
		private long m_lastModified;

		public AssignLoadPointGoo()
		{
			this.Value = null;
		}
		public AssignLoadPointGoo(List<Point3d> points, GHLoad load, LPILoadcaseAssignmentScope loadcaseAssignmentScope, Guid instanceGuid, long lastModified)
		{
			this.Value = load;
			m_points = points;
			m_loadcaseAssignmentScope = loadcaseAssignmentScope;

			m_componentId = instanceGuid;
			m_lastModified = lastModified;
		}


		public Guid componentId => m_componentId;
		public long lastModified => m_lastModified;

		/// <summary>
		/// This is a read-only view over the stored list itself, not a copy, so callers cannot add
		/// or remove points, but later changes to that list still show through.
		/// </summary>
		public IReadOnlyList<Point3d> points => m_points.AsReadOnly();
		public LPILoadcaseAssignmentScope loadcaseAssignmentScope => m_loadcaseAssignmentScope;
		public override bool IsValid => Value != null;

		public override string TypeName => "AssignLoadPoint";

		public override string TypeDescription => "Assign a point load.";

		public override IGH_Goo Duplicate()
		{
			// Only the load and the scope are deep-copied, so both wrappers end up sharing one
			// point list instance.
			return (new AssignLoadPointGoo(m_points, Value.getDeepCopy(), loadcaseAssignmentScope.getDeepCopy(), componentId, lastModified));
		}

		public override string ToString()
		{
			// The load and the scope are placed on two lines, joined by a carriage return and line
			// feed.
			return string.Format("{0}\r\n{1}", Value, loadcaseAssignmentScope);
		}

		public override bool CastTo<Q>(ref Q target)
		{
			// The cast succeeds only when Q can hold this wrapper, such as the wrapper's own type,
			// IGH_Goo or object; an empty wrapper still returns true but yields a default target.
			if (typeof(Q).IsAssignableFrom(typeof(AssignLoadPointGoo)))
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
