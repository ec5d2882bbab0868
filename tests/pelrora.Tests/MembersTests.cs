using System;
using System.Collections.Generic;
using System.Linq;
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using pelrora.Components;
using pelrora.DataModels;
using pelrora.Goos;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace pelrora.Tests
{
    // Members from Rhino geometry: the LPI geometry must be the input geometry, in Rhino's model units
    // (the Model component demands that the model's length units are Rhino's, so numbers pass unscaled).
    public class MembersTests
    {
        static readonly UnitSystem[] s_units = { UnitSystem.Meters, UnitSystem.Millimeters };

        // Runs the check once per unit system, with lengths in that unit; leaves the model in metres.
        static void inEachUnit(Action<double> check)
        {
            try
            {
                foreach (UnitSystem units in s_units)
                {
                    RhinoDoc.ActiveDoc.ModelUnitSystem = units;
                    check(RhinoMath.UnitScale(UnitSystem.Meters, units));
                }
            }
            finally
            {
                RhinoDoc.ActiveDoc.ModelUnitSystem = UnitSystem.Meters;
            }
        }

        static bool near(Point3d r, LPIPoint p) => r.DistanceTo(new Point3d(p.X, p.Y, p.Z)) <= 1e-9 * Math.Max(1, r.DistanceTo(Point3d.Origin));

        // Same curve, point for point along the normalised parameter (either direction).
        static bool matches(Curve r, LPICurve c)
        {
            bool along(bool reversed) => Enumerable.Range(0, 9).All(i => near(r.PointAt(r.Domain.ParameterAt(reversed ? 1 - i / 8.0 : i / 8.0)), c.pointAt(i / 8.0)));
            return along(false) || along(true);
        }

        static T last<T>(List<T> list) => list[list.Count - 1];

        [Fact]
        public void pointMemberGivesLPIPointsAndKeepsItsStamp()
        {
            inEachUnit(scale =>
            {
                var doc = Host.newDocument();
                var component = Host.place<PointMemberComponent>(doc);
                var points = new[] { new Point3d(1, 2, 3) * scale, new Point3d(-4, 0.5, 6) * scale };
                var input = (Param_Point)Host.input<Param_Point>(doc, component, 0, points[0], points[1]);
                Host.input<Param_String>(doc, component, 2, "Columns" + Environment.NewLine + "Level 1");
                doc.NewSolution(false);
                var goos = Host.output(component, 0).Cast<PointMemberGoo>().ToList();
                Assert.Equal(2, goos.Count);
                Assert.All(goos.Zip(points, (g, p) => (g, p)), x => Assert.True(near(x.p, x.g.Value.point)));
                Assert.Equal(new[] { "Columns", "Level 1" }, goos[0].Value.groupNames.OrderBy(g => g));
                Assert.Equal(points, Host.values<Point3d>(component, 1));
                Assert.All(goos, g => Assert.Equal(component.InstanceGuid, g.componentId));

                long stamp = goos[0].lastModified;
                input.ExpireSolution(true);
                Assert.Equal(stamp, ((PointMemberGoo)Host.output(component, 0)[0]).lastModified);
                input.SetPersistentData(points[0]);
                input.ExpireSolution(true);
                Assert.NotEqual(stamp, ((PointMemberGoo)Host.output(component, 0)[0]).lastModified);

                input.SetPersistentData("not a point");
                input.ExpireSolution(true);
                Assert.Equal(new[] { "At least one curve must be specified." }, Host.messages(component));
                Assert.Empty(Host.output(component, 0));
            });
        }

        [Fact]
        public void lineMemberGivesOneLPICurveOfTheRightKindPerSegment()
        {
            inEachUnit(scale =>
            {
                var doc = Host.newDocument();
                var component = Host.place<LineMemberComponent>(doc);
                Point3d P(double x, double y, double z) => new Point3d(x, y, z) * scale;
                var line = new LineCurve(P(0, 0, 0), P(0, 0, 3));
                var polyline = new PolylineCurve(new[] { P(0, 0, 3), P(4, 0, 3), P(4, 2, 3) });
                var arc = new ArcCurve(new Arc(P(4, 2, 3), P(6, 4, 3), P(4, 6, 3)));
                var nurbs = NurbsCurve.Create(false, 3, new[] { P(0, 0, 0), P(1, 2, 0), P(3, 2, 1), P(5, 0, 1), P(6, 1, 2) });
                var curves = Host.input<Param_Curve>(doc, component, 0, line, polyline, arc, nurbs);
                var material = Host.place<IsotropicMaterialComponent>(doc);
                Host.input<Param_Number>(doc, material, 1, 210e9);
                Host.input<Param_Number>(doc, material, 2, 0.3);
                Host.input<Param_Number>(doc, material, 3, 7850.0);
                Host.wire(material, 0, component, 1);
                doc.NewSolution(false);

                var members = Host.values<GHLineMember>(component, 0);
                Curve[] expected = { line, polyline.GetSubCurves()[0], polyline.GetSubCurves()[1], arc, nurbs };
                Assert.Equal(new[] { typeof(LPILine), typeof(LPILine), typeof(LPILine), typeof(LPIArc), typeof(LPISpline) }, members.Select(m => m.curve.GetType()));
                Assert.All(members.Zip(expected, (m, c) => (m, c)), x => Assert.True(matches(x.c, x.m.curve)));
                Assert.Equal(arc.Radius, ((LPIArc)members[3].curve).radius, 9);
                Assert.Equal(210e9, ((LPIIsotropicMaterial)members[0].materials.Single().Value).youngsModulus);
                Assert.Equal(4, Host.output(component, 1).Count);

                component.Params.Input[1].RemoveAllSources();
                Host.input<Param_String>(doc, component, 1, "steel");
                curves.ExpireSolution(true);
                Assert.Contains("Invalid material specified.", Host.messages(component));
                Assert.Empty(Host.output(component, 0));
            });
        }

        [Fact]
        public void surfaceMemberGivesPlanarAndNurbsSurfacesWithTheirTrims()
        {
            inEachUnit(scale =>
            {
                var doc = Host.newDocument();
                var component = Host.place<SurfaceMemberComponent>(doc);
                Point3d P(double x, double y, double z) => new Point3d(x, y, z) * scale;
                var square = new PolylineCurve(new[] { P(0, 0, 0), P(4, 0, 0), P(4, 4, 0), P(0, 4, 0), P(0, 0, 0) });
                var hole = new ArcCurve(new Circle(P(2, 2, 0), 1 * scale));
                var plate = Brep.CreatePlanarBreps(new Curve[] { square, hole }, 1e-9)[0];
                var grid = Enumerable.Range(0, 9).Select(i => P(i / 3 * 2, i % 3 * 2, i == 4 ? 1 : 0));
                var shell = Brep.CreateFromSurface(NurbsSurface.CreateFromPoints(grid, 3, 3, 2, 2));
                var breps = Host.input<Param_Brep>(doc, component, 0, plate, shell);
                doc.NewSolution(false);

                var members = Host.values<GHSurfaceMember>(component, 0);
                Assert.Equal(2, members.Count);
                var planar = (LPIPlanarSurface)members[0].surface;
                Assert.Equal(4, planar.planarOuterLoop.curves.Count);
                Assert.All(square.GetSubCurves(), s => Assert.Contains(planar.planarOuterLoop.curves, c => matches(s, c)));
                var circle = (LPICircle)planar.innerLoops.Single().curves.Single();
                Assert.True(matches(hole, circle) && near(P(2, 2, 0), circle.center));
                Assert.Equal(1 * scale, circle.radius, 9);

                var nurbs = (LPINurbsSurface)members[1].surface;
                var rhino = shell.Faces[0].ToNurbsSurface();
                Assert.Equal((2, 2), (nurbs.uDegree, nurbs.vDegree));
                for (int u = 0; u < 3; u++)
                    for (int v = 0; v < 3; v++)
                        Assert.True(near(rhino.Points.GetControlPoint(u, v).Location, nurbs.controlPoints[u, v].point));
                Assert.Equal(new double[] { 0, 0, 0, 1, 1, 1 }, nurbs.uKnotValues);
                Assert.Equal(4, nurbs.nurbsOuterLoop.trims.Count);
                Assert.All(shell.Edges, e => Assert.Contains(nurbs.nurbsOuterLoop.trims, t => matches(e, t.edgeCurve) && t.edgeIndex == e.EdgeCurveIndex));

                var tube = Brep.CreateFromSurface(NurbsSurface.CreateFromPoints(new[] { P(0, 0, 0), P(0, 0, 1), P(1, 0, 0), P(1, 0, 1), P(1, 1, 0), P(1, 1, 1), P(0, 1, 0), P(0, 1, 1), P(0, 0, 0), P(0, 0, 1) }, 5, 2, 1, 1));
                ((Param_Brep)breps).SetPersistentData(plate, tube);
                breps.ExpireSolution(true);
                Assert.Equal(new[] { "Surface could not be converted: surfaces with seams are not compatible.", "Try to subdivide the surfaces to fix the conversion issues." }, Host.messages(component, GH_RuntimeMessageLevel.Warning));
                Assert.Single(Host.output(component, 0));
            });
        }

        [Fact]
        public void volumeMemberGivesClosedBrepsAsLPIVolumes()
        {
            inEachUnit(scale =>
            {
                var doc = Host.newDocument();
                var component = Host.place<VolumeMemberComponent>(doc);
                var boxes = new[] { new BoundingBox(new Point3d(0, 0, 0), new Point3d(2, 3, 4)), new BoundingBox(new Point3d(5, 0, 0), new Point3d(6, 1, 1)) }
                    .Select(b => new BoundingBox(b.Min * scale, b.Max * scale)).ToList();
                var open = Brep.CreateFromCornerPoints(new Point3d(0, 0, 9), new Point3d(1, 0, 9), new Point3d(1, 1, 9), new Point3d(0, 1, 9), 1e-9);
                Host.input<Param_Brep>(doc, component, 0, Brep.CreateFromBox(new Box(boxes[0])), open, Brep.CreateFromBox(new Box(boxes[1])));
                doc.NewSolution(false);

                var members = Host.values<GHVolumeMember>(component, 0);
                Assert.Equal(2, members.Count);
                for (int i = 0; i < 2; i++)
                {
                    var corners = new Box(boxes[i]).GetCorners();
                    var lines = members[i].volume.surfaces.Cast<LPIPlanarSurface>().SelectMany(s => s.planarOuterLoop.curves).Cast<LPILine>().ToList();
                    Assert.Equal(6, members[i].volume.surfaces.Count);
                    Assert.All(lines, l => Assert.True(corners.Any(c => near(c, l.startPoint)) && corners.Any(c => near(c, l.endPoint))));
                    var sizes = new[] { boxes[i].Max.X - boxes[i].Min.X, boxes[i].Max.Y - boxes[i].Min.Y, boxes[i].Max.Z - boxes[i].Min.Z };
                    Assert.All(lines, l => Assert.Contains(sizes, s => Math.Abs(s - l.length) < 1e-9 * scale));
                    Assert.Equal(24, lines.Count);
                }
                Assert.Equal(new[] { "1 non-solid breps were not converted." }, Host.messages(component, GH_RuntimeMessageLevel.Warning));
            });
        }

        [Fact]
        public void rigidLinkJoinsTheLineEndsAndTheModelMapsThemOntoMembers()
        {
            var doc = Host.newDocument();
            var links = Host.place<RigidLinkComponent>(doc);
            Host.input<Param_Line>(doc, links, 0, new Line(0, 0, 3, 4, 0, 3), new Line(1, 1, 1, 1, 1, 1), new Line(9, 9, 9, 9, 9, 8));
            var members = Host.place<LineMemberComponent>(doc);
            Host.input<Param_Curve>(doc, members, 0, new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 0, 3)), new LineCurve(new Point3d(4, 0, 0), new Point3d(4, 0, 3)));
            var model = Host.place<ModelComponent>(doc);
            Host.wire(members, 0, model, 0);
            Host.wire(links, 0, model, 0);
            doc.NewSolution(false);

            var goos = Host.output(links, 0).Cast<RigidLinkGoo>().ToList();
            Assert.Equal(2, goos.Count);
            Assert.Equal((new Point3d(0, 0, 3), new Point3d(4, 0, 3)), (goos[0].Value.point1, goos[0].Value.point2));
            Assert.All(goos, g => Assert.Equal(links.InstanceGuid, g.componentId));
            var link = ((ModelGoo)Host.output(model, 0).Single()).Value.lpiModelData.rigidLinks.Single();
            Assert.True(near(new Point3d(0, 0, 3), link.primary.point) && near(new Point3d(4, 0, 3), link.secondary.point));
            Assert.Contains("1 rigid links could not be mapped to any members in the model.", Host.messages(model, GH_RuntimeMessageLevel.Warning));
        }
    }
}
