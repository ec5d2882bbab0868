/*
 * Wraps a loadcase assignment scope so it can pass between Grasshopper components. Duplicate
 * deep-copies the scope, and CastTo unwraps it.
 */
using Grasshopper.Kernel.Types;
using BIMExport.LPIModelObjects;

using pelrora.Common;

namespace pelrora.Goos
{
	public class LoadcaseAssignmentScopeGoo : GH_Goo<LPILoadcaseAssignmentScope>
	{
		public LoadcaseAssignmentScopeGoo()
		{
			Value = null;
		}

		public LoadcaseAssignmentScopeGoo(LPILoadcaseAssignmentScope scope)
		{
			Value = scope;
		}

		public override bool IsValid => Value != null;

		public override string TypeName => "LoadcaseAssignmentScope";

		public override string TypeDescription => "Loadcase scope for load assignment.";

		public override IGH_Goo Duplicate()
		{
			return (new LoadcaseAssignmentScopeGoo(Value.getDeepCopy()));
		}

		public override string ToString()
		{
			return Value.ToString();
		}
		public override bool CastTo<Q>(ref Q target)
		{
			// The cast succeeds when Q can hold the scope type; an empty wrapper still returns
			// true, with a default target.
			if (typeof(Q).IsAssignableFrom(typeof(LPILoadcaseAssignmentScope)))
			{
				if (Value is null)
				{
					target = default;
				}
				else
				{
					target = (Q)(object)Value;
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
