// Replacement of LORVILOR's BIMExport library (small working replacement): LPI curves (line, arc, circle, spline).
using System;
using System.Collections.Generic;
using System.Linq;
using BIMExport.Geometry;

namespace BIMExport.LPIGeometry
{
    public abstract class LPICurve
    {
        protected LPICurve(LPIPoint startPoint, LPIPoint endPoint)
        {
            this.startPoint = startPoint;
            this.endPoint = endPoint;
        }

        public LPIPoint startPoint { get; }
        public LPIPoint endPoint { get; }
        public abstract double length { get; }

        public abstract LPICurve getReversed();

        // Point at the normalised parameter t in [0, 1].
        public abstract LPIPoint pointAt(double t);

        // Same geometry in either direction.
        public bool coincidesWith(LPICurve c)
        {
            return c != null && (sameAs(c) || sameAs(c.getReversed()));
        }

        // Same kind, same direction, points coincide along the curve.
        protected virtual bool sameAs(LPICurve c)
        {
            if (c.GetType() != GetType())
            {
                return false;
            }
            for (int i = 0; i <= 8; i++)
            {
                if (!pointAt(i / 8.0).coincidesWith(c.pointAt(i / 8.0)))
                {
                    return false;
                }
            }
            return true;
        }

        // Checks that the curves join end to end into one closed loop. With anyOrder the curves may come in
        // any order; otherwise each curve must join the next one. Curves may run in either direction.
        public static bool curvesFormClosedLoop(IEnumerable<LPICurve> curves, bool anyOrder)
        {
            List<LPICurve> list = curves.ToList();
            if (list.Count == 0)
            {
                return false;
            }
            if (list.Count == 1)
            {
                return list[0].startPoint.coincidesWith(list[0].endPoint);
            }
            LPIPoint first = list[0].startPoint;
            LPIPoint current = list[0].endPoint;
            if (!anyOrder && !joins(list[1], current))
            {
                // the first curve may be reversed relative to the loop direction
                first = list[0].endPoint;
                current = list[0].startPoint;
            }
            var remaining = list.Skip(1).ToList();
            while (remaining.Count > 0)
            {
                LPICurve next = anyOrder ? remaining.FirstOrDefault(c => joins(c, current)) : remaining[0];
                if (next == null || !joins(next, current))
                {
                    return false;
                }
                current = next.startPoint.coincidesWith(current) ? next.endPoint : next.startPoint;
                remaining.Remove(next);
            }
            return current.coincidesWith(first);
        }

        static bool joins(LPICurve c, LPIPoint p)
        {
            return c.startPoint.coincidesWith(p) || c.endPoint.coincidesWith(p);
        }

        public override bool Equals(object obj)
        {
            return obj is LPICurve c && sameAs(c);
        }

        public override int GetHashCode()
        {
            return (GetType().Name, startPoint, endPoint).GetHashCode();
        }

        public override string ToString()
        {
            return $"{GetType().Name} {startPoint} -> {endPoint}";
        }
    }

    public class LPILine : LPICurve
    {
        public LPILine(LPIPoint startPoint, LPIPoint endPoint) : base(startPoint, endPoint)
        {
        }

        public override double length => startPoint.distanceTo(endPoint);

        public override LPICurve getReversed()
        {
            return new LPILine(endPoint, startPoint);
        }

        public override LPIPoint pointAt(double t)
        {
            return startPoint.plus(Vector3d.fromPoints(startPoint, endPoint).scaled(t));
        }
    }

    // Arc from startPoint to endPoint about center, turning right-handed about planeNormal.
    public class LPIArc : LPICurve
    {
        public enum ArcType
        {
            APEX
        }

        public LPIArc(LPIPoint startPoint, LPIPoint endPoint, LPIPoint center, double radius, Vector3d planeNormal, ArcType arcType)
            : base(startPoint, endPoint)
        {
            this.center = center;
            this.radius = radius;
            this.planeNormal = planeNormal.normalized();
            this.arcType = arcType;
        }

        public LPIPoint center { get; }
        public double radius { get; }
        public Vector3d planeNormal { get; }
        public ArcType arcType { get; }
        public LPIPoint midPoint => pointAt(0.5);
        public override double length => radius * sweepAngle;

        // Angle swept from start to end in (0, 2 pi].
        public double sweepAngle
        {
            get
            {
                (Vector3d u, Vector3d v) = axes();
                Vector3d e = Vector3d.fromPoints(center, endPoint);
                double angle = Math.Atan2(e.dotProduct(v), e.dotProduct(u));
                if (angle <= 1e-12)
                {
                    angle += 2 * Math.PI;
                }
                return angle;
            }
        }

        (Vector3d, Vector3d) axes()
        {
            Vector3d u = Vector3d.fromPoints(center, startPoint).normalized();
            return (u, planeNormal.crossProduct(u));
        }

        public override LPIPoint pointAt(double t)
        {
            (Vector3d u, Vector3d v) = axes();
            double a = sweepAngle * t;
            return center.plus(u.scaled(radius * Math.Cos(a))).plus(v.scaled(radius * Math.Sin(a)));
        }

        public override LPICurve getReversed()
        {
            return new LPIArc(endPoint, startPoint, center, radius, planeNormal.scaled(-1), arcType);
        }
    }

    public class LPICircle : LPIArc
    {
        LPICircle(LPIPoint startPoint, LPIPoint center, double radius, Vector3d normal)
            : base(startPoint, startPoint, center, radius, normal, ArcType.APEX)
        {
        }

        // Full circle starting at center + radius * xDirection.
        public static LPICircle create(LPIPoint center, double radius, Vector3d xDirection, Vector3d normal)
        {
            return new LPICircle(center.plus(xDirection.normalized().scaled(radius)), center, radius, normal);
        }

        public override LPICurve getReversed()
        {
            return new LPICircle(startPoint, center, radius, planeNormal.scaled(-1));
        }
    }

    public class LPINurbsControlPoint
    {
        public LPINurbsControlPoint(LPIPoint point, double weight)
        {
            this.point = point;
            this.weight = weight;
        }

        public LPIPoint point { get; }
        public double weight { get; }

        public override bool Equals(object obj)
        {
            return obj is LPINurbsControlPoint c && c.point.Equals(point) && c.weight == weight;
        }

        public override int GetHashCode()
        {
            return (point, weight).GetHashCode();
        }
    }

    // NURBS curve with its full knot vector (control point count + degree + 1 knots).
    public class LPISpline : LPICurve
    {
        public LPISpline(LPIPoint startPoint, LPIPoint endPoint, int degree, List<double> knots, List<LPINurbsControlPoint> controlPoints)
            : base(startPoint, endPoint)
        {
            this.degree = degree;
            splineControlPoints = controlPoints;
            uKnotValues = fullKnots(knots, controlPoints.Count, degree);
        }

        public int degree { get; }
        public List<LPINurbsControlPoint> splineControlPoints { get; }
        public List<double> uKnotValues { get; }
        public LPISpline reverseCurve { get; private set; }
        public bool isRational => splineControlPoints.Any(c => c.weight != 1.0);

        // A knot list without the two end knots (as CAD programs keep it) gets them added.
        internal static List<double> fullKnots(List<double> knots, int count, int degree)
        {
            var full = knots.ToList();
            if (full.Count == count + degree - 1)
            {
                full.Insert(0, full[0]);
                full.Add(full[full.Count - 1]);
            }
            return full;
        }

        public void setReverseCurve(LPISpline reversed)
        {
            reverseCurve = reversed;
        }

        public override double length
        {
            get
            {
                double l = 0;
                LPIPoint previous = pointAt(0);
                for (int i = 1; i <= 64; i++)
                {
                    LPIPoint p = pointAt(i / 64.0);
                    l += previous.distanceTo(p);
                    previous = p;
                }
                return l;
            }
        }

        public override LPICurve getReversed()
        {
            if (reverseCurve != null)
            {
                return reverseCurve;
            }
            double sum = uKnotValues[0] + uKnotValues[uKnotValues.Count - 1];
            var knots = uKnotValues.Select(k => sum - k).Reverse().ToList();
            var points = splineControlPoints.AsEnumerable().Reverse().ToList();
            var reversed = new LPISpline(endPoint, startPoint, degree, knots, points);
            reversed.setReverseCurve(this);
            return reversed;
        }

        // de Boor evaluation in homogeneous coordinates.
        public override LPIPoint pointAt(double t)
        {
            int p = degree;
            int n = splineControlPoints.Count - 1;
            double u0 = uKnotValues[p];
            double u1 = uKnotValues[n + 1];
            double u = u0 + (u1 - u0) * t;
            int k = p;
            while (k < n && u >= uKnotValues[k + 1])
            {
                k++;
            }
            var d = new double[p + 1, 4];
            for (int j = 0; j <= p; j++)
            {
                LPINurbsControlPoint c = splineControlPoints[j + k - p];
                d[j, 0] = c.point.X * c.weight;
                d[j, 1] = c.point.Y * c.weight;
                d[j, 2] = c.point.Z * c.weight;
                d[j, 3] = c.weight;
            }
            for (int r = 1; r <= p; r++)
            {
                for (int j = p; j >= r; j--)
                {
                    double den = uKnotValues[j + 1 + k - r] - uKnotValues[j + k - p];
                    double alpha = den == 0 ? 0 : (u - uKnotValues[j + k - p]) / den;
                    for (int c = 0; c < 4; c++)
                    {
                        d[j, c] = (1 - alpha) * d[j - 1, c] + alpha * d[j, c];
                    }
                }
            }
            return new LPIPoint(d[p, 0] / d[p, 3], d[p, 1] / d[p, 3], d[p, 2] / d[p, 3]);
        }
    }
}
