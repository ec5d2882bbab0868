// Replacement of LORVILOR's BIMExport library (small working replacement): 3D vector.
using System;
using BIMExport.LPIGeometry;

namespace BIMExport.Geometry
{
    public class Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public static Vector3d fromPoints(LPIPoint a, LPIPoint b)
        {
            return new Vector3d(b.X - a.X, b.Y - a.Y, b.Z - a.Z);
        }

        public Vector3d crossProduct(Vector3d o)
        {
            return new Vector3d(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        }

        public double dotProduct(Vector3d o)
        {
            return X * o.X + Y * o.Y + Z * o.Z;
        }

        public Vector3d normalized()
        {
            double l = length;
            return l == 0 ? new Vector3d(0, 0, 0) : new Vector3d(X / l, Y / l, Z / l);
        }

        public Vector3d scaled(double f)
        {
            return new Vector3d(X * f, Y * f, Z * f);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3d v && v.X == X && v.Y == Y && v.Z == Z;
        }

        public override int GetHashCode()
        {
            return (X, Y, Z).GetHashCode();
        }

        public override string ToString()
        {
            return $"({X}, {Y}, {Z})";
        }
    }
}
