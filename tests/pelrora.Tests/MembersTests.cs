/*
 * Exercises the point, line, surface and volume member components and the rigid link component
 * inside a Grasshopper document built with the Host helpers. Each test places a component, feeds
 * its inputs, runs a solution and compares the LPI output with the Rhino input geometry. The
 * helpers near and matches do the comparing: near allows a tolerance relative to the point's
 * distance from the origin, and matches samples nine evenly spaced fractions of the curve in
 * either direction. Error cases replace an input's persistent data and expire it, so the component
 * re-solves inside ExpireSolution(true); the test then checks the runtime messages and that the
 * output was emptied.
 */
using System;
using System.Linq;
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using pelrora.Components;
using pelrora.DataModels;
using pelrora.Goos;
using Rhino.Geometry;
using Xunit;

namespace pelrora.Tests
{
    // Members from Rhino geometry: the LPI geometry is the input geometry in Rhino's model units
    // (the Model component demands that the model's length units are Rhino's, so numbers pass unscaled).
    public class MembersTests
    {
        static Point3d pt(double x, double y, double z) => new Point3d(x, y, z);

        /// <summary>
        /// The tolerance grows with the Rhino point's distance from the origin, with a floor of
        /// 1e-9. For r at (3,4,0), which is 5 from the origin, the LPI point may lie up to 5e-9
        /// away.
        /// </summary>
        static bool near(Point3d r, LPIPoint p) => r.DistanceTo(pt(p.X, p.Y, p.Z)) <= 1e-9 * Math.Max(1, r.DistanceTo(Point3d.Origin));

        // Same curve, point for point along the normalised parameter (either direction).
        static bool matches(Curve r, LPICurve c)
        {
            // Samples i = 0..8 as the fractions i/8. ParameterAt maps each fraction into the Rhino
            // curve's own domain, so curves with different parameter ranges still compare, while
            // the LPI curve's pointAt receives the fraction itself.
            bool along(bool reversed) => Enumerable.Range(0, 9).All(i => near(r.PointAt(r.Domain.ParameterAt(reversed ? 1 - i / 8.0 : i / 8.0)), c.pointAt(i / 8.0)));
            // The reversed pass lets a conversion that flips direction still match. At i = 2 the
            // Rhino curve is sampled at fraction 0.75 and the LPI curve at 0.25.
            return along(false) || along(true);
        }

        /// <summary>
        /// Reads the stamp of the first item on output 0. The cast throws if that goo is not an
        /// IModificationAwareGoo.
        /// </summary>
        static long stamp(IGH_Component component) => ((IModificationAwareGoo)Host.output(component, 0)[0]).lastModified;

        /// <summary>
        /// Every modulus passed goes onto input 1 of one material component, and inputs 2 and 3 get
        /// fixed single values. Passing two moduli is how the last test gives one member two
        /// materials.
        /// </summary>
        static IGH_Component material(GH_Document doc, params object[] youngsModuli)
        {
            var material = Host.place<IsotropicMaterialComponent>(doc);
            Host.input<Param_Number>(doc, material, 1, youngsModuli);
            Host.input<Param_Number>(doc, material, 2, 0.3);
            Host.input<Param_Number>(doc, material, 3, 7850.0);
            return material;
        }

        [Fact]
        public void pointMemberGivesLPIPoints()
        {
            var doc = Host.newDocument();
            var component = Host.place<PointMemberComponent>(doc);
            var points = new[] { pt(1, 2, 3), pt(-4, 0.5, 6) };
            // The cast keeps the point param so that its data can be replaced at the end of the
            // test.
            var input = (Param_Point)Host.input<Param_Point>(doc, component, 0, points[0], points[1]);
            // The group names arrive as one string with a line break. They are expected back as
            // two names, compared after sorting because their order is not fixed.
            Host.input<Param_String>(doc, component, 2, "Columns" + Environment.NewLine + "Level 1");
            doc.NewSolution(false);
            var goos = Host.output(component, 0).Cast<PointMemberGoo>().ToList();
            Assert.Equal(2, goos.Count);
            // Goos are paired with their source points by position, so the output must keep the
            // input order.
            Assert.All(goos.Zip(points, (g, p) => (g, p)), x => Assert.True(near(x.p, x.g.Value.point)));
            Assert.Equal(new[] { "Columns", "Level 1" }, goos[0].Value.groupNames.OrderBy(g => g));
            // Output 1 gives the input points back unchanged.
            Assert.Equal(points, Host.values<Point3d>(component, 1));
            // Each goo records the GUID of the component that made it.
            Assert.Equal(component.InstanceGuid, goos[1].componentId);

            // A string cannot be read as a point. The expected error text is compared verbatim,
            // and the old goos must not remain on the output.
            input.SetPersistentData("not a point");
            input.ExpireSolution(true);
            Assert.Equal(new[] { "At least one curve must be specified." }, Host.messages(component));
            Assert.Empty(Host.output(component, 0));
        }

        [Fact]
        public void lineMemberGivesOneLPICurveOfTheRightKindPerSegment()
        {
            var doc = Host.newDocument();
            var component = Host.place<LineMemberComponent>(doc);
            Point3d P(double x, double y, double z) => pt(x, y, z);
            var line = new LineCurve(P(0, 0, 0), P(0, 0, 3));
            // A polyline through three points has two segments, and each is expected as its own
            // member. The four input curves therefore give five members.
            var polyline = new PolylineCurve(new[] { P(0, 0, 3), P(4, 0, 3), P(4, 2, 3) });
            // Arc through three points: start, interior point, end.
            var arc = new ArcCurve(new Arc(P(4, 2, 3), P(6, 4, 3), P(4, 6, 3)));
            // A degree-3 NURBS curve over five control points is neither a line nor an arc, so it
            // must become an LPISpline.
            var nurbs = NurbsCurve.Create(false, 3, new[] { P(0, 0, 0), P(1, 2, 0), P(3, 2, 1), P(5, 0, 1), P(6, 1, 2) });
            var curves = Host.input<Param_Curve>(doc, component, 0, line, polyline, arc, nurbs);
            Host.wire(material(doc, 210e9), 0, component, 1);
            doc.NewSolution(false);

            var members = Host.values<GHLineMember>(component, 0);
            // The expected list is the inputs in order, with the polyline replaced by its two
            // sub-curves.
            Curve[] expected = { line, polyline.GetSubCurves()[0], polyline.GetSubCurves()[1], arc, nurbs };
            Assert.Equal(new[] { typeof(LPILine), typeof(LPILine), typeof(LPILine), typeof(LPIArc), typeof(LPISpline) }, members.Select(m => m.curve.GetType()));
            Assert.All(members.Zip(expected, (m, c) => (m, c)), x => Assert.True(matches(x.c, x.m.curve)));
            // Single asserts that exactly one material is attached, and its modulus is the one
            // wired in.
            Assert.Equal(210e9, ((LPIIsotropicMaterial)members[0].materials.Single().Value).youngsModulus);

            // The material wire is removed first so that it does not stay alongside the string.
            component.Params.Input[1].RemoveAllSources();
            Host.input<Param_String>(doc, component, 1, "steel");
            // Expiring the curve input is enough to re-solve the component with the new material
            // input.
            curves.ExpireSolution(true);
            // The string cannot be read as a material, so the component reports it and clears its
            // output.
            Assert.Contains("At least one of the materials specified is invalid.", Host.messages(component));
            Assert.Empty(Host.output(component, 0));
        }

        [Fact]
        public void surfaceMemberGivesPlanarAndNurbsSurfacesWithTheirTrims()
        {
            var doc = Host.newDocument();
            var component = Host.place<SurfaceMemberComponent>(doc);
            Point3d P(double x, double y, double z) => pt(x, y, z);
            // A closed square of four sides becomes the planar outer loop, and the circle becomes
            // an inner loop.
            var square = new PolylineCurve(new[] { P(0, 0, 0), P(4, 0, 0), P(4, 4, 0), P(0, 4, 0), P(0, 0, 0) });
            var hole = new ArcCurve(new Circle(P(2, 2, 0), 1));
            // Planar breps from both curves give one face with the circle as a hole.
            var plate = Brep.CreatePlanarBreps(new Curve[] { square, hole }, 1e-9)[0];
            // Nine points on a 3x3 grid: i/3*2 gives x of 0, 2 or 4, and i%3*2 gives y of 0, 2 or
            // 4. Only the centre point (i = 4) is lifted to z = 1, so the face is not planar and
            // must convert as NURBS. Degree 2 over three points per direction is one span, hence
            // the knots 0,0,0,1,1,1 expected below.
            var shell = Brep.CreateFromSurface(NurbsSurface.CreateFromPoints(Enumerable.Range(0, 9).Select(i => P(i / 3 * 2, i % 3 * 2, i == 4 ? 1 : 0)), 3, 3, 2, 2));
            var breps = (Param_Brep)Host.input<Param_Brep>(doc, component, 0, plate, shell);
            doc.NewSolution(false);

            var members = Host.values<GHSurfaceMember>(component, 0);
            Assert.Equal(2, members.Count);
            // The cast asserts that the planar brep became a planar LPI surface.
            var planar = (LPIPlanarSurface)members[0].surface;
            Assert.Equal(4, planar.planarOuterLoop.curves.Count);
            // Loop order is not fixed, so each square side only needs some matching loop curve.
            Assert.All(square.GetSubCurves(), s => Assert.Contains(planar.planarOuterLoop.curves, c => matches(s, c)));
            // The hole must come back as a single LPICircle, not as arcs or a spline.
            var circle = (LPICircle)planar.innerLoops.Single().curves.Single();
            Assert.True(matches(hole, circle));

            var nurbs = (LPINurbsSurface)members[1].surface;
            // Control points are compared with the face's own NURBS form, indexed [u, v] with the
            // same i/3, i%3 split that built the grid.
            var rhino = shell.Faces[0].ToNurbsSurface();
            Assert.Equal((2, 2), (nurbs.uDegree, nurbs.vDegree));
            Assert.All(Enumerable.Range(0, 9), i => Assert.True(near(rhino.Points.GetControlPoint(i / 3, i % 3).Location, nurbs.controlPoints[i / 3, i % 3].point)));
            Assert.Equal(new double[] { 0, 0, 0, 1, 1, 1 }, nurbs.uKnotValues);
            // Four trims, one per side of the untrimmed face.
            Assert.Equal(4, nurbs.nurbsOuterLoop.trims.Count);
            // Each brep edge must match some trim's 3D edge curve and keep the brep's edge curve
            // index.
            Assert.All(shell.Edges, e => Assert.Contains(nurbs.nurbsOuterLoop.trims, t => matches(e, t.edgeCurve) && t.edgeIndex == e.EdgeCurveIndex));
            // Trim curves are 2D curves in the face's parameter space, so they are compared with
            // the LPI trim curves rather than with the edges.
            Assert.All(shell.Faces[0].Loops[0].Trims, t => Assert.Contains(nurbs.nurbsOuterLoop.trims, l => matches(t.TrimCurve, l.trimCurve)));

            // Ten points: z is i%2, y is i/4%2, and x is (i/2+1)/2%2. For rows i/2 = 0..4 the u
            // rows run through (0,0), (1,0), (1,1), (0,1), (0,0), and each row spans z from 0 to
            // 1. The last row meets the first, so the surface closes into a square tube.
            var tube = NurbsSurface.CreateFromPoints(Enumerable.Range(0, 10).Select(i => P((i / 2 + 1) / 2 % 2, i / 4 % 2, i % 2)), 5, 2, 1, 1); // closed: a seam
            // The plate stays in the list so that the valid surface still converts beside the
            // rejected one.
            breps.SetPersistentData(plate, Brep.CreateFromSurface(tube));
            breps.ExpireSolution(true);
            // The tube is refused with two warnings rather than an error, which is why other
            // members still come out.
            Assert.Equal(new[] { "Surface could not be converted: surfaces with seams are not compatible.", "Try to subdivide the surfaces to fix the conversion issues." }, Host.messages(component, GH_RuntimeMessageLevel.Warning));
            // Only the plate reaches the output.
            Assert.Single(Host.output(component, 0));
        }

        // Trims are in the face's uv space: they move with the knots, which LPI starts at zero.
        [Fact]
        public void nurbsSurfaceTrimsStartWhereItsKnotsDo()
        {
            var doc = Host.newDocument();
            var component = Host.place<SurfaceMemberComponent>(doc);
            var surface = NurbsSurface.CreateFromPoints(Enumerable.Range(0, 9).Select(i => pt(i / 3 * 2, i % 3 * 2, i == 4 ? 1 : 0)), 3, 3, 2, 2);
            // Adds 2 to each of the four u knots and 5 to each of the four v knots. Rhino holds
            // four knots for degree 2 over three points, so this shifts the whole domain by (2,
            // 5).
            for (int i = 0; i < 4; i++)
            {
                surface.KnotsU[i] += 2;
                surface.KnotsV[i] += 5;
            }
            var shell = Brep.CreateFromSurface(surface);
            Host.input<Param_Brep>(doc, component, 0, shell);
            doc.NewSolution(false);

            var nurbs = (LPINurbsSurface)Host.values<GHSurfaceMember>(component, 0).Single().surface;
            // Despite the shift of 5, the v knots are expected back as 0,0,0,1,1,1.
            Assert.Equal(new double[] { 0, 0, 0, 1, 1, 1 }, nurbs.vKnotValues);
            // Moves a copy of a Rhino trim by (-2, -5) in the uv plane, the opposite of the knot
            // shift. The test expects the copy to land on the converted trim curve.
            Curve shifted(Curve c)
            {
                Curve d = c.DuplicateCurve();
                d.Transform(Transform.Translation(-2, -5, 0));
                return d;
            }
            Assert.All(shell.Faces[0].Loops[0].Trims, t => Assert.Contains(nurbs.nurbsOuterLoop.trims, l => matches(shifted(t.TrimCurve), l.trimCurve)));
        }

        // Grasshopper's casts: a surface member to a surface, and raw members (as a script gives them) to member goos.
        [Fact]
        public void memberGoosCastToTheirGeometryAlsoWhenMadeFromRawMembers()
        {
            var doc = Host.newDocument();
            var points = Host.place<PointMemberComponent>(doc);
            Host.input<Param_Point>(doc, points, 0, pt(1, 2, 3));
            var lines = Host.place<LineMemberComponent>(doc);
            var line = new LineCurve(pt(0, 0, 0), pt(0, 0, 3));
            Host.input<Param_Curve>(doc, lines, 0, line);
            var surfaces = Host.place<SurfaceMemberComponent>(doc);
            Host.input<Param_Brep>(doc, surfaces, 0, Brep.CreateFromCornerPoints(pt(0, 0, 0), pt(4, 0, 0), pt(4, 4, 0), pt(0, 4, 0), 1e-9));
            doc.NewSolution(false);

            // A surface member goo casts to GH_Surface, which holds the one-face brep.
            Assert.True(Host.output(surfaces, 0).Single().CastTo(out GH_Surface surface) && surface.Value.Faces.Count == 1);
            // Empty goos are filled by CastFrom with the raw member objects read from each
            // component's output, as a script would pass them.
            IGH_Goo pointGoo = new PointMemberGoo();
            Assert.True(pointGoo.CastFrom(Host.values<GHPointMember>(points, 0).Single()));
            Assert.True(pointGoo.CastTo(out GH_Point point));
            Assert.Equal(pt(1, 2, 3), point.Value);
            IGH_Goo lineGoo = new LineMemberGoo();
            Assert.True(lineGoo.CastFrom(Host.values<GHLineMember>(lines, 0).Single()));
            // The duplicate must carry its Rhino curve along, checked through the curve's end
            // points.
            var copy = (LineMemberGoo)lineGoo.Duplicate();
            Assert.Equal((line.PointAtStart, line.PointAtEnd), (copy.rhinoCurve.PointAtStart, copy.rhinoCurve.PointAtEnd));
        }

        [Fact]
        public void volumeMemberGivesClosedBrepsAsLPIVolumes()
        {
            var doc = Host.newDocument();
            var component = Host.place<VolumeMemberComponent>(doc);
            // Two boxes: 2 by 3 by 4 at the origin, and 1 by 1 by 1 from (5,0,0).
            var boxes = new[] { new Box(new BoundingBox(pt(0, 0, 0), pt(2, 3, 4))), new Box(new BoundingBox(pt(5, 0, 0), pt(6, 1, 1))) };
            // A single open face is not a solid. It sits between the boxes in the input order.
            var open = Brep.CreateFromCornerPoints(pt(0, 0, 9), pt(1, 0, 9), pt(1, 1, 9), pt(0, 1, 9), 1e-9);
            Host.input<Param_Brep>(doc, component, 0, Brep.CreateFromBox(boxes[0]), open, Brep.CreateFromBox(boxes[1]));
            doc.NewSolution(false);

            var members = Host.values<GHVolumeMember>(component, 0);
            // The open brep is dropped, so members[0] and members[1] match boxes[0] and boxes[1]
            // by position.
            Assert.Equal(2, members.Count);
            for (int i = 0; i < 2; i++)
            {
                var corners = boxes[i].GetCorners();
                // Edge sizes come from the box corners: corner 1 minus corner 0 along x, corner 3
                // along y, corner 4 along z. For the first box this gives 2, 3 and 4.
                var sizes = new[] { corners[1].X - corners[0].X, corners[3].Y - corners[0].Y, corners[4].Z - corners[0].Z };
                var lines = members[i].volume.surfaces.Cast<LPIPlanarSurface>().SelectMany(s => s.planarOuterLoop.curves).Cast<LPILine>().ToList();
                // Six planar faces with four line edges each give 24 lines, because a shared edge
                // appears once per face.
                Assert.Equal((6, 24), (members[i].volume.surfaces.Count, lines.Count));
                // Every line end must be a box corner, and every line length must be one of the
                // three sizes.
                Assert.All(lines, l => Assert.True(corners.Any(c => near(c, l.startPoint)) && corners.Any(c => near(c, l.endPoint))));
                Assert.All(lines, l => Assert.Contains(sizes, s => Math.Abs(s - l.length) < 1e-9));
            }
            // The warning counts the one dropped open brep.
            Assert.Equal(new[] { "1 non-solid breps were not converted." }, Host.messages(component, GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void rigidLinkJoinsTheLineEndsAndTheModelMapsThemOntoMembers()
        {
            var doc = Host.newDocument();
            var links = Host.place<RigidLinkComponent>(doc);
            // Three lines: a real link, a zero-length line from (1,1,1) to itself, and a 1-long
            // line at (9,9,9). Only the zero-length line is dropped, leaving two goos, but the far
            // line touches no member.
            Host.input<Param_Line>(doc, links, 0, new Line(pt(0, 0, 3), pt(4, 0, 3)), new Line(1, 1, 1, 1, 1, 1), new Line(9, 9, 9, 9, 9, 8));
            var members = Host.place<LineMemberComponent>(doc);
            // Two columns whose tops, (0,0,3) and (4,0,3), are the link's ends.
            Host.input<Param_Curve>(doc, members, 0, new LineCurve(pt(0, 0, 0), pt(0, 0, 3)), new LineCurve(pt(4, 0, 0), pt(4, 0, 3)));
            var model = Host.place<ModelComponent>(doc);
            Host.wire(members, 0, model, 0);
            // Members and links both go into model input 0.
            Host.wire(links, 0, model, 0);
            // Writing the model to a chunk, overwriting Stored_Units and reading the chunk back
            // sets the component's unit set before the solution runs.
            var chunk = new GH_IO.Serialization.GH_Chunk("model");
            model.Write(chunk);
            chunk.SetString("Stored_Units", "N,m,kg,s,C");
            model.Read(chunk);
            doc.NewSolution(false);

            var goos = Host.output(links, 0).Cast<RigidLinkGoo>().ToList();
            Assert.Equal(2, goos.Count);
            // The first link keeps its end points exactly.
            Assert.Equal((pt(0, 0, 3), pt(4, 0, 3)), (goos[0].Value.point1, goos[0].Value.point2));
            Assert.All(goos, g => Assert.Equal(links.InstanceGuid, g.componentId));
            // Only the link that has members at both ends reaches the model. Its primary and
            // secondary points are the line's start and end.
            var link = ((ModelGoo)Host.output(model, 0).Single()).Value.lpiModelData.rigidLinks.Single();
            Assert.True(near(pt(0, 0, 3), link.primary.point) && near(pt(4, 0, 3), link.secondary.point));
            // The line at (9,9,9) cannot be mapped, so the model warns about it.
            Assert.Contains("1 rigid links could not be mapped to any members in the model.", Host.messages(model, GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void curvesOfEveryKindKeepTheirShape()
        {
            var doc = Host.newDocument();
            var component = Host.place<LineMemberComponent>(doc);
            var polycurve = new PolyCurve();
            // A polycurve of a line followed by an arc gives two members: an LPILine and an
            // LPIArc.
            polycurve.Append(new Line(0, 0, 0, 2, 0, 0));
            polycurve.Append(new Arc(pt(2, 0, 0), pt(3, 1, 0), pt(4, 0, 0)));
            // A full circle becomes an LPICircle, not an arc.
            var circle = new ArcCurve(new Circle(pt(0, 0, 5), 2));
            // A periodic degree-3 curve comes out as a spline, and its first knot is expected at
            // zero.
            var periodic = NurbsCurve.Create(true, 3, new[] { pt(0, 0, 1), pt(2, 0, 1), pt(2, 2, 2), pt(0, 2, 1) });
            // Turned into a NURBS curve, the arc is rational. It is expected as a rational spline,
            // not as an arc.
            var rational = new ArcCurve(new Arc(pt(0, 0, 0), pt(1, 1, 1), pt(0, 2, 0))).ToNurbsCurve();
            // A degree-1 curve with a corner at (2,0,3) is expected as one spline, not split into
            // two lines.
            var kinked = NurbsCurve.Create(false, 1, new[] { pt(0, 0, 3), pt(2, 0, 3), pt(2, 2, 3) });
            Host.input<Param_Curve>(doc, component, 0, polycurve, circle, periodic, rational, kinked);
            doc.NewSolution(false);

            var curves = Host.values<GHLineMember>(component, 0).Select(m => m.curve).ToList();
            Assert.Equal(new[] { typeof(LPILine), typeof(LPIArc), typeof(LPICircle), typeof(LPISpline), typeof(LPISpline), typeof(LPISpline) }, curves.Select(c => c.GetType()));
            Curve[] expected = { polycurve.SegmentCurve(0), polycurve.SegmentCurve(1), circle, periodic, rational, kinked };
            Assert.All(curves.Zip(expected, (c, r) => (c, r)), x => Assert.True(matches(x.r, x.c)));
            var spline = (LPISpline)curves[4];
            // reverseCurve runs the other way along the spline. The Rhino point at fraction 0.25
            // must equal the reversed curve at 0.75.
            Assert.True(spline.isRational && near(rational.PointAt(rational.Domain.ParameterAt(0.25)), spline.reverseCurve.pointAt(0.75)));
            Assert.Equal(0, ((LPISpline)curves[3]).uKnotValues[0]);
        }

        [Fact]
        public void surfaceWithAPoleConvertsWithARemarkAndWithoutItsSingularTrim()
        {
            var doc = Host.newDocument();
            var component = Host.place<SurfaceMemberComponent>(doc);
            // The first three grid points coincide at (2,2,2), so one side of the surface
            // collapses to a single point, a pole.
            var grid = new[] { pt(2, 2, 2), pt(2, 2, 2), pt(2, 2, 2), pt(1, 0, 1), pt(1, 2, 1.5), pt(1, 4, 1), pt(0, 0, 0), pt(0, 2, 0), pt(0, 4, 0) };
            var cap = Brep.CreateFromSurface(NurbsSurface.CreateFromPoints(grid, 3, 3, 2, 2));
            Host.input<Param_Brep>(doc, component, 0, cap);
            doc.NewSolution(false);

            // The pole gives a Blank-level remark only, with no warning.
            Assert.Equal(new[] { "Surface with pole found. Verify correct conversion in LORVILOR." }, Host.messages(component, GH_RuntimeMessageLevel.Blank));
            Assert.Empty(Host.messages(component, GH_RuntimeMessageLevel.Warning));
            var surface = (LPINurbsSurface)Host.values<GHSurfaceMember>(component, 0).Single().surface;
            // The collapsed side has no brep edge, so its trim is left out. Three trims remain,
            // each matching one of the cap's three edges.
            Assert.Equal(3, surface.nurbsOuterLoop.trims.Count);
            Assert.All(cap.Edges, e => Assert.Contains(surface.nurbsOuterLoop.trims, t => matches(e, t.edgeCurve)));
        }

        // A re-solve on the same input keeps the stamp; new geometry renews it.
        [Fact]
        public void membersRenewTheirStampOnlyWhenTheGeometryChanges()
        {
            var doc = Host.newDocument();
            // For one component: solve, then expire the unchanged input and expect the same stamp,
            // then set new data, expire and expect a new stamp. The dynamic call picks the
            // SetPersistentData of the concrete param type.
            void check<P>(IGH_Component component, object before, object after) where P : IGH_Param, new()
            {
                var input = Host.input<P>(doc, component, 0, before);
                doc.NewSolution(false);
                long first = stamp(component);
                input.ExpireSolution(true);
                Assert.Equal(first, stamp(component));
                ((dynamic)input).SetPersistentData(after);
                input.ExpireSolution(true);
                Assert.NotEqual(first, stamp(component));
            }
            // quad(0) is flat. quad(1) lifts the third corner, so its geometry differs.
            Brep quad(double z) => Brep.CreateFromCornerPoints(pt(0, 0, 0), pt(1, 0, 0), pt(1, 1, z), pt(0, 1, 0), 1e-9);
            // Boxes that differ only in height z.
            Brep box(double z) => Brep.CreateFromBox(new Box(new BoundingBox(pt(0, 0, 0), pt(1, 1, z))));
            check<Param_Point>(Host.place<PointMemberComponent>(doc), pt(1, 2, 3), pt(1, 2, 4));
            check<Param_Curve>(Host.place<LineMemberComponent>(doc), new LineCurve(pt(0, 0, 0), pt(1, 0, 0)), new LineCurve(pt(0, 0, 0), pt(2, 0, 0)));
            check<Param_Brep>(Host.place<SurfaceMemberComponent>(doc), quad(0), quad(1));
            check<Param_Brep>(Host.place<VolumeMemberComponent>(doc), box(1), box(2));
        }

        [Fact]
        public void twoMaterialsForTheSameAnalysisAreRefused()
        {
            var doc = Host.newDocument();
            var component = Host.place<LineMemberComponent>(doc);
            Host.input<Param_Curve>(doc, component, 0, new LineCurve(pt(0, 0, 0), pt(1, 0, 0)));
            // Two moduli on one material component give the single member two materials with no
            // separate analyses for them. The component refuses this and clears its output.
            Host.wire(material(doc, 210e9, 70e9), 0, component, 1);
            doc.NewSolution(false);
            Assert.Equal(new[] { "Different materials must be assigned to different analyses." }, Host.messages(component));
            Assert.Empty(Host.output(component, 0));
        }
    }
}
