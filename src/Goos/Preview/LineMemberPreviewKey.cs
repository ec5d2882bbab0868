/*
 * Combines a Rhino curve, a geometric assignment and a line mesh assignment into one key with
 * value equality. Two keys are equal only when all three parts are equal, and the hash is built
 * from the same three parts. Equal keys therefore always hash alike, which lets the type key a
 * Dictionary or HashSet.
 */
using System;
using System.Collections.Generic;

namespace pelrora.Goos.Preview
{
    class LineMemberPreviewKey : IEquatable<LineMemberPreviewKey>
    {
        private Rhino.Geometry.Curve m_rhinoCurve;
        private BIMExport.LPIModelObjects.LPIGeometricAssignment m_geometricAssignment;
        private BIMExport.LPIModelObjects.LPILineMeshAssignment m_mesh;

        public LineMemberPreviewKey(Rhino.Geometry.Curve rhinoCurve, BIMExport.LPIModelObjects.LPIGeometricAssignment geometricAssignment, BIMExport.LPIModelObjects.LPILineMeshAssignment mesh)
        {
            m_rhinoCurve = rhinoCurve;
            m_geometricAssignment = geometricAssignment;
            m_mesh = mesh;
        }

        public bool Equals(LineMemberPreviewKey other)
        {
            // The curve is compared with its own Equals and must be non-null. Either assignment
            // may be null, and EqualityComparer treats two nulls as equal.
            return m_rhinoCurve.Equals(other.m_rhinoCurve)
                && EqualityComparer<BIMExport.LPIModelObjects.LPIGeometricAssignment>.Default.Equals(m_geometricAssignment, other.m_geometricAssignment)
                && EqualityComparer<BIMExport.LPIModelObjects.LPILineMeshAssignment>.Default.Equals(m_mesh, other.m_mesh);
        }

        public override bool Equals(object obj)
        {
            var other = obj as LineMemberPreviewKey;
            if (other == null) return false;
            return Equals(other);
        }

        public override int GetHashCode()
        {
            // A null assignment adds 0, matching how Equals handles nulls.
            return 17
                + m_rhinoCurve.GetHashCode() * 31
                + (m_geometricAssignment?.GetHashCode()??0) * 31
                + (m_mesh?.GetHashCode()??0) * 31;
        }
    }
}
