/*
 * Wraps a material together with an optional analysis string. Duplicate deep-copies the material
 * and carries the string along. Equality and hashing use both parts, while CastTo yields only the
 * material.
 */
using System.Reflection;
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using BIMExport;
using BIMExport.LPIModelObjects;

using pelrora.Common;

namespace pelrora.Goos
{
	public class MaterialGoo : GH_Goo<LPIMaterial>
	{
		private string m_analysis;
		public MaterialGoo()
		{
			Value = null;
		}
		public MaterialGoo(LPIMaterial material, string analysis = null)
		{
			Value = material;
			m_analysis = analysis;
		}

		public string analysis => m_analysis;
		public override bool IsValid => Value != null;

		public override string TypeName => "Material";

		public override string TypeDescription => "Defines a material.";

		public override IGH_Goo  Duplicate()
        {
            return(new MaterialGoo(Value.getDeepCopy(), m_analysis)); 
        }
   
		public override string ToString()
		{
			return Value.ToString();
		}
		public override bool CastTo<Q>(ref Q target)
		{
			if (typeof(Q).IsAssignableFrom(typeof(LPIMaterial)))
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
			MaterialGoo other = obj as MaterialGoo;
			if (other is null)
				return false;

			// The static String.Equals treats two null analysis strings as equal and a null one as
			// different from any text.
			return Value.Equals(other.Value) && String.Equals(analysis, other.analysis);
		}

		public override int GetHashCode()
		{
			int hash = 17;

			// As a worked case, a material hash of 2 with no analysis gives 17 + 2 * 31 = 79,
			// since a null analysis adds 0; any overflow wraps around.
			hash = hash + Value.GetHashCode() * 31;
			hash = hash + (analysis == null ? 0 : analysis.GetHashCode()) * 31;

			return hash;
		}
	}
}
