/*
 * Wraps a support definition so it can pass between Grasshopper components. Duplicate deep-copies
 * the support, CastTo unwraps it to LPISupport, and equality and hashing defer to the wrapped
 * support.
 */
using System;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using BIMExport;
using BIMExport.LPIModelObjects;

using pelrora.Common;

namespace pelrora.Goos
{
	public class SupportGoo : GH_Goo<LPISupport>
	{
		public SupportGoo()
		{
			Value = null;
		}
		public SupportGoo(LPISupport support)
		{
			Value = support;
		}

		public override bool IsValid => Value != null;

		public override string TypeName => "Support";

		public override string TypeDescription => "Defines a support.";

		public override  IGH_Goo  Duplicate()
        { 
            return(new SupportGoo(Value.getDeepCopy())); 
        }

		public override string ToString()
		{
			return Value.ToString();
		}
		public override bool CastTo<Q>(ref Q target)
		{
			// The cast succeeds when Q can hold an LPISupport, and it hands back the wrapped
			// support itself.
			if (typeof(Q).IsAssignableFrom(typeof(LPISupport)))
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

		public override bool Equals(object obj)
		{
			SupportGoo other = obj as SupportGoo;
			if (other is null)
				return false;

			return this.Value.Equals(other.Value);
		}

		public override int GetHashCode()
		{
			// An empty wrapper hashes to 0; otherwise the support's own hash is used, which keeps
			// it consistent with Equals.
			return Value == null ? 0 : Value.GetHashCode();
		}
	}
}
