/*
 * Wraps an attribute that is referred to by name and type, so it can pass between Grasshopper
 * components. Duplicate deep-copies the attribute, CastTo unwraps it, and equality and hashing
 * defer to the wrapped value.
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
	public class ReferredAttributeGoo : GH_Goo<LPIReferredAttribute>
	{
		public ReferredAttributeGoo()
		{
			Value = null;
		}
		public ReferredAttributeGoo(LPIReferredAttribute referredAttribute)
		{
			Value = referredAttribute;
		}

		public override bool IsValid => Value != null;

		public override string TypeName => "Referred attribute";

		public override string TypeDescription => "Describes an attribute referred by name and type.";

		public override  IGH_Goo  Duplicate()
        { 
            return(new ReferredAttributeGoo(Value.getDeepCopy())); 
        }
		public override string ToString()
		{
			return Value.ToString();
		}
		public override bool CastTo<Q>(ref Q target)
		{
			// The cast succeeds when Q can hold an LPIReferredAttribute, and it returns the
			// wrapped value, not the wrapper.
			if (typeof(Q).IsAssignableFrom(typeof(LPIReferredAttribute)))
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
			ReferredAttributeGoo other = obj as ReferredAttributeGoo;
			if (other is null)
				return false;

			// Two wrappers are equal only when their wrapped attributes are, and the hash below
			// follows the same value.
			return this.Value.Equals(other.Value);
		}

		public override int GetHashCode()
		{
			return this.Value.GetHashCode();
		}
	}
}
