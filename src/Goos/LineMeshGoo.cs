/*
 * Wraps a line mesh together with an optional beta angle so both can travel between Grasshopper
 * components. Duplicate deep-copies the mesh and carries the angle along. Equality and hashing
 * take both the mesh and the angle into account, while CastTo yields only the mesh.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using BIMExport;
using BIMExport.LPIModelObjects;

using pelrora.Common;

namespace pelrora.Goos
{
	public class LineMeshGoo : GH_Goo<LPILineMesh>, IEquatable<LineMeshGoo>
	{
		/// <summary>
		/// A null angle means no angle was given, and Equals and GetHashCode treat that as a value
		/// of its own.
		/// </summary>
		private double? m_betaAngle;
		public LineMeshGoo()
		{
			Value = null;
		}
		public LineMeshGoo(LPILineMesh lineMesh, double? betaAngle = null)
		{ 
			Value = lineMesh;
			m_betaAngle = betaAngle;
		}

		public double? betaAngle => m_betaAngle;
		public override bool IsValid => Value != null;

		public override string TypeName => "Line mesh";

		public override string TypeDescription => "Defines a line mesh.";

		public override IGH_Goo  Duplicate()
        {
			return (new LineMeshGoo(Value.getDeepCopy(), m_betaAngle));
        }

		public override string ToString()
		{
			return Value.ToString();		

		}
		public override bool CastTo<Q>(ref Q target)
		{
			if (typeof(Q).IsAssignableFrom(typeof(LPILineMesh)))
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

		public bool Equals(LineMeshGoo other)
		{
			// With the nullable comparer, two missing angles count as equal, while a missing angle
			// and a present one never do.
			return m_value.Equals(other.m_value) && EqualityComparer<double?>.Default.Equals(this.m_betaAngle, other.m_betaAngle);
		}

		public override bool Equals(object obj)
		{
			LineMeshGoo other = obj as LineMeshGoo;
			if (other is null)
				return false;

			return Equals(other);
		}

		public override int GetHashCode()
		{
			int hash = 17;

			// As a worked case, a mesh hash of 1 with no angle gives 17 + 1 * 31 = 48; a present
			// angle adds its own hash times 31, and any overflow wraps around.
			hash = hash + Value.GetHashCode() * 31;
			if (m_betaAngle.HasValue)
				hash = hash + m_betaAngle.Value.GetHashCode() * 31;

			return hash;
		}
	}
}
