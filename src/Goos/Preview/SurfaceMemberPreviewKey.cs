/*
 * Combines a Brep face with a thickness and an eccentricity into one key with value equality. Keys
 * are equal when the faces compare equal by the face's own Equals and both numbers match exactly.
 * The hash uses the same three parts, so equal keys hash alike.
 */
using System;

namespace pelrora.Goos.Preview
{
    class SurfaceMemberPreviewKey : IEquatable<SurfaceMemberPreviewKey>
    {
        private Rhino.Geometry.BrepFace m_rhinoFace;
        private double m_thickness;
        private double m_eccentricity;

        public SurfaceMemberPreviewKey(Rhino.Geometry.BrepFace rhinoFace, double thickness, double eccentricity)
        {
            m_rhinoFace = rhinoFace;
            m_thickness = thickness;
            m_eccentricity = eccentricity;
        }

        public bool Equals(SurfaceMemberPreviewKey other)
        {
            // double.Equals compares exactly, so 0.1 + 0.2 and 0.3 count as different, while two
            // NaN values count as equal.
            return m_rhinoFace.Equals(other.m_rhinoFace)
                && m_thickness.Equals(other.m_thickness)
                && m_eccentricity.Equals(other.m_eccentricity);
        }

        public override bool Equals(object obj)
        {
            var other = obj as SurfaceMemberPreviewKey;
            if (other == null) return false;
            return Equals(other);
        }

        public override int GetHashCode()
        {
            return 17 + m_rhinoFace.GetHashCode() * 31
                      + m_thickness.GetHashCode() * 31
                      + m_eccentricity.GetHashCode() * 31;
        }
    }
}
