/*
 * Wraps a custom attribute so it can pass between Grasshopper components. Duplicate deep-copies
 * the attribute. CastTo unwraps it to the attribute type, and equality and hashing both defer to
 * the wrapped attribute.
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
	public class CustomAttributeGoo : GH_Goo<LPICustomAttribute>
	{
		public CustomAttributeGoo()
		{
			Value = null;
		}
		public CustomAttributeGoo(LPICustomAttribute customAttribute)
		{
			Value = customAttribute;
		}

		public override bool IsValid => Value != null;

		public override string TypeName => "Custom attribute";

		public override string TypeDescription => "Defines a custom attribute.";

		public override  IGH_Goo  Duplicate()
		{ 
			return(new CustomAttributeGoo(Value.getDeepCopy())); 
		}

		public override string ToString()
		{
			return Value.ToString();
		}
		public override bool CastTo<Q>(ref Q target)
		{
			// The cast succeeds when Q can hold an LPICustomAttribute; it unwraps the value rather
			// than handing out the wrapper.
			if (typeof(Q).IsAssignableFrom(typeof(LPICustomAttribute)))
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
			// Only other CustomAttributeGoo instances can compare equal, and then only when their
			// wrapped attributes are equal.
			CustomAttributeGoo other = obj as CustomAttributeGoo;
			if (other is null)
				return false;

			return this.Value.Equals(other.Value);
		}

		public override int GetHashCode()
		{
			// The hash comes from the wrapped attribute, so it matches Equals.
			return Value.GetHashCode();
		}
	}
}
