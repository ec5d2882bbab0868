/*
 * Wraps an LPIGeometricSurface with an optional analysis name. Two goos are equal when their
 * surfaces are equal and their analysis names match, while geometricAssignmentEquals compares the
 * surfaces alone. The hash code combines both parts.
 */
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel.Types;
using pelrora.Common;
using System;

namespace pelrora.Goos
{
    public class SurfaceSectionGoo : GH_Goo<LPIGeometricSurface>
    {
        private string m_analysis;

        public SurfaceSectionGoo()
        {
            this.Value = null;
        }

        public SurfaceSectionGoo(LPIGeometricSurface surfaceGeometricAttribute, string analysis = null)
        {
            this.Value = surfaceGeometricAttribute;
            m_analysis = analysis;
        }

        public string analysis => m_analysis;

        public override bool IsValid
        {
            get
            {
                return this.Value != null;
            }
        }

        public override string TypeName
        {
            get
            {
                return "Surface section";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Defines a surface section.";
            }
        }

        public override IGH_Goo Duplicate()
        {
            return new SurfaceSectionGoo(Value.getDeepCopy(), m_analysis);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(LPIGeometricSurface)))
            {
                if (Value == null)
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

        /// <summary>
        /// The pattern match rejects null and every other type. Analysis names are compared
        /// ordinally, and two null names count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SurfaceSectionGoo other))
            {
                return false;
            }
            return Value.Equals(other.Value) && string.Equals(analysis, other.analysis);
        }

        public override int GetHashCode()
        {
            // Each part is weighted by 31 and added to 17. For example, a Value hash of 5 and a
            // null analysis give 17 + 155 + 0 = 172.
            return 17 + Value.GetHashCode() * 31 + (m_analysis?.GetHashCode() ?? 0) * 31;
        }

        /// <summary>
        /// Ignores analysis, so sections that differ only in analysis name count as the same
        /// assignment.
        /// </summary>
        public bool geometricAssignmentEquals(SurfaceSectionGoo other)
        {
            return Value.Equals(other.Value);
        }
    }
}
