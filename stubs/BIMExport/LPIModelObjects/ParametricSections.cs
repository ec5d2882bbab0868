// Replacement of LORVILOR's BIMExport library (small working replacement): parametric sections, their
// parameter metadata and their profiles (x across, y up; root, toe and corner radii are drawn as arcs
// for the I, T, C, L, Z and rectangular hollow shapes, the bends of the cold-formed shapes are drawn sharp).
using System;
using System.Collections.Generic;
using System.Linq;
using BIMExport.Geometry;
using BIMExport.LPIGeometry;
using P = BIMExport.Common.Enums.LPIParametricSectionParameterType;

namespace BIMExport.LPIModelObjects
{
    public abstract class LPIParametricSection : LPISection
    {
        static readonly Dictionary<Type, P[]> s_parameters = new Dictionary<Type, P[]>
        {
            [typeof(LPIParametricSectionRectangularSolid)] = new[] { P.D, P.B },
            [typeof(LPIParametricSectionRectangularHollow)] = new[] { P.D, P.B, P.tw, P.tf, P.ro },
            [typeof(LPIParametricSectionCircularSolid)] = new[] { P.D },
            [typeof(LPIParametricSectionCircularHollow)] = new[] { P.D, P.t },
            [typeof(LPIParametricSectionEllipticalHollow)] = new[] { P.D, P.B, P.t },
            [typeof(LPIParametricSectionI)] = new[] { P.D, P.B, P.tf, P.tw, P.r },
            [typeof(LPIParametricSectionITapered)] = new[] { P.D, P.B, P.tf, P.tw, P.r, P.rt, P.a },
            [typeof(LPIParametricSectionIUnequal)] = new[] { P.D, P.Bt, P.Bb, P.tft, P.tfb, P.tw, P.r },
            [typeof(LPIParametricSectionT)] = new[] { P.D, P.B, P.tf, P.tw, P.r },
            [typeof(LPIParametricSectionTTapered)] = new[] { P.D, P.B, P.tf, P.tw, P.r, P.rt, P.a },
            [typeof(LPIParametricSectionL)] = new[] { P.D, P.B, P.tw, P.tf, P.r, P.rt },
            [typeof(LPIParametricSectionLExternalRadius)] = new[] { P.D, P.B, P.t, P.ro },
            [typeof(LPIParametricSectionC)] = new[] { P.D, P.B, P.tf, P.tw, P.r },
            [typeof(LPIParametricSectionCTapered)] = new[] { P.D, P.B, P.tf, P.tw, P.r, P.rt, P.a },
            [typeof(LPIParametricSectionCLipped)] = new[] { P.D, P.B, P.L, P.t, P.r },
            [typeof(LPIParametricSectionCExternalRadius)] = new[] { P.D, P.B, P.t, P.ro },
            [typeof(LPIParametricSectionCUnequal)] = new[] { P.D, P.Bt, P.Bb, P.t, P.r },
            [typeof(LPIParametricSectionHat)] = new[] { P.D, P.B, P.L, P.t, P.r },
            [typeof(LPIParametricSectionZ)] = new[] { P.D, P.B, P.tf, P.tw, P.r },
            [typeof(LPIParametricSectionZLipped)] = new[] { P.D, P.Bt, P.Bb, P.L, P.t, P.r },
            [typeof(LPIParametricSectionHexagonSolid)] = new[] { P.D },
            [typeof(LPIParametricSectionOctagonSolid)] = new[] { P.D },
            [typeof(LPIParametricSectionHexagonHollow)] = new[] { P.D, P.t },
        };

        static readonly Dictionary<P, string> s_descriptions = new Dictionary<P, string>
        {
            [P.D] = "Overall depth (diameter of circular sections, distance across flats of polygonal sections)",
            [P.B] = "Overall width",
            [P.Bt] = "Width of the top flange",
            [P.Bb] = "Width of the bottom flange",
            [P.t] = "Wall thickness",
            [P.tf] = "Flange thickness",
            [P.tw] = "Web thickness",
            [P.tft] = "Thickness of the top flange",
            [P.tfb] = "Thickness of the bottom flange",
            [P.L] = "Lip length",
            [P.r] = "Root radius",
            [P.rt] = "Toe radius",
            [P.ro] = "External corner radius",
            [P.a] = "Angle between flange and web in degrees (90 = parallel flanges)",
        };

        protected LPIParametricSection(string name, params double[] parameters) : base(name)
        {
            this.parameters = parameters;
        }

        // The values in the order of parameterTypes.
        public double[] parameters { get; }
        public P[] parameterTypes => getExpectedParameterTypesForSectionType(GetType());

        public static P[] getExpectedParameterTypesForSectionType(Type sectionType)
        {
            return s_parameters.TryGetValue(sectionType, out P[] types) ? types.ToArray() : new P[0];
        }

        public static string getParameterDescription(P parameterType)
        {
            return s_descriptions[parameterType];
        }

        // Radii and the flange angle may be left out (radii 0, angle 90 degrees).
        public static bool parameterIsOptional(Type sectionType, P parameterType)
        {
            return parameterType == P.r || parameterType == P.rt || parameterType == P.ro || parameterType == P.a;
        }

        protected double value(P type)
        {
            return parameters[Array.IndexOf(parameterTypes, type)];
        }

        // Slope of a tapered flange's inner face from the flange angle.
        protected double taper => Math.Tan((90 - value(P.a)) * Math.PI / 180);

        // Built once from the (unchanging) parameters.
        LPIPlanarSurface m_sectionGeometry;
        bool m_built;

        public override LPIPlanarSurface sectionGeometry
        {
            get
            {
                if (!m_built)
                {
                    try
                    {
                        List<LPIPlanarCurveLoop> loops = profile();
                        m_sectionGeometry = new LPIPlanarSurface(loops[0], loops.Skip(1).ToList());
                    }
                    catch (ArgumentException)
                    {
                        m_sectionGeometry = null;
                    }
                    m_built = true;
                }
                return m_sectionGeometry;
            }
        }

        // Outline first, then holes.
        protected abstract List<LPIPlanarCurveLoop> profile();

        // Closed polygon through the points (x0, y0, x1, y1, ...) in the z = 0 plane.
        protected static LPIPlanarCurveLoop polygon(params double[] xy)
        {
            return rounded(Enumerable.Range(0, xy.Length / 2).SelectMany(i => new[] { xy[2 * i], xy[2 * i + 1], 0.0 }).ToArray());
        }

        // Closed polygon through the corners (x, y, r): a corner with r > 0 is rounded by a tangent arc of radius r.
        protected static LPIPlanarCurveLoop rounded(params double[] xyr)
        {
            int n = xyr.Length / 3;
            LPIPoint corner(int i) => new LPIPoint(xyr[3 * (i % n)], xyr[3 * (i % n) + 1], 0);
            var ins = new LPIPoint[n];
            var outs = new LPIPoint[n];
            var arcs = new LPIArc[n];
            for (int i = 0; i < n; i++)
            {
                LPIPoint v = corner(i);
                double r = xyr[3 * i + 2];
                ins[i] = outs[i] = v;
                if (r <= 0)
                {
                    continue;
                }
                Vector3d u1 = Vector3d.fromPoints(v, corner(i + n - 1)).normalized();
                Vector3d u2 = Vector3d.fromPoints(v, corner(i + 1)).normalized();
                double half = Math.Acos(Math.Max(-1, Math.Min(1, u1.dotProduct(u2)))) / 2;
                ins[i] = v.plus(u1.scaled(r / Math.Tan(half)));
                outs[i] = v.plus(u2.scaled(r / Math.Tan(half)));
                LPIPoint center = v.plus(new Vector3d(u1.X + u2.X, u1.Y + u2.Y, 0).normalized().scaled(r / Math.Sin(half)));
                double turn = Vector3d.fromPoints(center, ins[i]).crossProduct(Vector3d.fromPoints(center, outs[i])).Z;
                arcs[i] = new LPIArc(ins[i], outs[i], center, r, new Vector3d(0, 0, turn >= 0 ? 1 : -1), LPIArc.ArcType.APEX);
            }
            var curves = new List<LPICurve>();
            for (int i = 0; i < n; i++)
            {
                if (arcs[i] != null)
                {
                    curves.Add(arcs[i]);
                }
                if (!outs[i].coincidesWith(ins[(i + 1) % n]))
                {
                    curves.Add(new LPILine(outs[i], ins[(i + 1) % n]));
                }
            }
            return LPIPlanarCurveLoop.create(curves);
        }

        // Rectangle centred on the origin with corner radius r.
        protected static LPIPlanarCurveLoop rectangle(double width, double depth, double r = 0)
        {
            double x = width / 2, y = depth / 2;
            return rounded(-x, -y, r, x, -y, r, x, y, r, -x, y, r);
        }

        protected static LPIPlanarCurveLoop circle(double radius)
        {
            return LPIPlanarCurveLoop.create(new[] { LPICircle.create(new LPIPoint(0, 0, 0), radius, new Vector3d(1, 0, 0), new Vector3d(0, 0, 1)) });
        }

        // Regular polygon (or ellipse with many sides) with radii rx, ry, starting at angle start.
        protected static LPIPlanarCurveLoop regular(int sides, double rx, double ry, double start)
        {
            return polygon(Enumerable.Range(0, sides).SelectMany(i => new[]
            {
                rx * Math.Cos(start + 2 * Math.PI * i / sides), ry * Math.Sin(start + 2 * Math.PI * i / sides)
            }).ToArray());
        }

        protected static List<LPIPlanarCurveLoop> loops(params LPIPlanarCurveLoop[] loops)
        {
            return loops.ToList();
        }

        // I shape with top and bottom flanges (tip thicknesses, inner faces rising towards the web by slope),
        // root radius r and toe radius rt.
        protected static List<LPIPlanarCurveLoop> iShape(double D, double Bt, double Bb, double tft, double tfb, double tw, double slope, double r, double rt)
        {
            double h = D / 2, w = tw / 2, bt = Bt / 2, bb = Bb / 2;
            double st = (bt - w) * slope, sb = (bb - w) * slope;
            return loops(rounded(-bb, -h, 0, bb, -h, 0, bb, -h + tfb, rt, w, -h + tfb + sb, r, w, h - tft - st, r, bt, h - tft, rt, bt, h, 0,
                                 -bt, h, 0, -bt, h - tft, rt, -w, h - tft - st, r, -w, -h + tfb + sb, r, -bb, -h + tfb, rt));
        }

        // Channel with the web on the left, flanges to the right; ro rounds the outer corners, ri the inner ones.
        protected static List<LPIPlanarCurveLoop> cShape(double D, double Bt, double Bb, double tf, double tw, double slope, double ri, double rt, double ro)
        {
            return loops(rounded(0, 0, ro, Bb, 0, 0, Bb, tf, rt, tw, tf + (Bb - tw) * slope, ri, tw, D - tf - (Bt - tw) * slope, ri, Bt, D - tf, rt, Bt, D, 0, 0, D, ro));
        }

        protected static List<LPIPlanarCurveLoop> tShape(double D, double B, double tf, double tw, double slope, double r, double rt)
        {
            double h = D / 2, w = tw / 2, b = B / 2, s = (b - w) * slope;
            return loops(rounded(-w, -h, 0, w, -h, 0, w, h - tf - s, r, b, h - tf, rt, b, h, 0, -b, h, 0, -b, h - tf, rt, -w, h - tf - s, r));
        }

        // Angle with the heel at the origin; ro rounds the heel, ri the inner corner.
        protected static List<LPIPlanarCurveLoop> lShape(double D, double B, double tw, double tf, double ri, double rt, double ro)
        {
            return loops(rounded(0, 0, ro, B, 0, 0, B, tf, rt, tw, tf, ri, tw, D, rt, 0, D, 0));
        }
    }

    public class LPIParametricSectionRectangularSolid : LPIParametricSection
    {
        public LPIParametricSectionRectangularSolid(string name, double D, double B) : base(name, D, B)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() => loops(rectangle(value(P.B), value(P.D)));
    }

    public class LPIParametricSectionRectangularHollow : LPIParametricSection
    {
        public LPIParametricSectionRectangularHollow(string name, double D, double B, double tw, double tf, double ro) : base(name, D, B, tw, tf, ro)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() =>
            loops(rectangle(value(P.B), value(P.D), value(P.ro)),
                  rectangle(value(P.B) - 2 * value(P.tw), value(P.D) - 2 * value(P.tf), Math.Max(0, value(P.ro) - Math.Min(value(P.tw), value(P.tf)))));
    }

    public class LPIParametricSectionCircularSolid : LPIParametricSection
    {
        public LPIParametricSectionCircularSolid(string name, double D) : base(name, D)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() => loops(circle(value(P.D) / 2));
    }

    public class LPIParametricSectionCircularHollow : LPIParametricSection
    {
        public LPIParametricSectionCircularHollow(string name, double D, double t) : base(name, D, t)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() => loops(circle(value(P.D) / 2), circle(value(P.D) / 2 - value(P.t)));
    }

    public class LPIParametricSectionEllipticalHollow : LPIParametricSection
    {
        public LPIParametricSectionEllipticalHollow(string name, double D, double B, double t) : base(name, D, B, t)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() =>
            loops(regular(48, value(P.B) / 2, value(P.D) / 2, 0), regular(48, value(P.B) / 2 - value(P.t), value(P.D) / 2 - value(P.t), 0));
    }

    public class LPIParametricSectionI : LPIParametricSection
    {
        public LPIParametricSectionI(string name, double D, double B, double tf, double tw, double r) : base(name, D, B, tf, tw, r)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() => iShape(value(P.D), value(P.B), value(P.B), value(P.tf), value(P.tf), value(P.tw), 0, value(P.r), 0);
    }

    public class LPIParametricSectionITapered : LPIParametricSection
    {
        public LPIParametricSectionITapered(string name, double D, double B, double tf, double tw, double r, double rt, double a) : base(name, D, B, tf, tw, r, rt, a)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() => iShape(value(P.D), value(P.B), value(P.B), value(P.tf), value(P.tf), value(P.tw), taper, value(P.r), value(P.rt));
    }

    public class LPIParametricSectionIUnequal : LPIParametricSection
    {
        public LPIParametricSectionIUnequal(string name, double D, double Bt, double Bb, double tft, double tfb, double tw, double r) : base(name, D, Bt, Bb, tft, tfb, tw, r)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() => iShape(value(P.D), value(P.Bt), value(P.Bb), value(P.tft), value(P.tfb), value(P.tw), 0, value(P.r), 0);
    }

    public class LPIParametricSectionT : LPIParametricSection
    {
        public LPIParametricSectionT(string name, double D, double B, double tf, double tw, double r) : base(name, D, B, tf, tw, r)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() => tShape(value(P.D), value(P.B), value(P.tf), value(P.tw), 0, value(P.r), 0);
    }

    public class LPIParametricSectionTTapered : LPIParametricSection
    {
        public LPIParametricSectionTTapered(string name, double D, double B, double tf, double tw, double r, double rt, double a) : base(name, D, B, tf, tw, r, rt, a)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() => tShape(value(P.D), value(P.B), value(P.tf), value(P.tw), taper, value(P.r), value(P.rt));
    }

    public class LPIParametricSectionL : LPIParametricSection
    {
        public LPIParametricSectionL(string name, double D, double B, double tw, double tf, double r, double rt) : base(name, D, B, tw, tf, r, rt)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() => lShape(value(P.D), value(P.B), value(P.tw), value(P.tf), value(P.r), value(P.rt), 0);
    }

    public class LPIParametricSectionLExternalRadius : LPIParametricSection
    {
        public LPIParametricSectionLExternalRadius(string name, double D, double B, double t, double ro) : base(name, D, B, t, ro)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() => lShape(value(P.D), value(P.B), value(P.t), value(P.t), Math.Max(0, value(P.ro) - value(P.t)), 0, value(P.ro));
    }

    public class LPIParametricSectionC : LPIParametricSection
    {
        public LPIParametricSectionC(string name, double D, double B, double tf, double tw, double r) : base(name, D, B, tf, tw, r)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() => cShape(value(P.D), value(P.B), value(P.B), value(P.tf), value(P.tw), 0, value(P.r), 0, 0);
    }

    public class LPIParametricSectionCTapered : LPIParametricSection
    {
        public LPIParametricSectionCTapered(string name, double D, double B, double tf, double tw, double r, double rt, double a) : base(name, D, B, tf, tw, r, rt, a)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() => cShape(value(P.D), value(P.B), value(P.B), value(P.tf), value(P.tw), taper, value(P.r), value(P.rt), 0);
    }

    public class LPIParametricSectionCLipped : LPIParametricSection
    {
        public LPIParametricSectionCLipped(string name, double D, double B, double L, double t, double r) : base(name, D, B, L, t, r)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile()
        {
            double D = value(P.D), B = value(P.B), L = value(P.L), t = value(P.t);
            return loops(polygon(0, 0, B, 0, B, L, B - t, L, B - t, t, t, t, t, D - t, B - t, D - t, B - t, D - L, B, D - L, B, D, 0, D));
        }
    }

    public class LPIParametricSectionCExternalRadius : LPIParametricSection
    {
        public LPIParametricSectionCExternalRadius(string name, double D, double B, double t, double ro) : base(name, D, B, t, ro)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() => cShape(value(P.D), value(P.B), value(P.B), value(P.t), value(P.t), 0, Math.Max(0, value(P.ro) - value(P.t)), 0, value(P.ro));
    }

    public class LPIParametricSectionCUnequal : LPIParametricSection
    {
        public LPIParametricSectionCUnequal(string name, double D, double Bt, double Bb, double t, double r) : base(name, D, Bt, Bb, t, r)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile() => cShape(value(P.D), value(P.Bt), value(P.Bb), value(P.t), value(P.t), 0, value(P.r), 0, 0);
    }

    // Top hat: flat top of width B, webs down to brims of length L on both sides.
    public class LPIParametricSectionHat : LPIParametricSection
    {
        public LPIParametricSectionHat(string name, double D, double B, double L, double t, double r) : base(name, D, B, L, t, r)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile()
        {
            double D = value(P.D), b = value(P.B) / 2, L = value(P.L), t = value(P.t);
            return loops(polygon(-b - L, 0, -b + t, 0, -b + t, D - t, b - t, D - t, b - t, 0, b + L, 0, b + L, t, b, t, b, D, -b, D, -b, t, -b - L, t));
        }
    }

    public class LPIParametricSectionZ : LPIParametricSection
    {
        public LPIParametricSectionZ(string name, double D, double B, double tf, double tw, double r) : base(name, D, B, tf, tw, r)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile()
        {
            double D = value(P.D), B = value(P.B), tf = value(P.tf), tw = value(P.tw);
            double r = value(P.r);
            return loops(rounded(tw - B, 0, 0, tw, 0, 0, tw, D - tf, r, B, D - tf, 0, B, D, 0, 0, D, 0, 0, tf, r, tw - B, tf, 0));
        }
    }

    public class LPIParametricSectionZLipped : LPIParametricSection
    {
        public LPIParametricSectionZLipped(string name, double D, double Bt, double Bb, double L, double t, double r) : base(name, D, Bt, Bb, L, t, r)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile()
        {
            double D = value(P.D), Bt = value(P.Bt), Bb = value(P.Bb), L = value(P.L), t = value(P.t);
            return loops(polygon(t - Bb, 0, t, 0, t, D - t, Bt - t, D - t, Bt - t, D - L, Bt, D - L, Bt, D, 0, D, 0, t,
                                 2 * t - Bb, t, 2 * t - Bb, L, t - Bb, L));
        }
    }

    public class LPIParametricSectionHexagonSolid : LPIParametricSection
    {
        public LPIParametricSectionHexagonSolid(string name, double D) : base(name, D)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile()
        {
            double R = value(P.D) / 2 / Math.Cos(Math.PI / 6);
            return loops(regular(6, R, R, 0));
        }
    }

    public class LPIParametricSectionOctagonSolid : LPIParametricSection
    {
        public LPIParametricSectionOctagonSolid(string name, double D) : base(name, D)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile()
        {
            double R = value(P.D) / 2 / Math.Cos(Math.PI / 8);
            return loops(regular(8, R, R, Math.PI / 8));
        }
    }

    public class LPIParametricSectionHexagonHollow : LPIParametricSection
    {
        public LPIParametricSectionHexagonHollow(string name, double D, double t) : base(name, D, t)
        {
        }
        protected override List<LPIPlanarCurveLoop> profile()
        {
            double R = value(P.D) / 2 / Math.Cos(Math.PI / 6);
            double Ri = (value(P.D) / 2 - value(P.t)) / Math.Cos(Math.PI / 6);
            return loops(regular(6, R, R, 0), regular(6, Ri, Ri, 0));
        }
    }
}
