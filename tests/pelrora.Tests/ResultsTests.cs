/*
 * Tests that read analysis results back from a solved model. Most tests build their definition
 * with solvedModel, which places Grasshopper components through the Host helpers, writes and
 * solves the model in solve, and returns a link to the single running Modeller instance. The
 * result components and extractor classes are then checked against values computed from the tip
 * loads in F with beam, g and at, and compared through same with the relative Tolerance. Dispose
 * closes every instance after each test, so each test's Single() lookup of running instances finds
 * only its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BIMExport.ModellerLink;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using pelrora.Components;
using pelrora.Converter;
using pelrora.CustomControls;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Results;
using pelrora.UI;
using Rhino.Geometry;
using Xunit;

namespace pelrora.Tests
{
    // Results read back from a model linked into a stand-in Modeller and solved; expected values follow the rule at
    // the top of stubs/Modeller/Solver.cs. Loads at (5, 0, 3): Dead F = (0, 0, -10000), Live F = (2000, 0, -4000).
    public class ResultsTests : IDisposable
    {
        /// <summary>
        /// Tip force (x, y, z) per loadcase name. The keys are iterated by every loadcase loop
        /// below, both when the model is built and when results are checked.
        /// </summary>
        static readonly Dictionary<string, double[]> F = new Dictionary<string, double[]> { ["Dead"] = new[] { 0, 0, -10000.0 }, ["Live"] = new[] { 2000, 0, -4000.0 } };
        /// <summary>
        /// Result entity for the beam internal forces. It also appears as the third entity node in
        /// the ResultsHelper component tree.
        /// </summary>
        const string Beam = "Force/Moment - Thick 3D Beam";

        /// <summary>
        /// xUnit calls Dispose after each test. Closing every Modeller instance keeps
        /// getAllRunningModellerInstances().Single() valid in the next test.
        /// </summary>
        public void Dispose() => Modeller.Instances.closeAll();

        /// <summary>
        /// Spatial factor used for moments and displacements: 1 plus the sum of absolute
        /// coordinates. The tip (5, 0, 3) gives 9 and the base gives 1.
        /// </summary>
        static double g(double[] p) => 1 + Math.Abs(p[0]) + Math.Abs(p[1]) + Math.Abs(p[2]);
        /// <summary>
        /// Components 1 to 3 (Fx, Fy, Fz) are the loadcase force unchanged. Components 4 to 6 (Mx,
        /// My, Mz) are force component c - 4 scaled by g, so Mz for Dead at the tip is -10000 * 9 =
        /// -90000.
        /// </summary>
        static double beam(string lc, int c, double[] p) => c <= 3 ? F[lc][c - 1] : F[lc][c - 4] * g(p);
        /// <summary>
        /// Linear interpolation between a and b; t = 0.5 gives the midpoint.
        /// </summary>
        static double[] at(double[] a, double[] b, double t) => new[] { a[0] + (b[0] - a[0]) * t, a[1] + (b[1] - a[1]) * t, a[2] + (b[2] - a[2]) * t };
        /// <summary>
        /// Compares the sequences item by item through Tolerance; a length mismatch also fails.
        /// </summary>
        static void same(IEnumerable<double> expected, IEnumerable<double> actual) => Assert.Equal(expected, actual, new Tolerance());

        // Column (0,0,0)-(0,0,3) and beam (0,0,3)-(5,0,3) of one Line member component, point members at the base
        // (supported) and the tip (loaded), slice utilities along column + beam and along both drawn back from the tip,
        // two eigen loadcases; written by LPIWriter, started in a stand-in Modeller, solved as the Solve component does,
        // linked as Link's output.
        static (GH_Document doc, IGH_Component members, LinkedLorvilorInstanceGoo link, Modeller.Application app) solvedModel()
        {
            var doc = Host.newDocument();
            // Each non-null entry of inputs becomes persistent data on the input at the same
            // index. A null entry leaves that input untouched, as the loadcases at the end do with
            // their second input.
            T place<T>(params object[][] inputs) where T : IGH_Component
            {
                var c = Host.place<T>(doc);
                for (int i = 0; i < inputs.Length; i++)
                {
                    if (inputs[i] != null)
                    {
                        Host.input<Param_GenericObject>(doc, c, i, inputs[i]);
                    }
                }
                return c;
            }
            // Packs its arguments as the value list of one input.
            object[] v(params object[] values) => values;
            var material = place<IsotropicMaterialComponent>(v("Steel"), v(210e9), v(0.3), v(7850.0));
            // Both curves go into one member component, so the column and the beam form one member
            // group meeting at the corner (0, 0, 3).
            var members = place<LineMemberComponent>(v(new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 0, 3)), new LineCurve(new Point3d(0, 0, 3), new Point3d(5, 0, 3))));
            Host.wire(material, 0, members, 1);
            Host.wire(place<LibrarySectionComponent>(), 0, members, 2);
            var supports = place<AssignSupportPointComponent>(v(new Point3d(0, 0, 0)));
            Host.wire(place<SupportComponent>(), 0, supports, 1);
            // The static analysis takes the Dead and Live loadcases in the loop below; the modal
            // one takes the two eigenvalue loadcases.
            var analysis = place<AnalysisComponent>(v("Static"));
            var modal = place<AnalysisComponent>(v("Modal"));
            Point3d o = new Point3d(0, 0, 0), corner = new Point3d(0, 0, 3), tip = new Point3d(5, 0, 3);
            // Slice 1 runs up the column and along the beam with positions 0.2 and 0.6. Slice 2
            // runs from the tip back to the base with position 1. How these positions are read
            // depends on the spacing dropdowns.
            var utility = place<BeamShellSliceResultantsComponent>(v("Slice 1"), v(new LineCurve(o, corner), new LineCurve(corner, tip)), v("0.2", "0.6"));
            var back = place<BeamShellSliceResultantsComponent>(v("Slice 2"), v(new LineCurve(tip, corner), new LineCurve(corner, o)), v("1"));
            var model = place<ModelComponent>();
            Host.wire(members, 0, model, 0);
            // Point members at the base and the tip, wired into the model's member input with the
            // line members.
            Host.wire(place<PointMemberComponent>(v(new Point3d(0, 0, 0), new Point3d(5, 0, 3))), 0, model, 0);
            Host.wire(analysis, 0, model, 1);
            Host.wire(modal, 0, model, 1);
            Host.wire(supports, 0, model, 2);
            Host.wire(utility, 0, model, 3);
            Host.wire(back, 0, model, 3);
            // Per loadcase: a point load at the tip carrying F[name], assigned to that loadcase,
            // with the loadcase added to the static analysis.
            foreach (string name in F.Keys)
            {
                var loadcase = place<LoadcaseComponent>(v(name));
                var loads = place<AssignLoadPointComponent>(v(new Point3d(5, 0, 3)));
                Host.wire(place<LoadComponent>(v(name + " load"), v(new Vector3d(F[name][0], F[name][1], F[name][2]))), 0, loads, 1);
                Host.wire(loadcase, 0, loads, 2);
                Host.wire(loadcase, 0, analysis, 1);
                Host.wire(loads, 0, model, 2);
            }
            // The third input holds the eigenvalue control text: frequency type, with 3 modes here
            // and 2 modes for Modes B.
            Host.wire(place<LoadcaseComponent>(v("Modes A"), null, v("eigenvalue control: type=frequency, modes=3")), 0, modal, 1);
            Host.wire(place<LoadcaseComponent>(v("Modes B"), null, v("eigenvalue control: type=frequency, modes=2")), 0, modal, 1);
            ((CustomDropdownListControl)utility.attributes.layoutControl.findControl("cboSliceSpacing")).selectedIndex = 1; // Parametric; solves
            // Fails early if the Model component raised any error or warning before the model is
            // written.
            Assert.Empty(allMessages(model));
            var (app, _) = solve(model);
            // Single() relies on Dispose having closed the instances of earlier tests.
            return (doc, members, new LinkedLorvilorInstanceGoo(ModellerInstanceManager.getAllRunningModellerInstances().Single()), app);
        }

        // The Model component's model written by LPIWriter, started in a stand-in Modeller and solved as the Solve component does.
        static (Modeller.Application app, string script) solve(IGH_Component model)
        {
            // Starts a Modeller from the one model data item on the Model component's output 0;
            // the generated script is returned with the application.
            var (app, script) = Host.startModeller(Host.values<LPIModelDataEx>(model, 0).Single().lpiModelData);
            // Late-bound calls. The mesh is unlocked and rebuilt before any analysis solves.
            dynamic db = ((dynamic)app).db();
            db.setMeshLock(false);
            db.updateMesh();
            foreach (dynamic a in (object[])db.getAnalyses())
            {
                // Every analysis in the database must return 0 from solve(true).
                Assert.Equal(0, (int)a.solve(true));
            }
            // Opens results so the extractors can read them;
            // extractorsReportAmbiguousLoadcasesForeignIdsAndClosedResults closes them again to
            // get the failure message.
            db.openAllResults(false);
            return (app, script);
        }

        // The line features of the members' auto group, as Member results finds them.
        static List<Modeller.Feature> memberFeatures(IGH_Component members, Modeller.Application app) =>
            app.database.allGroups.Single(x => x.name == GHToLpiModelDataConverter.getAutoGroupName(members.InstanceGuid)).features.ToList();

        /// <summary>
        /// Replaces the param's persistent data and expires it with recompute, so downstream
        /// components re-solve before the next assertion reads their outputs.
        /// </summary>
        static void setInput(IGH_Param param, params object[] values)
        {
            ((dynamic)param).SetPersistentData(values);
            param.ExpireSolution(true);
        }

        /// <summary>
        /// Errors (the default level of Host.messages) followed by warnings.
        /// </summary>
        static List<string> allMessages(IGH_ActiveObject c) => Host.messages(c).Concat(Host.messages(c, GH_RuntimeMessageLevel.Warning)).ToList();

        /// <summary>
        /// getResults must run first because the messages are gathered during extraction; only the
        /// message texts (Item2) are returned.
        /// </summary>
        static string[] messages(IResultsExtractor extractor)
        {
            extractor.getResults();
            return extractor.getMessages().Select(m => m.Item2).ToArray();
        }

        [Fact]
        public void eigenvalueResultsGiveEveryModeOfTheEigenLoadcase()
        {
            // Link goes to input 0 and the loadcase name to input 1; setInput then switches the
            // loadcase in place.
            var (doc, _, link, _) = solvedModel();
            var eigen = Host.place<EigenvalueResultsComponent>(doc);
            var linked = Host.input<Param_GenericObject>(doc, eigen, 0, link);
            var loadcase = Host.input<Param_String>(doc, eigen, 1, "Modes A");
            foreach (var (name, modes) in new[] { ("Modes A", 3), ("Modes B", 2) })
            {
                setInput(loadcase, name);
                // all elements: 3 m column + 5 m beam, so NATFRQ of mode m = 10 m / (1 + 8)
                var f = Enumerable.Range(1, modes).Select(m => 10.0 * m / 9).ToList();
                Assert.Equal(modes, Host.values<int>(eigen, 0).Single());
                // Output 1 is the eigenvalue (2πf)², output 2 the frequency and output 3 the
                // period 1/f.
                same(f.Select(x => Math.Pow(2 * Math.PI * x, 2)), Host.values<double>(eigen, 1));
                same(f, Host.values<double>(eigen, 2));
                same(f.Select(x => 1 / x), Host.values<double>(eigen, 3));
                // Three participation factors per mode, one per direction d: 1 / (d * m). Mode 2
                // gives 0.5, 0.25 and 0.1667.
                var participation = Enumerable.Range(1, modes).SelectMany(m => new[] { 1.0 / m, 1.0 / (2 * m), 1.0 / (3 * m) }).ToList();
                same(participation, Host.values<double>(eigen, 4));
                same(participation.Select(p => p * p), Host.values<double>(eigen, 5));
                // Cumulative mass per mode and direction: the sum over modes 1..m of (1 / (j *
                // d))². For d = 1 and m = 2 this is 1 + 0.25 = 1.25.
                same(Enumerable.Range(1, modes).SelectMany(m => Enumerable.Range(1, 3).Select(d => Enumerable.Range(1, m).Sum(j => Math.Pow(1.0 / (j * d), 2)))), Host.values<double>(eigen, 6));
            }
            // A static loadcase gives a warning and an error; a missing loadcase gives only a
            // warning.
            setInput(loadcase, "Dead");
            Assert.Equal(new[] { "Loadcase Dead does not have eigenvalue controls." }, Host.messages(eigen, GH_RuntimeMessageLevel.Warning));
            Assert.Equal(new[] { "Failed to extract eigenvalue results." }, Host.messages(eigen));
            setInput(loadcase, "Nope");
            Assert.Equal(new[] { "Loadcase Nope does not exist in the model." }, Host.messages(eigen, GH_RuntimeMessageLevel.Warning));
            // A null link leaves output 0 empty after its warning.
            setInput(linked, (object)null);
            Assert.Equal(new[] { "Linked model is invalid." }, Host.messages(eigen, GH_RuntimeMessageLevel.Warning));
            Assert.Empty(Host.output(eigen, 0));
        }

        [Fact]
        public void beamShellSliceResultsGiveTheTickedResultantsAtEachSliceAlongThePath()
        {
            var (doc, _, link, app) = solvedModel();
            var slice = Host.place<BeamShellSliceResultsComponent>(doc);
            var linked = Host.input<Param_GenericObject>(doc, slice, 0, link);
            // Both utilities in document order, so index i pairs Slice 1 and Slice 2 with the
            // expected data below.
            var utilities = doc.Objects.OfType<BeamShellSliceResultantsComponent>().ToList();
            // The loadcase name goes on input 2; input 1 takes the utility.
            var loadcase = Host.input<Param_String>(doc, slice, 2, "Dead");
            var layout = slice.attributes.layoutControl;
            ((CustomCheckboxControl)layout.findControl("chkFx")).value = true;
            ((CustomCheckboxControl)layout.findControl("chkMz")).value = true;
            // Slice 1: parametric 0.2, 0.6 along column + beam (8 m): 1.6 m up the column, 1.8 m along the beam;
            // Slice 2: 1 m from the tip along the beam drawn back to the corner
            var slices = new[] { (new[] { 1.6, 4.8 }, new[] { new[] { 0, 0, 1.6 }, new[] { 1.8, 0, 3.0 } }), (new[] { 1.0 }, new[] { new[] { 4.0, 0, 3 } }) };
            for (int i = 0; i < slices.Length; i++)
            {
                var (distances, points) = slices[i];
                // Drops the previous utility so the component reads one utility per pass.
                slice.Params.Input[1].RemoveAllSources();
                Host.wire(utilities[i], 0, slice, 1);
                foreach (string lc in F.Keys)
                {
                    setInput(loadcase, lc);
                    Assert.Empty(allMessages(slice));
                    // The utility name is repeated once per ticked component.
                    Assert.Equal(new[] { "Slice " + (i + 1), "Slice " + (i + 1) }, Host.values<string>(slice, 0));
                    same(distances.Concat(distances), Host.values<double>(slice, 1));
                    Assert.All(Host.values<string>(slice, 2), name => Assert.EndsWith(":" + lc, name));
                    Assert.Equal(new[] { "Fx", "Mz" }, Host.values<string>(slice, 3));
                    // All Fx values first, then all Mz values. For Slice 2 in Dead at (4, 0, 3):
                    // Fx = 0 and Mz = -10000 * 8 = -80000.
                    same(points.Select(p => beam(lc, 1, p)).Concat(points.Select(p => beam(lc, 6, p))), Host.values<double>(slice, 4));
                    // One branch per component: {0;0} holds Fx and {1;0} holds Mz.
                    Assert.Equal(new[] { "{0;0}", "{1;0}" }, slice.Params.Output[4].VolatileData.Paths.Select(p => p.ToString()));
                }
            }
            // The persistent param that place wired to Slice 2's name input. Changing its data
            // renames the utility upstream while the linked model keeps the name Slice 2.
            var utilityName = utilities[1].Params.Input[0].Sources[0];
            setInput(utilityName, "Slice 3");
            // An unknown utility is an error and leaves the results output empty.
            Assert.Equal(new[] { "Beam/Shell slice resultants utility Slice 3 was not found in the model." }, Host.messages(slice));
            Assert.Empty(Host.output(slice, 4));
            setInput(utilityName, "Slice 2");
            setInput(loadcase, "Nope");
            Assert.Equal(new[] { "Loadcase Nope was not found in the model." }, Host.messages(slice));
            Assert.Empty(Host.output(slice, 4));
            ((dynamic)app.database).createLoadcase("L3", "Static"); // its analysis is not solved since
            setInput(loadcase, "L3");
            // L3 exists in the linked database, but no results were solved for it, so the utility
            // has nothing for that loadcase.
            Assert.Equal(new[] { "Beam/Shell slice resultants utility Slice 2 does not have results for this configuration." }, Host.messages(slice));
            setInput(linked, (object)null);
            Assert.Equal(new[] { "Linked model is invalid." }, Host.messages(slice));
        }

        [Fact]
        public void memberResultsExtractorsGiveTheResultsOfEachMemberElement()
        {
            var (_, members, link, app) = solvedModel();
            object m = link.Value.modeller;
            // The elements of the column and the beam from the current mesh, in feature order; the
            // test asserts there are 8.
            var elements = memberFeatures(members, app).SelectMany(f => app.database.currentMesh.elementsOf(f)).ToList();
            Assert.Equal(8, elements.Count);
            // element/node pairs as Member results gathers them from the members' group: each element once per node
            int[] elementIds = elements.SelectMany(e => e.nodes.Select(n => e.id)).ToArray();
            // nodeIds, elementIds and xyz are flattened in the same order, so index k pairs one
            // element with one of its nodes.
            int[] nodeIds = elements.SelectMany(e => e.nodes.Select(n => n.id)).ToArray();
            var xyz = elements.SelectMany(e => e.nodes.Select(n => n.xyz)).ToList();
            string[] components = { "Fx", "Mz" };
            foreach (string lc in F.Keys)
            {
                // Unaveraged extraction returns one row per element/node pair, in the order given.
                var rows = new NodalResultsExtractor(m, elementIds, nodeIds, lc, Beam, components, NodalResultsType.Unaveraged).getResults().getAllResults().ToList();
                Assert.Equal(elementIds.Select(i => (long)i), rows.Select(r => r.elementId));
                Assert.Equal(nodeIds.Select(i => (long)i), rows.Select(r => r.nodeId));
                // Fx is the same at every point because beam ignores the point for components 1 to
                // 3, while Mz varies with g.
                same(xyz.Select(p => beam(lc, 1, p)), rows.Select(r => r.resultPerComponent["Fx"]));
                same(xyz.Select(p => beam(lc, 6, p)), rows.Select(r => r.resultPerComponent["Mz"]));

                // Internal extraction gives one row per element, with values at the start, middle
                // and end of the element.
                var perElement = new InternalResultsExtractor(m, elementIds, lc, Beam, components, InternalResultsType.Internal).getResults().getAllResults().ToList();
                Assert.Equal(elements.Select(e => (long)e.id), perElement.Select(r => r.elementId));
                foreach (var (element, r) in elements.Zip(perElement, (e, r) => (e, r)))
                {
                    var points = new[] { 0, 0.5, 1 }.Select(u => at(element.nodes[0].xyz, element.nodes[1].xyz, u)).ToList();
                    same(points.Select(p => beam(lc, 1, p)), r.resultsPerComponent["Fx"]);
                    same(points.Select(p => beam(lc, 6, p)), r.resultsPerComponent["Mz"]);
                }
            }
        }

        [Fact]
        public void inspectionLocationResultsGiveTheResultsAtEachLocationOfEachMember()
        {
            var (_, members, link, app) = solvedModel();
            object m = link.Value.modeller;
            // features[0] is the 3 m column and features[1] the 5 m beam; the checks at the end of
            // this test depend on that order.
            var features = memberFeatures(members, app);
            // Parametric positions from each member's start: a quarter of the way along, and the
            // end.
            var location = new GHInspectionLocation(InspectionDistanceTypeLines.ParametricStart, false, new[] { 0.25, 1.0 });
            foreach (string lc in F.Keys)
            {
                var extractor = new InspectionLocationResultsExtractor(m, features.ToArray<object>(), lc, Beam, new[] { "Fx", "Mz" }, location);
                var rows = extractor.getResults().getAllResults().ToList();
                Assert.Empty(extractor.getMessages());
                // One row per member, in the order the features were given.
                Assert.Equal(features.Select(f => new FeatureKey(f.featureId, 2)), rows.Select(r => r.feature));
                foreach (var (feature, r) in features.Zip(rows, (f, r) => (f, r)))
                {
                    var points = new[] { 0.25, 1.0 }.Select(u => feature.curve.at(u)).ToList();
                    same(points.Select(p => beam(lc, 1, p)), r.resultsPerComponent["Fx"]);
                    same(points.Select(p => beam(lc, 6, p)), r.resultsPerComponent["Mz"]);
                }
                // The extraction leaves no inspection location attribute in the database.
                Assert.DoesNotContain(app.database.allAttributes, a => a.type == "Inspection location");
            }
            // actual distances from the end: 1 m fits on both members, 4 m only on the 5 m beam
            location = new GHInspectionLocation(InspectionDistanceTypeLines.ActualEnd, false, new[] { 1.0, 4.0 });
            var fromEnd = new InspectionLocationResultsExtractor(m, features.ToArray<object>(), "Dead", Beam, new[] { "Mz" }, location);
            var mz = fromEnd.getResults().getAllResults().Select(r => r.resultsPerComponent["Mz"]).ToList();
            // 1 m from the end of the 3 m column is t = 2/3, the point (0, 0, 2), so Mz = -10000 *
            // 3 = -30000.
            Assert.Equal(beam("Dead", 6, features[0].curve.at(1 - 1 / 3.0)), mz[0][0], 6);
            // 4 m does not fit on the column: its slot holds NaN, and getMessages reports it with
            // parameter index 1 and value 4.
            Assert.True(double.IsNaN(mz[0][1]));
            // On the beam, t = 0.8 and t = 0.2 give (4, 0, 3) and (1, 0, 3), so Mz is -80000 and
            // -50000.
            same(new[] { 1 - 1 / 5.0, 1 - 4 / 5.0 }.Select(t => beam("Dead", 6, features[1].curve.at(t))), mz[1]);
            Assert.Equal(new[] { $"Parameter 1 (4) of inspection location definition failed to map to member Line {features[0].featureId}" }, fromEnd.getMessages().Select(m => m.Item2));
            // the table keeps the exponent of a distance near the start (1.5E-5, not 1.5E-0)
            location = new GHInspectionLocation(InspectionDistanceTypeLines.ActualStart, false, new[] { 0.000015 });
            Assert.Contains(" 1.5E-5 ", new InspectionLocationResultsExtractor(m, features.ToArray<object>(), "Dead", Beam, new[] { "Mz" }, location).getResults().getTabularResults());
            // a member given twice fails the extraction with a message, not the results up to it as a success
            var twice = new InspectionLocationResultsExtractor(m, features.Concat(features).ToArray<object>(), "Dead", Beam, new[] { "Mz" }, location);
            // A duplicated member makes getResults return null, with a single error message.
            Assert.Null(twice.getResults());
            Assert.StartsWith("Error extracting inspection location results", twice.getMessages().Single().Item2);
        }

        [Fact]
        public void meshResultsExtractorsGiveTheResultsOfNodesAndElementsByIdAndTheHelperListsEntities()
        {
            var (_, _, link, app) = solvedModel();
            object m = link.Value.modeller;
            var mesh = app.database.currentMesh;
            // Base, mid-column, mid-beam and tip nodes. Single() requires each coordinate to match
            // exactly one mesh node.
            var nodes = new[] { (0.0, 0.0), (0, 1.5), (2.5, 3), (5, 3) }.Select(p => mesh.nodes.Single(n => n.xyz[0] == p.Item1 && n.xyz[1] == 0 && n.xyz[2] == p.Item2)).ToList();
            // Elements that touch the tip (x = 5) or the base (z = 0).
            var elements = mesh.elements.Where(e => e.nodes.Any(n => n.xyz[0] == 5 || n.xyz[2] == 0)).ToList();
            foreach (string lc in F.Keys)
            {
                // No element ids: averaged nodal results are keyed by node alone and come back in
                // node order.
                var rows = new NodalResultsExtractor(m, new int[0], nodes.Select(n => n.id).ToArray(), lc, "Displacement", new[] { "DX", "DZ" }, NodalResultsType.Averaged).getResults().getAllResults().ToList();
                Assert.Equal(nodes.Select(n => (long)n.id), rows.Select(r => r.nodeId));
                // the base node is supported
                same(nodes.Select(n => n.xyz[2] == 0 ? 0 : 0.001 * g(n.xyz) * F[lc][0]), rows.Select(r => r.resultPerComponent["DX"]));
                // At the tip in Dead, DZ = 0.001 * 9 * -10000 = -90.
                same(nodes.Select(n => n.xyz[2] == 0 ? 0 : 0.001 * g(n.xyz) * F[lc][2]), rows.Select(r => r.resultPerComponent["DZ"]));

                var perElement = new InternalResultsExtractor(m, elements.Select(e => e.id).ToArray(), lc, Beam, new[] { "Mx" }, InternalResultsType.Gauss).getResults().getAllResults().ToList();
                Assert.Equal(elements.Select(e => (long)e.id), perElement.Select(r => r.elementId));
                foreach (var (element, r) in elements.Zip(perElement, (e, r) => (e, r)))
                {
                    // Two Gauss points per element, at t = 0.5 ∓ 0.5/√3 ≈ 0.211 and 0.789 along
                    // it. Mx uses the x force, so it is 0 in Dead.
                    same(new[] { 0.5 - 0.5 / Math.Sqrt(3), 0.5 + 0.5 / Math.Sqrt(3) }.Select(t => beam(lc, 4, at(element.nodes[0].xyz, element.nodes[1].xyz, t))), r.resultsPerComponent["Mx"]);
                }
            }
            // The cache looks up the coordinates of the given node ids and keeps them in input
            // order.
            var cache = MeshResultsInfoCache.createFromNodes(nodes.Select(n => (long)n.id).ToList(), m);
            Assert.Equal(nodes.Select(n => new Point3d(n.xyz[0], n.xyz[1], n.xyz[2])), cache.nodeCoordinates);
            // "Show components" opens the ResultsHelper window on the live model
            ResultsHelper.show(m);
            var form = Application.OpenForms.OfType<ResultsHelper>().Single();
            try
            {
                var loadcases = form.Controls.OfType<TreeView>().Single(t => t.Name == "treeLoadcases");
                var components = form.Controls.OfType<TreeView>().Single(t => t.Name == "treeComponents");
                // The loadcases appear under the first root node as "id:name".
                Assert.Equal(new[] { "1:Dead", "2:Live" }, loadcases.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                // Selecting Live fills the components tree with the entities that have results in
                // it.
                loadcases.SelectedNode = loadcases.Nodes[0].Nodes[1];
                Assert.Equal(new[] { "Displacement", "Reaction", Beam }, components.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "Fx", "Fy", "Fz", "Mx", "My", "Mz" }, components.Nodes[2].Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
            finally
            {
                // The window is closed even when an assertion fails, so no form stays open for
                // later tests.
                form.Close();
            }
            Assert.False(ResultsHelper.isShowing);
        }

        [Fact]
        public void extractorsReportAmbiguousLoadcasesForeignIdsAndClosedResults()
        {
            var (_, _, link, app) = solvedModel();
            dynamic modeller = link.Value.modeller;
            // The first and last elements of the mesh give a valid element id and node ids for the
            // mixed lists below.
            var first = app.database.currentMesh.elements.First();
            var last = app.database.currentMesh.elements.Last();
            // a loadcase id is not its full name
            Assert.Equal(new[] { "Ambiguous name 2 given for loadcase. Please use the full loadcase name as seen in LORVILOR e.g. Envelope 1 (Max)." },
                messages(new NodalResultsExtractor(modeller, new int[0], new[] { first.nodes[0].id }, "2", "Displacement", new[] { "DX" }, NodalResultsType.Averaged)));
            // an element that is not there, and a node its element does not own, are skipped with a warning
            var nodal = new NodalResultsExtractor(modeller, new[] { 999, first.id, first.id }, new[] { first.nodes[0].id, last.nodes[1].id, first.nodes[1].id }, "Live", Beam, new[] { "Mz" }, NodalResultsType.Unaveraged);
            Assert.Equal(new[] { "Element 999 was not found in the model.", $"Element {first.id} does not own node {last.nodes[1].id}." }, messages(nodal));
            // Of the three pairs, only the first element with its own second node yields a row.
            var row = nodal.getResults().getAllResults().Single();
            // Live Mz at that node is -4000 times g at its coordinates.
            Assert.Equal((first.id, first.nodes[1].id, beam("Live", 6, first.nodes[1].xyz)), ((int)row.elementId, (int)row.nodeId, row.resultPerComponent["Mz"]));
            // an entity of another element kind gives no results; neither does a model whose results are closed
            Assert.Equal(new[] { "Specified elements and entity/component/location configuration yielded no results." },
                messages(new InternalResultsExtractor(modeller, new[] { first.id }, "Live", "Stress", new[] { "SXX" }, InternalResultsType.Gauss)));
            // Closes the results on the live model, so the next extraction has nothing to read.
            modeller.db().closeAllResults();
            Assert.Equal(new[] { "Could not get Displacement results for the specified elements/nodes in loadcase Live" },
                messages(new NodalResultsExtractor(modeller, new int[0], new[] { first.nodes[0].id }, "Live", "Displacement", new[] { "DX" }, NodalResultsType.Averaged)));
        }

        // A 5 x 4 slab with no line members: a line load (1000 N/m down, loadcase "L") on its edge y = 4 and a line support
        // on its edge x = 0 go to line members made on these edges, drawn along them, written as the slab's edge lines.
        [Fact]
        public void lineLoadAndSupportOnASlabEdgeActOnTheEdgeLine()
        {
            var doc = Host.newDocument();
            // This place only sets input 0.
            T place<T>(params object[] first) where T : IGH_Component
            {
                var c = Host.place<T>(doc);
                Host.input<Param_GenericObject>(doc, c, 0, first);
                return c;
            }
            var model = Host.place<ModelComponent>(doc);
            // A 5 x 4 flat slab in the z = 0 plane.
            Host.wire(place<SurfaceMemberComponent>(Brep.CreateFromCornerPoints(new Point3d(0, 0, 0), new Point3d(5, 0, 0), new Point3d(5, 4, 0), new Point3d(0, 4, 0), 0.001)), 0, model, 0);
            var loadcase = place<LoadcaseComponent>("L");
            Host.wire(loadcase, 0, place<AnalysisComponent>("Static"), 1);
            // The analysis was placed inline in the line before and is found again here to wire it
            // into the model.
            Host.wire(doc.Objects.OfType<AnalysisComponent>().Single(), 0, model, 1);
            var load = place<AssignLoadLineComponent>(new LineCurve(new Point3d(5, 4, 0), new Point3d(0, 4, 0)));
            var w = place<LoadComponent>("W");
            Host.input<Param_Vector>(doc, w, 1, new Vector3d(0, 0, -1000));
            Host.wire(w, 0, load, 1);
            Host.wire(loadcase, 0, load, 2);
            var support = place<AssignSupportLineComponent>(new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 4, 0)));
            Host.wire(place<SupportComponent>("Fixed"), 0, support, 1);
            // Ticks every checkbox control of the support component.
            doc.Objects.OfType<SupportComponent>().Single().attributes.layoutControl.allControls().OfType<CustomCheckboxControl>().ToList().ForEach(x => x.value = true);
            Host.wire(load, 0, model, 2);
            Host.wire(support, 0, model, 2);
            var preview = Host.place<ModelPreviewComponent>(doc);
            Host.wire(model, 0, preview, 0);
            // Solves the whole document so the Model and preview components have data before
            // drawing.
            doc.NewSolution(true);
            Assert.Empty(allMessages(model));

            var pipeline = new Rhino.Display.DisplayPipeline();
            // Drawing the preview records each primitive in the pipeline. Arrow heads are grouped
            // by colour ARGB, keeping each arrow's end point.
            doc.DrawViewportWires(new GH_PreviewArgs(doc, pipeline, new Rhino.Display.RhinoViewport()));
            var tips = pipeline.Records.Where(r => r.Kind == "ArrowHead").ToLookup(r => r.Color.ToArgb(), r => ((Line)r.Geometry).To);
            var loadTips = tips[System.Drawing.Color.Cyan.ToArgb()];
            var supportTips = tips[System.Drawing.Color.DarkGreen.ToArgb()];
            // Some load arrows lie strictly inside the edge y = 4, and all of them lie on y = 4, z
            // = 0.
            Assert.Contains(loadTips, p => p.X > 0 && p.X < 5);
            Assert.All(loadTips, p => Assert.Equal((4.0, 0.0), (p.Y, p.Z)));
            // Some support arrows lie strictly inside the edge x = 0.
            Assert.Contains(supportTips, p => p.X == 0 && p.Z == 0 && p.Y > 0 && p.Y < 4);

            // one LINE statement per edge, the loop's own; the load and the support are assigned to such a line
            var (app, script) = solve(model);
            // Splits the script on CRLF; the second token of a LINE statement is the line's name.
            string[] statements = script.Split(new[] { "\r\n" }, StringSplitOptions.None);
            var lines = statements.Where(l => l.StartsWith("LINE ")).Select(l => l.Split(' ')[1]).ToList();
            Assert.Equal(4, lines.Count);
            // Some LOOP statement names all four lines.
            Assert.Contains(statements, l => l.StartsWith("LOOP ") && lines.All(l.Split(' ').Contains));
            foreach (string a in new[] { "Loading", "Structural support" })
            {
                // The third token after the attribute and its quoted name is the line it is
                // assigned to; it must be one of the four.
                Assert.Contains(Regex.Match(script, $"ASSIGN \"{a}\" \"[^\"]*\" (\\S+)").Groups[1].Value, lines);
            }
            // after solving: F(L) = W x 5 m, its reaction shared by the support edge's nodes
            var db = app.database;
            // 1000 N/m over the 5 m edge gives 5000 N down.
            same(new[] { 0, 0, -5000.0 }, db.allLoadsets.Single().appliedLoad);
            var edge = db.currentMesh.nodesOf(db.allAttributes.Single(a => a.type == "Structural support").assignedTo.Single().feature);
            // The support edge has nodes at y = 0, 1, 2, 3 and 4.
            Assert.Equal(new[] { (0.0, 0.0), (0, 1), (0, 2), (0, 3), (0, 4) }, edge.Select(n => (n.xyz[0], n.xyz[1])).OrderBy(p => p.Item2));
            object m = ModellerInstanceManager.getAllRunningModellerInstances().Single().modeller;
            var nodes = db.currentMesh.nodes;
            var reactions = new NodalResultsExtractor(m, new int[0], nodes.Select(n => n.id).ToArray(), "L", "Reaction", new[] { "FZ" }, NodalResultsType.Averaged).getResults().getAllResults();
            // Each of the 5 edge nodes carries FZ = 1000 and every other node 0; together they
            // balance the 5000 N load.
            same(nodes.Select(n => edge.Contains(n) ? 1000 : 0.0), reactions.Select(r => r.resultPerComponent["FZ"]));
        }

        class Tolerance : IEqualityComparer<double>
        {
            /// <summary>
            /// Relative tolerance of 1e-9 of |a|, and never tighter than 1e-9 absolute. For a =
            /// -90000, a difference up to 9e-5 passes.
            /// </summary>
            public bool Equals(double a, double b) => Math.Abs(a - b) <= 1e-9 * Math.Max(1, Math.Abs(a));
            /// <summary>
            /// A constant hash means hashing can never separate values that Equals accepts.
            /// </summary>
            public int GetHashCode(double x) => 0;
        }
    }
}
