// Replacement of LORVILOR's BIMExport library (small working replacement): LPI points and vertices.
using System;
using BIMExport.Geometry;

namespace BIMExport.LPIGeometry
{
    public class LPIPoint
    {
        // Points closer than this coincide (model length units).
        public const double TOLERANCE = 1e-6;

        public LPIPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double distanceTo(LPIPoint p)
        {
            return Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y) + (Z - p.Z) * (Z - p.Z));
        }

        public bool coincidesWith(LPIPoint p)
        {
            return p != null && distanceTo(p) <= TOLERANCE;
        }

        public LPIPoint plus(Vector3d v)
        {
            return new LPIPoint(X + v.X, Y + v.Y, Z + v.Z);
        }

        public override bool Equals(object obj)
        {
            return obj is LPIPoint p && coincidesWith(p);
        }

        // Rounded to the tolerance: points equal within the tolerance nearly always hash alike.
        public override int GetHashCode()
        {
            return (Math.Round(X, 6), Math.Round(Y, 6), Math.Round(Z, 6)).GetHashCode();
        }

        public override string ToString()
        {
            return $"({X}, {Y}, {Z})";
        }
    }
}
