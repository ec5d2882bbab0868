/*
 * Converts Rhino geometry (points, vectors, curves and brep faces) into LPI model geometry, and
 * converts LPI curves and points back into Rhino objects. Conversion into LPI scales lengths with
 * a shared static unit converter, which init replaces; conversion back uses the static
 * GHUnitsConverter.convertLengthMToModelUnits instead. rhinoCurveToLPICurve is the single dispatch
 * point for curves, and it falls back to a forced NURBS conversion whenever a curve cannot be
 * handled directly. rhinoBrepToLPISurfaces turns each face into either a planar surface or a
 * trimmed NURBS surface. Faces it cannot handle are skipped and reported as Grasshopper messages
 * rather than thrown.
 */
using BIMExport.Geometry;
using Rhino.Geometry;
using BIMExport.LPIGeometry;
using System.Collections.Generic;
using System;
using System.Linq;
using BIMExport.LPIModelObjects;
using pelrora.Common;
using Rhino.Geometry.Collections;
using Grasshopper.Kernel;
namespace pelrora.Converter
{
    internal static class GeometryConversions
    {
        /// <summary>
        /// Until init runs, every unit-converting call toward LPI uses the default metric unit set.
        /// All conversions share this one instance.
        /// </summary>
        static GHUnitsConverter m_unitsConverter = new(LPIUnitSet.getDefaultMetric());
        /// <summary>
        /// Replaces the shared converter, so every later rhino-to-LPI call that converts units uses
        /// the given unit set. Calls already made are unaffected.
        /// </summary>
        internal static void init(LPIUnitSet unitSet)
        {
            m_unitsConverter = new GHUnitsConverter(unitSet);
        }
        internal static List<LPICurve> rhinoCurvesToLPICurves(IEnumerable<Curve> curves)
        {
            List<LPICurve> lpiCurves = new();
            foreach (Curve curve in curves)
            {
                if (curve is null)
                    continue;
                // GetSubCurves splits a polycurve into its segments, so one input can add several
                // LPI curves. Each segment is converted with unit conversion on.
                lpiCurves.AddRange(curve.GetSubCurves().Select(c => rhinoCurveToLPICurve(c)));
            }
            return lpiCurves;
        }
        /// <summary>
        /// Conditions are tested in a fixed order: linear degree-1, NURBS, arc, then linear. Any
        /// case that fails falls back to a recursive call with forceSpline set. That call turns the
        /// curve into a NurbsCurve, which the NURBS branch then handles, so the recursion ends
        /// there.
        /// </summary>
        internal static LPICurve rhinoCurveToLPICurve(Curve curve, bool convertUnits = true, bool forceSpline = false)
        {
            if (forceSpline)
                curve = curve.ToNurbsCurve();

            if (curve.Degree == 1 && forceSpline == false && curve.IsLinear())//Check for single degree first to temporarily fix issue with lines in LORVILOR
                return rhinoLineToLPILine(curve, convertUnits);
            else if (curve is NurbsCurve nurb)
            {
                LPISpline spline = rhinoSplineToLPISpline(nurb,convertUnits);
                // Reverse acts on nurb itself, so the second conversion reads the flipped
                // direction. The object flipped is the caller's NurbsCurve, or the ToNurbsCurve
                // copy when forceSpline was set.
                nurb.Reverse();
                LPISpline reverseSpline = rhinoSplineToLPISpline(nurb, convertUnits);
                spline.setReverseCurve(reverseSpline);
                return spline;
            }
            else if (curve.IsArc())
            {
                // An IsArc curve that still yields no Arc is converted as a spline.
                if(!curve.TryGetArc(out Arc arc))
                    return rhinoCurveToLPICurve(curve, convertUnits, true);
                ArcCurve arcCurve = new(arc);
                // Only an exact 360-degree sweep becomes a circle. Any other sweep, however close,
                // becomes an arc.
                if (arcCurve.AngleDegrees == 360)
                    return rhinoArcToLPICircle(arcCurve, convertUnits);
                else
                    return rhinoArcToLPIArc(arcCurve, convertUnits);
            }
            else if (curve.IsLinear())
                return rhinoLineToLPILine(curve, convertUnits);

            return rhinoCurveToLPICurve(curve, convertUnits, true);
        }
        /// <summary>
        /// Requires a closed full circle and throws otherwise. rhinoCurveToLPICurve only calls it
        /// after the 360-degree check.
        /// </summary>
        private static LPICircle rhinoArcToLPICircle(ArcCurve arcCurve, bool convertUnits = true)
        {
            if (arcCurve.AngleDegrees != 360 || !arcCurve.IsClosed)
                throw new ArgumentException("Specified arc is not a circle.");
            LPIPoint sp = rhinoPointToLPIPoint(arcCurve.PointAtStart, convertUnits);
            LPIPoint centre = rhinoPointToLPIPoint(arcCurve.Arc.Center, convertUnits);
            double r = convertUnits ? m_unitsConverter.convertLength(arcCurve.Radius) : arcCurve.Radius;
            if(!arcCurve.TryGetPlane(out Plane plane))
                throw new InvalidOperationException("Arc is not planar!");
            // The in-plane reference direction runs from the converted centre to the converted
            // start point. The normal goes through rhinoVectorToLPIVector, which applies the same
            // length conversion as points.
            return LPICircle.create(centre, r, BIMExport.Geometry.Vector3d.fromPoints(centre, sp), rhinoVectorToLPIVector(plane.Normal));
        }
        /// <summary>
        /// Returns each converted surface paired with its source face. Faces that fail are left out
        /// and described in conversionMessages.
        /// </summary>
        internal static List<(LPISurface, BrepFace)> rhinoBrepToLPISurfaces(Brep brep, out List<(GH_RuntimeMessageLevel, string)> conversionMessages)
        {
            conversionMessages = new List<(GH_RuntimeMessageLevel, string)>();
            List<(LPISurface, BrepFace)> lpiSurfaces = new();

            if(!brep.isValid(out List<string> messages))
            {
                conversionMessages.Add((GH_RuntimeMessageLevel.Warning, "Could not convert surfaces: invalid brep."));
                return lpiSurfaces;
            }

            foreach (BrepFace face in brep.Faces)
            {
                bool forceSpline = false;//Used to force spline conversion instead of standard LPI spline
                // First throws InvalidOperationException if the face has no outer loop.
                BrepTrimList outerTrims = face.Loops.Where(l => l.LoopType == BrepLoopType.Outer).Select(l => l.Trims).First();
                List<LPICurve> outerLPICurves = new();
                bool hasPole = false;


                foreach (BrepTrim trim in outerTrims)
                {
                    if (trim.Edge is not null)
                        outerLPICurves.Add(rhinoCurveToLPICurve(trim.Edge, forceSpline: forceSpline));
                    else
                    {
                        // A trim without an edge is a singular pole trim. A null placeholder is
                        // kept so that outerLPICurves stays index-aligned with outerTrims for the
                        // NURBS trim loop below.
                        outerLPICurves.Add(null);
                        hasPole = true;
                    }
                }
                if (hasPole)
                {
                    // A face with a pole is kept only if its real edges still close into a loop.
                    // Otherwise it is skipped with a warning.
                    if (!LPICurve.curvesFormClosedLoop(outerLPICurves.Where(c => c != null), true))
                    {
                        conversionMessages.Add((GH_RuntimeMessageLevel.Warning, "Surface could not be converted: surfaces with poles are not compatible."));
                        continue;
                    }
                    conversionMessages.Add((GH_RuntimeMessageLevel.Blank, "Surface with pole found. Verify correct conversion in LORVILOR."));
                }

                List<BrepTrimList> innerTrims = face.Loops.Where(l => l.LoopType == BrepLoopType.Inner).Select(l => l.Trims).ToList();
                List<List<LPICurve>> innerLPICurves = new();
                foreach (BrepTrimList trimList in innerTrims)
                {
                    List<LPICurve> curves = new();
                    foreach (BrepTrim trim in trimList)
                    {
                        // Inner trims are converted without a null check on Edge.
                        curves.Add(rhinoCurveToLPICurve(trim.Edge, forceSpline: forceSpline));
                    }
                    innerLPICurves.Add(curves);
                }
                // A seam edge appears twice in a loop, so duplicate EdgeCurveIndex values make the
                // set smaller than the trim count. For example, four outer trims where two share
                // index 5 give a set of 3, not 4, and the face is skipped. Pole trims all map to
                // null, so two or more poles in one outer loop also trigger this.
                if (outerTrims.Select(t => t.Edge?.EdgeCurveIndex).ToHashSet().Count != outerTrims.Count || innerTrims.SelectMany(tl => tl).Select(tl => tl.Edge?.EdgeCurveIndex).ToHashSet().Count != innerTrims.SelectMany(tl => tl).Count())
                {
                    conversionMessages.Add((GH_RuntimeMessageLevel.Warning, "Surface could not be converted: surfaces with seams are not compatible."));
                    continue;
                }


                //Planar surface
                if (face.IsPlanar())
                {
                    // Any exception while building the loops or the planar surface skips only this
                    // face and adds a warning.
                    try
                    {
                        LPIPlanarCurveLoop outerLoop = LPIPlanarCurveLoop.create(outerLPICurves.Where(c => c != null));
                        List<LPIPlanarCurveLoop> innerLoops = innerLPICurves.Select(curves => LPIPlanarCurveLoop.create(curves)).ToList();
                        lpiSurfaces.Add((new LPIPlanarSurface(outerLoop, innerLoops), face));
                    }
                    catch
                    {
                        conversionMessages.Add((GH_RuntimeMessageLevel.Warning, "Surface could not be converted: unexpected surface geometry."));
                        continue;
                    }
                }
                else//General surface
                {
                    NurbsSurface nurb = face.ToNurbsSurface();
                    // Rhino stores order, and degree is order minus one.
                    int uDegree = nurb.OrderU - 1;
                    int vDegree = nurb.OrderV - 1;
                    // The knots are shifted so the first one is zero.
                    List<double> uKnots = getConvertedKnots(nurb.KnotsU.ToList());
                    List<double> vKnots = getConvertedKnots(nurb.KnotsV.ToList());
                    
                    // Control point locations are unit-converted, while weights are copied
                    // unchanged.
                    LPINurbsControlPoint[,] controlPoints = getConvertedControlPoints(nurb);

                    List<LPINurbsSurfaceTrim> outerSurfaceLoop = new();
                    // This loop runs over outerLPICurves, which is aligned with outerTrims, so
                    // pole placeholders are skipped and produce no surface trim.
                    for (int iTrim = 0; iTrim < outerLPICurves.Count; iTrim++)
                    {
                        if(outerLPICurves[iTrim] is not null)
                        {
                            BrepTrim brepTrim = outerTrims[iTrim];
                            Curve uvCurve = brepTrim.TrimCurve.DuplicateCurve();
                            // The parameter-space trim curve is moved by the same offset as the
                            // knots. For example, knots starting at U=2.5 and V=1 move a trim
                            // point (3, 1.5) to (0.5, 0.5). It is then converted as a spline
                            // without unit conversion, because UV values are parameters, not
                            // lengths.
                            uvCurve.Transform(Transform.Translation(-nurb.KnotsU[0], -nurb.KnotsV[0], 0));//Shifted like the knots
                            LPICurve trimCurve = rhinoCurveToLPICurve(uvCurve, false, true);
                            outerSurfaceLoop.Add(new LPINurbsSurfaceTrim(outerLPICurves[iTrim], trimCurve, brepTrim.Edge.EdgeCurveIndex));
                        }
                        
                    }

                    LPINurbsSurfaceLoop outerSurfaceLPILoop = new(outerSurfaceLoop);
                    List<LPINurbsSurfaceLoop> innerSurfaceLPILoops = new();

                    for (int iLoop = 0; iLoop < innerTrims.Count; iLoop++)
                    {
                        BrepTrimList trimList = innerTrims[iLoop];
                        List<LPINurbsSurfaceTrim> innerSurfaceLoop = new();
                        for (int iTrim = 0; iTrim < trimList.Count; iTrim++)
                        {
                            BrepTrim brepTrim = trimList[iTrim];
                            Curve uvCurve = brepTrim.TrimCurve.DuplicateCurve();
                            uvCurve.Transform(Transform.Translation(-nurb.KnotsU[0], -nurb.KnotsV[0], 0));//Shifted like the knots
                            LPICurve trimCurve = rhinoCurveToLPICurve(uvCurve, false, true);
                            // innerLPICurves[iLoop][iTrim] was filled in the same loop and trim
                            // order as innerTrims, so the model curve and its UV curve refer to
                            // the same trim.
                            innerSurfaceLoop.Add(new LPINurbsSurfaceTrim(innerLPICurves[iLoop][iTrim], trimCurve, brepTrim.Edge.EdgeCurveIndex));
                        }
                        innerSurfaceLPILoops.Add(new LPINurbsSurfaceLoop(innerSurfaceLoop));
                    }

                    LPINurbsSurface surface = new(uDegree, vDegree, uKnots, vKnots, controlPoints, outerSurfaceLPILoop, innerSurfaceLPILoops);
                    lpiSurfaces.Add((surface, face));
                }
            }
            return lpiSurfaces;
        }
        /// <summary>
        /// Expects at least one knot, since knots[0] is read unconditionally. Values equal to the
        /// first knot become 0, and the rest drop by the first knot. For example, [2,2,2,3,4,4,4]
        /// becomes [0,0,0,1,2,2,2]. A list already starting at 0 is returned as a copy.
        /// </summary>
        static List<double> getConvertedKnots(List<double> knots)
        {
            if(knots[0] != 0)
            {
                double shift = 0 - knots[0];
                List<double> ret = new();
                for (int i = 0; i < knots.Count; i++)
                {
                    if(knots[i] == knots[0])
                        ret.Add(0);
                    else
                        ret.Add(knots[i] + shift);
                }
                return ret;
            }
            return knots.ToList();
        }
        static LPINurbsControlPoint[,] getConvertedControlPoints(NurbsSurface nurb)
        {
            // The result grid mirrors Rhino's control-point grid, with U as the first index and V
            // as the second.
            LPINurbsControlPoint[,] controlPoints = new LPINurbsControlPoint[nurb.Points.CountU, nurb.Points.CountV];
            for (int u = 0; u < nurb.Points.CountU; u++)
            {
                for (int v = 0; v < nurb.Points.CountV; v++)
                {
                    ControlPoint cp = nurb.Points.GetControlPoint(u, v);
                    controlPoints[u, v] = new LPINurbsControlPoint(rhinoPointToLPIPoint(cp.Location), cp.Weight);
                }
            }
            return controlPoints;
        }
        /// <summary>
        /// Only the endpoints are kept, so the result is the straight segment between them.
        /// </summary>
        private static LPICurve rhinoLineToLPILine(Curve curve, bool convertUnits = true)
        {
            var sp = rhinoPointToLPIPoint(curve.PointAtStart, convertUnits);
            var ep = rhinoPointToLPIPoint(curve.PointAtEnd, convertUnits);
            return new LPILine(sp, ep);
        }
        private static LPISpline rhinoSplineToLPISpline(NurbsCurve nurb, bool convertUnits = true)
        {
            var sp = rhinoPointToLPIPoint(nurb.PointAtStart, convertUnits);
            var ep = rhinoPointToLPIPoint(nurb.PointAtEnd, convertUnits);
            // A periodic curve has its knots clamped at both ends in place before they are read.
            // The start and end points are taken before this step.
            if (nurb.IsPeriodic)
            {
                nurb.Knots.ClampEnd(CurveEnd.Both);
            }
            List<LPINurbsControlPoint> cts = nurb.Points.Select(p => new LPINurbsControlPoint(rhinoPointToLPIPoint(p.Location, convertUnits), p.Weight)).ToList();
            List<double> knotValues = getConvertedKnots(nurb.Knots.ToList());
            return new LPISpline(sp, ep, nurb.Degree, knotValues, cts);
        }
        private static LPIArc rhinoArcToLPIArc(ArcCurve arc, bool convertUnits = true)
        {
            var sp = rhinoPointToLPIPoint(arc.PointAtStart, convertUnits);
            var ep = rhinoPointToLPIPoint(arc.PointAtEnd, convertUnits);
            var c = rhinoPointToLPIPoint(arc.Arc.Center, convertUnits);
            // The radius is scaled like the points, so the centre and radius stay consistent.
            double radius = convertUnits ? m_unitsConverter.convertLength(arc.Radius) : arc.Radius;

            if (!arc.TryGetPlane(out Plane plane))
                throw new InvalidOperationException("Arc is not planar!");
            return new LPIArc(sp, ep, c, radius, rhinoVectorToLPIVector(plane.Normal), LPIArc.ArcType.APEX);
        }
        /// <summary>
        /// The conversion is deferred, so each point is converted when the sequence is enumerated,
        /// using the converter current at that time.
        /// </summary>
        public static IEnumerable<LPIPoint> rhinoPointsToLPIPoints(IEnumerable<Point3d> points, bool convertUnits = true) => points.Select(p => rhinoPointToLPIPoint(p, convertUnits));
        public static LPIPoint rhinoPointToLPIPoint(Point3d point, bool convertUnits = true)
        {
            if (convertUnits)
            {
                var x = m_unitsConverter.convertLength(point.X);
                var y = m_unitsConverter.convertLength(point.Y);
                var z = m_unitsConverter.convertLength(point.Z);
                return new LPIPoint(x, y, z);
            }
            else
                return new LPIPoint(point.X, point.Y, point.Z);
        }
        /// <summary>
        /// Each component passes through the length converter, so a vector's length scales by the
        /// same factor as coordinates.
        /// </summary>
        public static BIMExport.Geometry.Vector3d rhinoVectorToLPIVector(Rhino.Geometry.Vector3d vector)
        {
            var x = m_unitsConverter.convertLength(vector.X);
            var y = m_unitsConverter.convertLength(vector.Y);
            var z = m_unitsConverter.convertLength(vector.Z);
            return new BIMExport.Geometry.Vector3d(x, y, z);
        }
        /// <summary>
        /// The sequence is lazy, and each LPI curve is converted only when it is enumerated.
        /// </summary>
        public static IEnumerable<Curve> lpiCurvesToRhinoCurves(IEnumerable<LPICurve> curves, bool convertUnits = true)
        {

            foreach (LPICurve curve in curves)
                yield return lpiCurveToRhinoCurve(curve, convertUnits);
        }
        public static Curve lpiCurveToRhinoCurve(LPICurve curve, bool convertUnits = true)
        {
            if (curve is LPILine line)
            {
                return new LineCurve(lpiPtToRhinoPt(line.startPoint, convertUnits), lpiPtToRhinoPt(line.endPoint, convertUnits));
            }
            else if (curve is LPIArc arc)
            {
                // The circle check must come before the general arc case, because an LPICircle is
                // also matched as an LPIArc.
                if (arc is LPICircle cir)
                {
                    double r = convertUnits ? GHUnitsConverter.convertLengthMToModelUnits(cir.radius) : cir.radius;
                    // The circle is built on a plane through the centre with the LPI normal. The
                    // normal is not unit-converted, while the centre and radius are.
                    return new ArcCurve(new Circle(new Plane(lpiPtToRhinoPt(cir.center, convertUnits), lpiVecToRhinoVec(cir.planeNormal)), lpiPtToRhinoPt(cir.center, convertUnits), r));
                }
                else
                {
                    // The arc is rebuilt through its start, mid and end points.
                    return new ArcCurve(new Arc(lpiPtToRhinoPt(arc.startPoint, convertUnits), lpiPtToRhinoPt(arc.midPoint, convertUnits), lpiPtToRhinoPt(arc.endPoint, convertUnits)));
                }
            }
            else if (curve is LPISpline spline)
            {
                // Creates a 3-D curve with order degree+1 and one Rhino control point per LPI
                // control point.
                NurbsCurve curv = new(3, spline.isRational, spline.degree + 1, spline.splineControlPoints.Count);

                for (int i = 0; i < spline.splineControlPoints.Count; i++)
                {
                    var pt = lpiPtToRhinoPt(spline.splineControlPoints[i].point, convertUnits);
                    var w = spline.splineControlPoints[i].weight;
                    // The coordinates are premultiplied by the weight, so they are passed in
                    // homogeneous form.
                    curv.Points.SetPoint(i, pt.X * w, pt.Y * w, pt.Z * w, w);
                }

                // Rhino's NurbsCurve holds order + count − 2 knots, two fewer than a full knot
                // vector. The first and last LPI values are therefore dropped. For degree 3 with 4
                // points, a full vector of 8 knots fills Rhino slots 0 to 5 from LPI indices 1 to
                // 6.
                for (int i = 1; i < spline.uKnotValues.Count - 1; i++)
                {
                    curv.Knots[i - 1] = spline.uKnotValues[i];
                }
                // An invalid result is returned as null rather than thrown, so the enumeration
                // from lpiCurvesToRhinoCurves can contain nulls.
                if (!curv.IsValid)
                    return null;
                return curv;
            }
            // LPICurve types other than line, arc, circle and spline end here.
            throw new NotSupportedException("Other types of curves are not yet implemented.");
        }
        public static Point3d lpiPtToRhinoPt(LPIPoint point, bool convertUnits = true)
        {
            if (convertUnits)
            {
                // Coordinates are taken as metres and converted to the model's units, which is the
                // inverse direction of rhinoPointToLPIPoint.
                var x = GHUnitsConverter.convertLengthMToModelUnits(point.X);
                var y = GHUnitsConverter.convertLengthMToModelUnits(point.Y);
                var z = GHUnitsConverter.convertLengthMToModelUnits(point.Z);
                return new Point3d(x, y, z);
            }
            else
                return new Point3d(point.X, point.Y, point.Z);
        }
        /// <summary>
        /// The components are copied without unit conversion.
        /// </summary>
        public static Rhino.Geometry.Vector3d lpiVecToRhinoVec(BIMExport.Geometry.Vector3d vector) => new(vector.X, vector.Y, vector.Z);


    }
}
