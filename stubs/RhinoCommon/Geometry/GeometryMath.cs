// Stand-in of RhinoCommon (plain, for pelrora): internal helpers (B-spline evaluation, knot insertion, quadrature, CRC).
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    internal static class GeometryMath
    {
        internal const double Tolerance = 1e-9;

        internal static double Degrees(double radians)
        {
            if (Math.Abs(radians - 2 * Math.PI) <= 1e-12)
                return 360.0;
            return radians * (180.0 / Math.PI);
        }

        // Centre and (unit) normal of the circle start -> interior -> end, normal oriented so the points run counter-clockwise.
        internal static bool Circumcircle(Point3d a, Point3d b, Point3d c, out Point3d center, out Vector3d normal)
        {
            Vector3d ab = b - a, ac = c - a;
            Vector3d n = Vector3d.CrossProduct(ab, ac);
            double n2 = n * n;
            center = a;
            normal = n;
            double scale = Math.Max(ab * ab, ac * ac);
            if (!(n2 > 1e-24 * scale * scale) || scale == 0)
                return false;
            Vector3d v = Vector3d.CrossProduct(n, ab) * (ac * ac) + Vector3d.CrossProduct(ac, n) * (ab * ab);
            center = a + v / (2 * n2);
            normal.Unitize();
            return true;
        }

        // World axes x, y with x cross y = z, when z is (anti)parallel to a world axis.
        internal static bool WorldAxes(Vector3d z, out Vector3d x, out Vector3d y)
        {
            Vector3d ex = Vector3d.XAxis, ey = Vector3d.YAxis, ez = Vector3d.ZAxis;
            double l = z.Length;
            if (Math.Abs(z * ez) > (1 - 1e-12) * l)
            {
                x = z.Z > 0 ? ex : ey;
                y = z.Z > 0 ? ey : ex;
            }
            else if (Math.Abs(z * ex) > (1 - 1e-12) * l)
            {
                x = z.X > 0 ? ey : ez;
                y = z.X > 0 ? ez : ey;
            }
            else if (Math.Abs(z * ey) > (1 - 1e-12) * l)
            {
                x = z.Y > 0 ? ez : ex;
                y = z.Y > 0 ? ex : ez;
            }
            else
            {
                x = y = Vector3d.Zero;
                return false;
            }
            return l > 0;
        }

        // The same plane with world axes and its origin nearest the world origin, when its normal is a world axis.
        internal static Plane WorldAligned(Plane p)
        {
            if (!WorldAxes(p.ZAxis, out Vector3d x, out Vector3d y))
                return p;
            Vector3d n = Vector3d.CrossProduct(x, y);
            return new Plane(Point3d.Origin + n * (n * new Vector3d(p.Origin)), x, y);
        }

        // Counter-clockwise angle in [0, 2pi) of p around the plane's origin measured from the x axis.
        internal static double AngleInPlane(Plane plane, Point3d p)
        {
            Vector3d d = p - plane.Origin;
            double a = Math.Atan2(d * plane.YAxis, d * plane.XAxis);
            if (a <= 0)
                a += 2 * Math.PI;
            return a;
        }

        // ---- B-splines. Knots here are the full vector (count + order values). Points are homogeneous (x*w, y*w, z*w, w).

        internal static int FindSpan(int count, int degree, double u, double[] U)
        {
            if (u >= U[count])
                return count - 1;
            if (u <= U[degree])
                return degree;
            int lo = degree, hi = count;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (u < U[mid])
                    hi = mid;
                else
                    lo = mid;
            }
            return lo;
        }

        internal static double[] DeBoor(int degree, double[] U, double[][] P, double u)
        {
            int count = P.Length;
            int k = FindSpan(count, degree, u, U);
            double[][] d = new double[degree + 1][];
            for (int j = 0; j <= degree; j++)
                d[j] = (double[])P[j + k - degree].Clone();
            for (int r = 1; r <= degree; r++)
            {
                for (int j = degree; j >= r; j--)
                {
                    double den = U[j + 1 + k - r] - U[j + k - degree];
                    double alpha = den == 0 ? 0 : (u - U[j + k - degree]) / den;
                    for (int c = 0; c < 4; c++)
                        d[j][c] = (1 - alpha) * d[j - 1][c] + alpha * d[j][c];
                }
            }
            return d[degree];
        }

        // Control points and knots of the derivative (degree - 1) of a homogeneous B-spline.
        internal static void Derivative(int degree, double[] U, double[][] P, out double[] dU, out double[][] dP)
        {
            int n = P.Length;
            dP = new double[n - 1][];
            for (int i = 0; i < n - 1; i++)
            {
                double den = U[i + degree + 1] - U[i + 1];
                dP[i] = new double[4];
                for (int c = 0; c < 4; c++)
                    dP[i][c] = den == 0 ? 0 : degree * (P[i + 1][c] - P[i][c]) / den;
            }
            dU = new double[U.Length - 2];
            Array.Copy(U, 1, dU, 0, dU.Length);
        }

        // Point and first derivative of a rational B-spline (homogeneous points).
        internal static void Evaluate(int degree, double[] U, double[][] P, double u, out Point3d point, out Vector3d derivative)
        {
            double[] a = DeBoor(degree, U, P, u);
            point = new Point3d(a[0] / a[3], a[1] / a[3], a[2] / a[3]);
            if (degree < 1)
            {
                derivative = Vector3d.Zero;
                return;
            }
            Derivative(degree, U, P, out double[] dU, out double[][] dP);
            double[] da = DeBoor(degree - 1, dU, dP, u);
            derivative = new Vector3d((da[0] - da[3] * point.X) / a[3], (da[1] - da[3] * point.Y) / a[3], (da[2] - da[3] * point.Z) / a[3]);
        }

        // Inserts knot u once (Boehm).
        internal static void InsertKnot(int degree, ref double[] U, ref double[][] P, double u)
        {
            int n = P.Length;
            int k = FindSpan(n, degree, u, U);
            if (u >= U[n])
                k = n - 1;
            double[][] Q = new double[n + 1][];
            for (int i = 0; i <= n; i++)
            {
                if (i <= k - degree)
                    Q[i] = (double[])P[i].Clone();
                else if (i >= k + 1)
                    Q[i] = (double[])P[i - 1].Clone();
                else
                {
                    double den = U[i + degree] - U[i];
                    double a = den == 0 ? 0 : (u - U[i]) / den;
                    Q[i] = new double[4];
                    for (int c = 0; c < 4; c++)
                        Q[i][c] = (1 - a) * P[i - 1][c] + a * P[i][c];
                }
            }
            double[] V = new double[U.Length + 1];
            for (int i = 0; i <= k; i++)
                V[i] = U[i];
            V[k + 1] = u;
            for (int i = k + 1; i < U.Length; i++)
                V[i + 1] = U[i];
            U = V;
            P = Q;
        }

        // Basis function values N[span-degree .. span] at u.
        internal static double[] BasisFunctions(int span, double u, int degree, double[] U)
        {
            double[] N = new double[degree + 1];
            double[] left = new double[degree + 1];
            double[] right = new double[degree + 1];
            N[0] = 1;
            for (int j = 1; j <= degree; j++)
            {
                left[j] = u - U[span + 1 - j];
                right[j] = U[span + j] - u;
                double saved = 0;
                for (int r = 0; r < j; r++)
                {
                    double den = right[r + 1] + left[j - r];
                    double temp = den == 0 ? 0 : N[r] / den;
                    N[r] = saved + right[r + 1] * temp;
                    saved = left[j - r] * temp;
                }
                N[j] = saved;
            }
            return N;
        }

        // Rhino knots (count + degree - 1 values) -> full knot vector.
        internal static double[] FullKnots(double[] knots)
        {
            double[] U = new double[knots.Length + 2];
            U[0] = knots[0];
            Array.Copy(knots, 0, U, 1, knots.Length);
            U[U.Length - 1] = knots[knots.Length - 1];
            return U;
        }

        internal static double[] RhinoKnots(double[] U)
        {
            double[] k = new double[U.Length - 2];
            Array.Copy(U, 1, k, 0, k.Length);
            return k;
        }

        // Clamped uniform knots (Rhino convention) on [0, count - degree].
        internal static double[] ClampedUniformKnots(int count, int degree)
        {
            double[] k = new double[count + degree - 1];
            for (int i = 0; i < k.Length; i++)
                k[i] = Math.Min(Math.Max(i - degree + 1, 0), count - degree);
            return k;
        }

        // ---- Gauss-Legendre quadrature (8 points on [-1, 1]).
        private static readonly double[] s_gx = { -0.9602898564975363, -0.7966664774136267, -0.5255324099163290, -0.1834346424956498, 0.1834346424956498, 0.5255324099163290, 0.7966664774136267, 0.9602898564975363 };
        private static readonly double[] s_gw = { 0.1012285362903763, 0.2223810344533745, 0.3137066458778873, 0.3626837833783620, 0.3626837833783620, 0.3137066458778873, 0.2223810344533745, 0.1012285362903763 };

        // Integral of f over [a, b] split at the given breaks, each piece subdivided 'sub' times.
        internal static double Integrate(Func<double, double> f, double a, double b, IEnumerable<double> breaks, int sub = 4)
        {
            if (a == b)
                return 0;
            double sign = 1;
            if (b < a)
            {
                double t = a;
                a = b;
                b = t;
                sign = -1;
            }
            List<double> pts = new List<double> { a };
            foreach (double k in breaks)
            {
                if (k > a && k < b)
                    pts.Add(k);
            }
            pts.Add(b);
            pts.Sort();
            double sum = 0;
            for (int i = 1; i < pts.Count; i++)
            {
                double h = (pts[i] - pts[i - 1]) / sub;
                if (h <= 0)
                    continue;
                for (int s = 0; s < sub; s++)
                {
                    double lo = pts[i - 1] + s * h, mid = lo + h / 2, half = h / 2;
                    for (int g = 0; g < s_gx.Length; g++)
                        sum += s_gw[g] * half * f(mid + half * s_gx[g]);
                }
            }
            return sign * sum;
        }

        // ---- CRC-32 (IEEE) over doubles.
        private static uint[] s_crcTable;

        internal static uint Crc32(uint remainder, IEnumerable<double> data)
        {
            if (s_crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint c = i;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[i] = c;
                }
                s_crcTable = table;
            }
            uint crc = ~remainder;
            foreach (double d in data)
            {
                foreach (byte b in BitConverter.GetBytes(d))
                    crc = s_crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return ~crc;
        }

        // Area (signed, counter-clockwise positive) of a closed polygon in the xy plane.
        internal static double SignedArea(IList<Point3d> pts)
        {
            double a = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                Point3d p = pts[i], q = pts[(i + 1) % pts.Count];
                a += p.X * q.Y - q.X * p.Y;
            }
            return a / 2;
        }

        // Even-odd test of (x, y) against a closed polygon in the xy plane.
        internal static bool InsidePolygon(IList<Point3d> pts, double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
            {
                Point3d a = pts[i], b = pts[j];
                if ((a.Y > y) != (b.Y > y) && x < (b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        // Distance from (x, y) to the polygon's edges in the xy plane.
        internal static double DistanceToPolygon(IList<Point3d> pts, double x, double y)
        {
            double best = double.MaxValue;
            for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
            {
                Point3d a = pts[j], b = pts[i];
                double dx = b.X - a.X, dy = b.Y - a.Y;
                double l2 = dx * dx + dy * dy;
                double t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((x - a.X) * dx + (y - a.Y) * dy) / l2));
                double ex = a.X + t * dx - x, ey = a.Y + t * dy - y;
                best = Math.Min(best, Math.Sqrt(ex * ex + ey * ey));
            }
            return best;
        }
    }
}
