/*
 * Wraps a section together with an optional analysis string and two offsets, ez and ey. Duplicate
 * deep-copies the section and carries the other three values along. Full equality compares all
 * four parts. geometricAssignmentEquals ignores the analysis string, so sections that differ only
 * in analysis still match.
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
	public class SectionGoo : GH_Goo<LPISection>, IEquatable<SectionGoo>
	{
		private string m_analysis;
		private double m_ez;
		private double m_ey;

		public SectionGoo()
		{
			Value = null;
		}

		public SectionGoo(LPISection section, string analysis = null, double ez = 0, double ey = 0)
		{
			Value = section;
			m_analysis = analysis;
			m_ey = ey;
			// The constructor takes ez before ey, and Duplicate passes them in that same order, so
			// neither offset gets swapped.
			m_ez = ez;
		}

		public string analysis => m_analysis;
		public double ez => m_ez;
		public double ey => m_ey;

		public override bool IsValid => Value != null;

		public override string TypeName => "Section";

		public override string TypeDescription => "Defines a section.";

		public override IGH_Goo  Duplicate()
        {
            return(new SectionGoo(Value.getDeepCopy(), m_analysis, m_ez, m_ey)); 
        }
   
		public override string ToString()
		{
			return Value.ToString();
		}
		public override bool CastTo<Q>(ref Q target)
		{
			if (typeof(Q).IsAssignableFrom(typeof(LPISection)))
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

		public bool Equals(SectionGoo other)
		{
			// The offsets are compared through MathHelpers.isEqual rather than ==, while the
			// analysis strings and the sections use their own equality.
			return MathHelpers.isEqual(m_ey, other.m_ey)&& MathHelpers.isEqual(m_ez, other.m_ez) && String.Equals(analysis, other.analysis) && this.Value.Equals(other.Value);
		}

		public override bool Equals(object obj)
		{
			SectionGoo other = obj as SectionGoo;
			if (other is null)
				return false;

			return Equals(other);
		}

		public override int GetHashCode()
		{
			int hash = 17;

			// The hash leaves out ez and ey, but objects that Equals accepts also agree on section
			// and analysis, so they still hash alike; for example, a section hash of 1 with a null
			// analysis gives 48.
			hash = hash + Value.GetHashCode() * 31;
			hash = hash + (m_analysis == null ? 0 : m_analysis.GetHashCode()) * 31;

			return hash;
		}

		public bool geometricAssignmentEquals(SectionGoo other)
		{
			// This is the same test as Equals without the analysis string.
			return MathHelpers.isEqual(m_ey, other.m_ey)&& MathHelpers.isEqual(m_ez, other.m_ez) && this.Value.Equals(other.Value);
		}
	}
}
