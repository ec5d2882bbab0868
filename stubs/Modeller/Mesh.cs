// Stand-in of the LORVILOR Modeller program: feature geometry (lines, arcs, circles, NURBS) and the plain mesher.
//
// Meshing (deliberately plain):
//  - a point feature gets one node;
//  - a line feature is split into N equal-parameter two-node elements (N = "divisions" of an assigned Line mesh
//    attribute, else ceil(length / "elementLength"), else 4); a line that bounds a surface and has no Line mesh
//    attribute gets no elements, its nodes are its two end nodes and the other features' nodes lying on it;
//    surfaces and volumes take N likewise, with "elementSize" over their largest extent;
//  - a planar surface is projected to its plane (x axis along the first boundary edge), its bounding
//    rectangle is split into N x N cells and every cell whose centre lies inside the outer loop and outside
//    the holes becomes a four-node element (N from a Surface mesh attribute, else 4); a NURBS surface is split
//    into N x N cells of its parameter domain (trims ignored); a face of a volume without a Surface mesh
//    attribute gets no elements;
//  - a volume is meshed as the axis-aligned bounding box of its faces, N x N x N eight-node elements (N from a
//    Volume mesh attribute, else 2).
// Coincident nodes (1e-6) are shared between features. Node and element ids count from 1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Modeller
{
    internal static class V
    {
        public static double[] add(double[] a, double[] b) => new[] { a[0] + b[0], a[1] + b[1], a[2] + b[2] };
        public static double[] sub(double[] a, double[] b) => new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };
        public static double[] mul(double[] a, double s) => new[] { a[0] * s, a[1] * s, a[2] * s };
        public static double dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
        public static double[] cross(double[] a, double[] b) => new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        public static double len(double[] a) => Math.Sqrt(dot(a, a));
        public static double[] unit(double[] a) => mul(a, 1 / len(a));
    }

    public abstract class Curve
    {
        // Point at normalised parameter t in [0, 1].
        public abstract double[] at(double t);
        internal virtual int segments => 8;

        // Distance from p to the curve: the nearest of 65 points along it, refined by ternary search around it.
        public double distanceTo(double[] p)
        {
            Func<double, double> d = t => V.len(V.sub(at(t), p));
            double best = Enumerable.Range(0, 65).Select(i => i / 64.0).OrderBy(d).First();
            double a = Math.Max(0, best - 1 / 64.0), b = Math.Min(1, best + 1 / 64.0);
            for (int i = 0; i < 60; i++)
            {
                if (d(a + (b - a) / 3) < d(b - (b - a) / 3))
                {
                    b -= (b - a) / 3;
                }
                else
                {
                    a += (b - a) / 3;
                }
            }
            return d((a + b) / 2);
        }

        public double length
        {
            get
            {
                double sum = 0;
                for (int i = 0; i < 64; i++)
                {
                    sum += V.len(V.sub(at((i + 1) / 64.0), at(i / 64.0)));
                }
                return sum;
            }
        }
    }

    public class LineCurve : Curve
    {
        private readonly double[] m_a, m_b;
        public LineCurve(double[] a, double[] b) { m_a = a; m_b = b; }
        public override double[] at(double t) => V.add(m_a, V.mul(V.sub(m_b, m_a), t));
        internal override int segments => 1;
    }

    // Arc through three points (start, a point on the arc, end), or a full circle (start, centre, normal).
    public class ArcCurve : Curve
    {
        private readonly double[] m_c, m_u, m_v;
        private readonly double m_r, m_sweep;

        public ArcCurve(double[] a, double[] m, double[] b)
        {
            double[] ab = V.sub(b, a), am = V.sub(m, a);
            double[] n = V.cross(am, ab);
            double nn = V.dot(n, n);
            // circumcentre of the triangle a, m, b
            m_c = V.add(a, V.mul(V.add(V.mul(V.cross(n, am), V.dot(ab, ab)), V.mul(V.cross(ab, n), V.dot(am, am))), 0.5 / nn));
            m_r = V.len(V.sub(a, m_c));
            m_u = V.unit(V.sub(a, m_c));
            m_v = V.cross(V.unit(n), m_u);
            double[] e = V.sub(b, m_c);
            m_sweep = Math.Atan2(V.dot(e, m_v), V.dot(e, m_u));
            if (m_sweep <= 0)
            {
                m_sweep += 2 * Math.PI;
            }
        }

        public ArcCurve(double[] start, double[] centre, double[] normal, bool fullCircle)
        {
            m_c = centre;
            m_r = V.len(V.sub(start, centre));
            m_u = V.unit(V.sub(start, centre));
            m_v = V.cross(V.unit(normal), m_u);
            m_sweep = 2 * Math.PI;
        }

        public override double[] at(double t)
        {
            double a = t * m_sweep;
            return V.add(m_c, V.add(V.mul(m_u, m_r * Math.Cos(a)), V.mul(m_v, m_r * Math.Sin(a))));
        }
    }

    // Rational B-spline basis evaluation shared by curves and surfaces.
    internal class Nurbs
    {
        public readonly int degree, count;
        public readonly double[] knots;

        public Nurbs(int degree, int count, IList<double> knots)
        {
            this.degree = degree;
            this.count = count;
            var k = knots.ToList();
            if (k.Count == count + degree - 1)
            {
                k.Insert(0, k[0]);
                k.Add(k[k.Count - 1]);
            }
            if (k.Count != count + degree + 1)
            {
                throw LateBound.error("Knot vector does not match degree and control points");
            }
            this.knots = k.ToArray();
        }

        public double param(double t) => knots[degree] + t * (knots[count] - knots[degree]);

        // First control point index and the degree+1 basis values at parameter u.
        public int basis(double u, out double[] n)
        {
            int i = degree;
            while (i < count - 1 && u >= knots[i + 1])
            {
                i++;
            }
            n = new double[degree + 1];
            var left = new double[degree + 1];
            var right = new double[degree + 1];
            n[0] = 1;
            for (int j = 1; j <= degree; j++)
            {
                left[j] = u - knots[i + 1 - j];
                right[j] = knots[i + j] - u;
                double saved = 0;
                for (int r = 0; r < j; r++)
                {
                    double temp = n[r] / (right[r + 1] + left[j - r]);
                    n[r] = saved + right[r + 1] * temp;
                    saved = left[j - r] * temp;
                }
                n[j] = saved;
            }
            return i - degree;
        }
    }

    public class SplineCurve : Curve
    {
        private readonly Nurbs m_basis;
        private readonly double[][] m_points; // x, y, z, w

        public SplineCurve(int degree, IList<double> knots, double[][] points)
        {
            m_basis = new Nurbs(degree, points.Length, knots);
            m_points = points;
        }

        public override double[] at(double t)
        {
            int first = m_basis.basis(m_basis.param(t), out double[] n);
            double[] sum = new double[3];
            double w = 0;
            for (int j = 0; j < n.Length; j++)
            {
                double[] p = m_points[first + j];
                sum = V.add(sum, V.mul(p, n[j] * p[3]));
                w += n[j] * p[3];
            }
            return V.mul(sum, 1 / w);
        }
    }

    public class NurbsSurface
    {
        private readonly Nurbs m_u, m_v;
        private readonly double[][,] m_points; // [coordinate x,y,z,w][i,j]

        public NurbsSurface(int degreeU, int degreeV, IList<double> knotsU, IList<double> knotsV, double[,][] points)
        {
            m_u = new Nurbs(degreeU, points.GetLength(0), knotsU);
            m_v = new Nurbs(degreeV, points.GetLength(1), knotsV);
            m_points = new double[4][,];
            for (int c = 0; c < 4; c++)
            {
                m_points[c] = new double[points.GetLength(0), points.GetLength(1)];
                for (int i = 0; i < points.GetLength(0); i++)
                {
                    for (int j = 0; j < points.GetLength(1); j++)
                    {
                        m_points[c][i, j] = points[i, j][c];
                    }
                }
            }
        }

        public double[] at(double s, double t)
        {
            int fu = m_u.basis(m_u.param(s), out double[] nu);
            int fv = m_v.basis(m_v.param(t), out double[] nv);
            double[] sum = new double[3];
            double w = 0;
            for (int a = 0; a < nu.Length; a++)
            {
                for (int b = 0; b < nv.Length; b++)
                {
                    double f = nu[a] * nv[b] * m_points[3][fu + a, fv + b];
                    sum = V.add(sum, V.mul(new[] { m_points[0][fu + a, fv + b], m_points[1][fu + a, fv + b], m_points[2][fu + a, fv + b] }, f));
                    w += f;
                }
            }
            return V.mul(sum, 1 / w);
        }
    }

    public class Node : LateBound
    {
        public int id { get; internal set; }
        public double[] xyz { get; }
        internal Node(double[] xyz) { this.xyz = xyz; }

        private int getID() => id;

        private void getXYZ(ref double x, ref double y, ref double z)
        {
            x = xyz[0];
            y = xyz[1];
            z = xyz[2];
        }
    }

    public class Element : LateBound
    {
        public int id { get; internal set; }
        public Feature feature { get; }
        public Node[] nodes { get; }
        internal Element(Feature feature, Node[] nodes) { this.feature = feature; this.nodes = nodes; }

        public double[] centroid => V.mul(nodes.Select(n => n.xyz).Aggregate(V.add), 1.0 / nodes.Length);

        // Length, area or volume of the element.
        public double measure
        {
            get
            {
                if (nodes.Length == 2)
                {
                    return V.len(V.sub(nodes[1].xyz, nodes[0].xyz));
                }
                if (nodes.Length == 4)
                {
                    return 0.5 * V.len(V.cross(V.sub(nodes[2].xyz, nodes[0].xyz), V.sub(nodes[3].xyz, nodes[1].xyz)));
                }
                double[] d = V.sub(nodes[6].xyz, nodes[0].xyz);
                return Math.Abs(d[0] * d[1] * d[2]);
            }
        }

        private int getID() => id;
        private object[] getNodes() => nodes.ToArray<object>();
    }

    public class Mesh
    {
        public readonly List<Node> nodes = new List<Node>();
        public readonly List<Element> elements = new List<Element>();
        private readonly Dictionary<string, Node> m_byPosition = new Dictionary<string, Node>();
        private readonly Dictionary<Feature, List<Node>> m_featureNodes = new Dictionary<Feature, List<Node>>();

        public List<Node> nodesOf(Feature f) => m_featureNodes.TryGetValue(f, out List<Node> ns) ? ns : new List<Node>();
        public List<Element> elementsOf(Feature f) => elements.Where(e => e.feature == f).ToList();

        private Node node(double[] p, Feature f)
        {
            string key = string.Join(",", p.Select(c => Math.Round(c, 6).ToString("R", CultureInfo.InvariantCulture).Replace("-0", "0")));
            if (!m_byPosition.TryGetValue(key, out Node n))
            {
                n = new Node(p) { id = nodes.Count + 1 };
                nodes.Add(n);
                m_byPosition.Add(key, n);
            }
            if (!m_featureNodes.TryGetValue(f, out List<Node> list))
            {
                m_featureNodes[f] = list = new List<Node>();
            }
            if (!list.Contains(n))
            {
                list.Add(n);
            }
            return n;
        }

        private void element(Feature f, params Node[] ns)
        {
            elements.Add(new Element(f, ns) { id = elements.Count + 1 });
        }

        private static bool isBoundary(Database db, Feature line) => db.features.Any(o => o.loops != null && o.loops.Any(l => l.Contains(line)));

        private static bool hasAttribute(Database db, Feature f, string type) =>
            db.attributes.Any(x => string.Equals(x.type, type, StringComparison.OrdinalIgnoreCase) && x.assignments.Any(s => s.feature == f));

        // Divisions from an assigned mesh attribute: "divisions", else "elementLength"/"elementSize" over the size.
        private static int divisions(Database db, Feature f, string meshType, int fallback, double size)
        {
            Attribute a = db.attributes.FirstOrDefault(x => string.Equals(x.type, meshType, StringComparison.OrdinalIgnoreCase) && x.assignments.Any(s => s.feature == f));
            if (a == null)
            {
                return fallback;
            }
            double element = a.number("elementLength", a.number("elementSize"));
            int n = a.number("divisions") > 0 ? (int)a.number("divisions") : element > 0 ? (int)Math.Ceiling(size / element - 1e-9) : fallback;
            return Math.Max(1, n);
        }

        private static double size(Feature f)
        {
            double[][] box = f.kind == "Volume" ? boundingBox(f) : null;
            if (box == null)
            {
                List<double[]> points = f.nurbs != null ? new List<double[]> { f.nurbs.at(0, 0), f.nurbs.at(1, 0), f.nurbs.at(0, 1), f.nurbs.at(1, 1) } : polygon(f.loops[0]);
                box = new[] { new[] { points.Min(p => p[0]), points.Min(p => p[1]), points.Min(p => p[2]) }, new[] { points.Max(p => p[0]), points.Max(p => p[1]), points.Max(p => p[2]) } };
            }
            double[] d = V.sub(box[1], box[0]);
            return Math.Max(d[0], Math.Max(d[1], d[2]));
        }

        public static Mesh build(Database db)
        {
            var m = new Mesh();
            foreach (Feature f in db.features)
            {
                if (f.kind == "Point")
                {
                    m.node(f.point, f);
                }
                else if (f.kind == "Line" && isBoundary(db, f) && !hasAttribute(db, f, "Line mesh"))
                {
                    m.node(f.curve.at(0), f);
                    m.node(f.curve.at(1), f);
                }
                else if (f.kind == "Line")
                {
                    int n = divisions(db, f, "Line mesh", 4, f.curve.length);
                    Node previous = m.node(f.curve.at(0), f);
                    for (int i = 1; i <= n; i++)
                    {
                        Node next = m.node(f.curve.at((double)i / n), f);
                        m.element(f, previous, next);
                        previous = next;
                    }
                }
                else if (f.kind == "Surface" && db.features.Any(o => o.faces != null && o.faces.Contains(f)) && !hasAttribute(db, f, "Surface mesh"))
                {
                    continue; // a face of a volume without its own mesh attribute
                }
                else if (f.kind == "Surface")
                {
                    m.meshSurface(f, divisions(db, f, "Surface mesh", 4, size(f)));
                }
                else
                {
                    m.meshVolume(f, divisions(db, f, "Volume mesh", 2, size(f)));
                }
            }
            foreach (Feature f in db.features.Where(f => f.kind == "Line" && !m.elementsOf(f).Any()))
            {
                m.nodes.Where(n => f.curve.distanceTo(n.xyz) <= 1e-6).ToList().ForEach(n => m.node(n.xyz, f));
            }
            return m;
        }

        // Boundary loop of line features as a closed polygon (curves chained end to start, reversed as needed).
        internal static List<double[]> polygon(List<Feature> loop)
        {
            var points = new List<double[]>();
            double[] end = null;
            for (int i = 0; i < loop.Count; i++)
            {
                Curve c = loop[i].curve;
                bool reverse = end != null ? V.len(V.sub(c.at(0), end)) > V.len(V.sub(c.at(1), end))
                    : loop.Count > 1 && Math.Min(V.len(V.sub(c.at(0), loop[1].curve.at(0))), V.len(V.sub(c.at(0), loop[1].curve.at(1)))) < 1e-6;
                for (int k = 0; k < c.segments; k++)
                {
                    points.Add(c.at(reverse ? 1 - (double)k / c.segments : (double)k / c.segments));
                }
                end = c.at(reverse ? 0 : 1);
            }
            return points;
        }

        private static bool inside(List<double[]> poly, double x, double y)
        {
            bool result = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                if ((poly[i][1] > y) != (poly[j][1] > y) && x < (poly[j][0] - poly[i][0]) * (y - poly[i][1]) / (poly[j][1] - poly[i][1]) + poly[i][0])
                {
                    result = !result;
                }
            }
            return result;
        }

        // Local plane of a planar surface: origin, x axis along the first edge, y axis, normal.
        internal static double[][] plane(Feature f)
        {
            List<double[]> outer = polygon(f.loops[0]);
            double[] normal = new double[3];
            for (int i = 0; i < outer.Count; i++)
            {
                normal = V.add(normal, V.cross(outer[i], outer[(i + 1) % outer.Count]));
            }
            normal = V.unit(normal);
            double[] x = V.sub(outer[1], outer[0]);
            x = V.unit(V.sub(x, V.mul(normal, V.dot(x, normal))));
            return new[] { outer[0], x, V.cross(normal, x), normal };
        }

        private void meshSurface(Feature f, int n)
        {
            if (f.nurbs != null)
            {
                var grid = new Node[n + 1, n + 1];
                for (int i = 0; i <= n; i++)
                {
                    for (int j = 0; j <= n; j++)
                    {
                        grid[i, j] = node(f.nurbs.at((double)i / n, (double)j / n), f);
                    }
                }
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        element(f, grid[i, j], grid[i + 1, j], grid[i + 1, j + 1], grid[i, j + 1]);
                    }
                }
                return;
            }
            double[][] pl = plane(f);
            List<List<double[]>> loops = f.loops.Select(l => polygon(l).Select(p => { double[] d = V.sub(p, pl[0]); return new[] { V.dot(d, pl[1]), V.dot(d, pl[2]) }; }).ToList()).ToList();
            double x0 = loops[0].Min(p => p[0]), x1 = loops[0].Max(p => p[0]), y0 = loops[0].Min(p => p[1]), y1 = loops[0].Max(p => p[1]);
            double[] at(int i, int j) => V.add(pl[0], V.add(V.mul(pl[1], x0 + (x1 - x0) * i / n), V.mul(pl[2], y0 + (y1 - y0) * j / n)));
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    double cx = x0 + (x1 - x0) * (i + 0.5) / n, cy = y0 + (y1 - y0) * (j + 0.5) / n;
                    if (inside(loops[0], cx, cy) && !loops.Skip(1).Any(h => inside(h, cx, cy)))
                    {
                        element(f, node(at(i, j), f), node(at(i + 1, j), f), node(at(i + 1, j + 1), f), node(at(i, j + 1), f));
                    }
                }
            }
        }

        internal static double[][] boundingBox(Feature volume)
        {
            var points = new List<double[]>();
            foreach (Feature face in volume.faces)
            {
                if (face.nurbs != null)
                {
                    for (int i = 0; i <= 8; i++)
                    {
                        for (int j = 0; j <= 8; j++)
                        {
                            points.Add(face.nurbs.at(i / 8.0, j / 8.0));
                        }
                    }
                }
                else
                {
                    points.AddRange(face.loops.SelectMany(polygon));
                }
            }
            return new[]
            {
                new[] { points.Min(p => p[0]), points.Min(p => p[1]), points.Min(p => p[2]) },
                new[] { points.Max(p => p[0]), points.Max(p => p[1]), points.Max(p => p[2]) }
            };
        }

        private void meshVolume(Feature f, int n)
        {
            double[][] box = boundingBox(f);
            double[] at(int i, int j, int k) => new[]
            {
                box[0][0] + (box[1][0] - box[0][0]) * i / n, box[0][1] + (box[1][1] - box[0][1]) * j / n, box[0][2] + (box[1][2] - box[0][2]) * k / n
            };
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    for (int k = 0; k < n; k++)
                    {
                        element(f, node(at(i, j, k), f), node(at(i + 1, j, k), f), node(at(i + 1, j + 1, k), f), node(at(i, j + 1, k), f),
                            node(at(i, j, k + 1), f), node(at(i + 1, j, k + 1), f), node(at(i + 1, j + 1, k + 1), f), node(at(i, j + 1, k + 1), f));
                    }
                }
            }
        }
    }
}
