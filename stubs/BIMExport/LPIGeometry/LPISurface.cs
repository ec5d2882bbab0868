// Replacement of LORVILOR's BIMExport library (small working replacement): LPI curve loops, surfaces and volumes.
using System;
using System.Collections.Generic;
using System.Linq;
using BIMExport.Geometry;

namespace BIMExport.LPIGeometry
{
    public interface ILPICurveLoop
    {
        IEnumerable<LPICurve> getCurves();
    }

    // Closed loop of curves lying in one plane.
    public class LPIPlanarCurveLoop : ILPICurveLoop
    {
        LPIPlanarCurveLoop(List<LPICurve> curves, Vector3d normal)
        {
            this.curves = curves;
            planeNormal = normal;
        }

        public List<LPICurve> curves { get; }
        public Vector3d planeNormal { get; }

        public IEnumerable<LPICurve> getCurves()
        {
            return curves;
        }

        // Throws ArgumentException when the curves are not closed or not planar.
        public static LPIPlanarCurveLoop create(IEnumerable<LPICurve> curves)
        {
            List<LPICurve> list = curves.ToList();
            if (list.Any(c => c == null) || !LPICurve.curvesFormClosedLoop(list, true))
            {
                throw new ArgumentException("The curves do not form a closed loop.");
            }
            // sample points along every curve, then Newell's normal and the distance of each point to the plane
            List<LPIPoint> points = list.SelectMany(c => Enumerable.Range(0, 8).Select(i => c.pointAt(i / 8.0))).ToList();
            double nx = 0, ny = 0, nz = 0;
            for (int i = 0; i < points.Count; i++)
            {
                LPIPoint a = points[i];
                LPIPoint b = points[(i + 1) % points.Count];
                nx += (a.Y - b.Y) * (a.Z + b.Z);
                ny += (a.Z - b.Z) * (a.X + b.X);
                nz += (a.X - b.X) * (a.Y + b.Y);
            }
            Vector3d normal = new Vector3d(nx, ny, nz).normalized();
            if (normal.length == 0)
            {
                throw new ArgumentException("The curve loop encloses no area.");
            }
            double size = points.Max(p => p.distanceTo(points[0]));
            if (points.Any(p => Math.Abs(Vector3d.fromPoints(points[0], p).dotProduct(normal)) > Math.Max(LPIPoint.TOLERANCE, 1e-9 * size)))
            {
                throw new ArgumentException("The curve loop is not planar.");
            }
            return new LPIPlanarCurveLoop(list, normal);
        }
    }

    public abstract class LPISurface
    {
        public abstract ILPICurveLoop outerLoop { get; }
        public abstract IEnumerable<ILPICurveLoop> getInnerLoops();

        public IEnumerable<LPICurve> allCurves()
        {
            return outerLoop.getCurves().Concat(getInnerLoops().SelectMany(l => l.getCurves()));
        }

        // Same boundary: every edge curve has a coinciding edge curve in the other surface.
        public virtual bool coincidesWith(LPISurface s)
        {
            if (s == null)
            {
                return false;
            }
            List<LPICurve> mine = allCurves().ToList();
            List<LPICurve> theirs = s.allCurves().ToList();
            return mine.Count == theirs.Count && mine.All(c => theirs.Any(o => o.coincidesWith(c)));
        }

        public override bool Equals(object obj)
        {
            return obj is LPISurface s && s.GetType() == GetType() && coincidesWith(s);
        }

        // Independent of curve order and direction.
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (LPICurve c in allCurves())
            {
                hash += c.startPoint.GetHashCode() ^ c.endPoint.GetHashCode();
            }
            return hash;
        }
    }

    public class LPIPlanarSurface : LPISurface
    {
        public LPIPlanarSurface(LPIPlanarCurveLoop outerLoop, List<LPIPlanarCurveLoop> innerLoops)
        {
            planarOuterLoop = outerLoop;
            this.innerLoops = innerLoops ?? new List<LPIPlanarCurveLoop>();
        }

        public LPIPlanarCurveLoop planarOuterLoop { get; }
        public override ILPICurveLoop outerLoop => planarOuterLoop;
        public List<LPIPlanarCurveLoop> innerLoops { get; }
        public bool isValid => planarOuterLoop != null && planarOuterLoop.curves.Count > 0 && innerLoops.All(l => l != null);

        public override IEnumerable<ILPICurveLoop> getInnerLoops()
        {
            return innerLoops;
        }
    }

    // One trim of a NURBS surface: the edge curve in space and the trim curve in the surface's (u, v) space.
    public class LPINurbsSurfaceTrim
    {
        public LPINurbsSurfaceTrim(LPICurve edgeCurve, LPICurve trimCurve, int edgeIndex)
        {
            this.edgeCurve = edgeCurve;
            this.trimCurve = trimCurve;
            this.edgeIndex = edgeIndex;
        }

        public LPICurve edgeCurve { get; }
        public LPICurve trimCurve { get; }
        public int edgeIndex { get; }
    }

    public class LPINurbsSurfaceLoop : ILPICurveLoop
    {
        public LPINurbsSurfaceLoop(List<LPINurbsSurfaceTrim> trims)
        {
            this.trims = trims;
        }

        public List<LPINurbsSurfaceTrim> trims { get; }

        public IEnumerable<LPICurve> getCurves()
        {
            return trims.Select(t => t.edgeCurve);
        }
    }

    // NURBS surface with full knot vectors; controlPoints[u, v].
    public class LPINurbsSurface : LPISurface
    {
        public LPINurbsSurface(int uDegree, int vDegree, List<double> uKnots, List<double> vKnots, LPINurbsControlPoint[,] controlPoints,
                               LPINurbsSurfaceLoop outerLoop, List<LPINurbsSurfaceLoop> innerLoops)
        {
            this.uDegree = uDegree;
            this.vDegree = vDegree;
            this.controlPoints = controlPoints;
            uKnotValues = LPISpline.fullKnots(uKnots, controlPoints.GetLength(0), uDegree);
            vKnotValues = LPISpline.fullKnots(vKnots, controlPoints.GetLength(1), vDegree);
            nurbsOuterLoop = outerLoop;
            this.innerLoops = innerLoops ?? new List<LPINurbsSurfaceLoop>();
        }

        public int uDegree { get; }
        public int vDegree { get; }
        public List<double> uKnotValues { get; }
        public List<double> vKnotValues { get; }
        public LPINurbsControlPoint[,] controlPoints { get; }
        public LPINurbsSurfaceLoop nurbsOuterLoop { get; }
        public override ILPICurveLoop outerLoop => nurbsOuterLoop;
        public List<LPINurbsSurfaceLoop> innerLoops { get; }

        public override IEnumerable<ILPICurveLoop> getInnerLoops()
        {
            return innerLoops;
        }

        public override bool coincidesWith(LPISurface s)
        {
            if (!base.coincidesWith(s) || !(s is LPINurbsSurface n) || n.controlPoints.Length != controlPoints.Length)
            {
                return false;
            }
            // the same shape may run in either parameter direction: compare the control points as sets
            List<LPIPoint> mine = controlPoints.Cast<LPINurbsControlPoint>().Select(c => c.point).ToList();
            return n.controlPoints.Cast<LPINurbsControlPoint>().All(c => mine.Any(p => p.coincidesWith(c.point)));
        }
    }

    public class LPIVolume
    {
        public LPIVolume(List<LPISurface> surfaces)
        {
            this.surfaces = surfaces;
        }

        public List<LPISurface> surfaces { get; }

        public bool coincidesWith(LPIVolume v)
        {
            return v != null && v.surfaces.Count == surfaces.Count && surfaces.All(s => v.surfaces.Any(o => o.coincidesWith(s)));
        }

        public override bool Equals(object obj)
        {
            return obj is LPIVolume v && coincidesWith(v);
        }

        public override int GetHashCode()
        {
            return surfaces.Sum(s => s.GetHashCode());
        }
    }
}
