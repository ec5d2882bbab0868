using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BIMExport.LPIWrite;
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
    // the top of stubs/Modeller/Solver.cs. Loads: Dead F = (0, 0, -10000), Live F = (2000, 0, -4000) at (5, 0, 3).
    public class ResultsTests : IDisposable
    {
        static readonly Dictionary<string, double[]> F = new Dictionary<string, double[]> { ["Dead"] = new[] { 0, 0, -10000.0 }, ["Live"] = new[] { 2000, 0, -4000.0 } };

        public void Dispose()
        {
            Modeller.Instances.closeAll();
        }

        static double g(double[] p) => 1 + Math.Abs(p[0]) + Math.Abs(p[1]) + Math.Abs(p[2]);
        static double beam(string lc, int c, double[] p) => c <= 3 ? F[lc][c - 1] : F[lc][c - 4] * g(p);
        static double[] at(double[] a, double[] b, double t) => new[] { a[0] + (b[0] - a[0]) * t, a[1] + (b[1] - a[1]) * t, a[2] + (b[2] - a[2]) * t };

        // Column (0,0,0)-(0,0,3) and beam (0,0,3)-(5,0,3) of one Line member component, point members at the base
        // (supported) and the tip (loaded), two eigen loadcases; written by LPIWriter, started in a stand-in Modeller,
        // solved as the Solve component does, linked as the Link component's output.
        static (GH_Document doc, IGH_Component members, LinkedLorvilorInstanceGoo link, Modeller.Application app) solvedModel()
        {
            var doc = Host.newDocument();
            var material = Host.place<IsotropicMaterialComponent>(doc);
            Host.input<Param_String>(doc, material, 0, "Steel");
            Host.input<Param_Number>(doc, material, 1, 210e9);
            Host.input<Param_Number>(doc, material, 2, 0.3);
            Host.input<Param_Number>(doc, material, 3, 7850.0);
            var section = Host.place<LibrarySectionComponent>(doc);
            var members = Host.place<LineMemberComponent>(doc);
            Host.input<Param_Curve>(doc, members, 0, new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 0, 3)), new LineCurve(new Point3d(0, 0, 3), new Point3d(5, 0, 3)));
            Host.wire(material, 0, members, 1);
            Host.wire(section, 0, members, 2);
            var points = Host.place<PointMemberComponent>(doc);
            Host.input<Param_Point>(doc, points, 0, new Point3d(0, 0, 0), new Point3d(5, 0, 3));
            var support = Host.place<SupportComponent>(doc);
            var assignSupport = Host.place<AssignSupportPointComponent>(doc);
            Host.input<Param_Point>(doc, assignSupport, 0, new Point3d(0, 0, 0));
            Host.wire(support, 0, assignSupport, 1);
            var analysis = Host.place<AnalysisComponent>(doc);
            Host.input<Param_String>(doc, analysis, 0, "Static");
            var modal = Host.place<AnalysisComponent>(doc);
            Host.input<Param_String>(doc, modal, 0, "Modal");
            var utility = Host.place<BeamShellSliceResultantsComponent>(doc);
            Host.input<Param_String>(doc, utility, 0, "Slice 1");
            Host.input<Param_Curve>(doc, utility, 1, new LineCurve(new Point3d(0, 0, 3), new Point3d(5, 0, 3)));
            Host.input<Param_String>(doc, utility, 2, "2.5");
            var model = Host.place<ModelComponent>(doc);
            Host.wire(members, 0, model, 0);
            Host.wire(points, 0, model, 0);
            Host.wire(analysis, 0, model, 1);
            Host.wire(modal, 0, model, 1);
            Host.wire(assignSupport, 0, model, 2);
            Host.wire(utility, 0, model, 3);
            foreach (string name in F.Keys)
            {
                var loadcase = Host.place<LoadcaseComponent>(doc);
                Host.input<Param_String>(doc, loadcase, 0, name);
                var load = Host.place<LoadComponent>(doc);
                Host.input<Param_String>(doc, load, 0, name + " load");
                Host.input<Param_Vector>(doc, load, 1, new Vector3d(F[name][0], F[name][1], F[name][2]));
                var assignLoad = Host.place<AssignLoadPointComponent>(doc);
                Host.input<Param_Point>(doc, assignLoad, 0, new Point3d(5, 0, 3));
                Host.wire(load, 0, assignLoad, 1);
                Host.wire(loadcase, 0, assignLoad, 2);
                Host.wire(loadcase, 0, analysis, 1);
                Host.wire(assignLoad, 0, model, 2);
            }
            foreach (var (name, modes) in new[] { ("Modes A", 3), ("Modes B", 2) })
            {
                var loadcase = Host.place<LoadcaseComponent>(doc);
                Host.input<Param_String>(doc, loadcase, 0, name);
                Host.input<Param_String>(doc, loadcase, 2, "eigenvalue control: type=frequency, modes=" + modes);
                Host.wire(loadcase, 0, modal, 1);
            }
            ((CustomDropdownListControl)((LorvilorComponent)utility).attributes.layoutControl.findControl("cboSliceSpacing")).selectedIndex = 0; // Constant (solves)
            Assert.Empty(allMessages(model));
            var data = Host.values<LPIModelDataEx>(model, 0).Single().lpiModelData;
            string lvb = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".lvb");
            var writer = new LPIWriter(LPIWriterSettings.getDefaultNewModelSettings(Path.ChangeExtension(lvb, ".mdl")));
            Assert.True(writer.writeLPIToFile(writer.getLPIForModel(data), lvb));
            var app = Modeller.Instances.start(lvb);
            dynamic db = ((dynamic)app).db();
            db.setMeshLock(false);
            db.updateMesh();
            foreach (dynamic a in (object[])db.getAnalyses())
            {
                Assert.Equal(0, (int)a.solve(true));
            }
            db.openAllResults(false);
            return (doc, members, new LinkedLorvilorInstanceGoo(ModellerInstanceManager.getAllRunningModellerInstances().Single()), app);
        }

        // The line features of the members' auto group, as Member results finds them.
        static List<Modeller.Feature> memberFeatures(IGH_Component members, Modeller.Application app)
        {
            string group = GHToLpiModelDataConverter.getAutoGroupName(members.InstanceGuid);
            return app.database.allGroups.Single(x => x.name == group).features.ToList();
        }

        static void setInput(IGH_Param param, params object[] values)
        {
            ((dynamic)param).SetPersistentData(values);
            param.ExpireSolution(true);
        }

        static List<string> allMessages(IGH_ActiveObject c) => Host.messages(c, GH_RuntimeMessageLevel.Error).Concat(Host.messages(c, GH_RuntimeMessageLevel.Warning)).ToList();

        [Fact]
        public void eigenvalueResultsGiveEveryModeOfTheEigenLoadcase()
        {
            var (doc, _, link, _) = solvedModel();
            var eigen = Host.place<EigenvalueResultsComponent>(doc);
            var linked = Host.input<Param_GenericObject>(doc, eigen, 0, link);
            var loadcase = Host.input<Param_String>(doc, eigen, 1, "Modes A");
            doc.NewSolution(false);
            foreach (var (name, modes) in new[] { ("Modes A", 3), ("Modes B", 2) })
            {
                setInput(loadcase, name);
                // all elements: 3 m column + 5 m beam, so NATFRQ of mode m = 10 m / (1 + 8)
                var f = Enumerable.Range(1, modes).Select(m => 10.0 * m / 9).ToList();
                Assert.Equal(modes, Host.values<int>(eigen, 0).Single());
                Assert.Equal(f.Select(x => Math.Pow(2 * Math.PI * x, 2)), Host.values<double>(eigen, 1), new Tolerance());
                Assert.Equal(f, Host.values<double>(eigen, 2), new Tolerance());
                Assert.Equal(f.Select(x => 1 / x), Host.values<double>(eigen, 3), new Tolerance());
                var participation = Enumerable.Range(1, modes).SelectMany(m => new[] { 1.0 / m, 1.0 / (2 * m), 1.0 / (3 * m) }).ToList();
                Assert.Equal(participation, Host.values<double>(eigen, 4), new Tolerance());
                Assert.Equal(participation.Select(p => p * p), Host.values<double>(eigen, 5), new Tolerance());
                var sums = Enumerable.Range(1, modes).SelectMany(m => Enumerable.Range(1, 3).Select(d => Enumerable.Range(1, m).Sum(j => Math.Pow(1.0 / (j * d), 2)))).ToList();
                Assert.Equal(sums, Host.values<double>(eigen, 6), new Tolerance());
                Assert.Equal(Enumerable.Range(1, modes).Select(m => "{" + m + "}"), eigen.Params.Output[4].VolatileData.Paths.Select(p => p.ToString()));
            }
            setInput(loadcase, "Dead");
            Assert.Equal(new[] { "Loadcase Dead does not have eigenvalue controls." }, Host.messages(eigen, GH_RuntimeMessageLevel.Warning));
            Assert.Equal(new[] { "Failed to extract eigenvalue results." }, Host.messages(eigen));
            setInput(loadcase, "Nope");
            Assert.Equal(new[] { "Loadcase Nope does not exist in the model." }, Host.messages(eigen, GH_RuntimeMessageLevel.Warning));
            setInput(linked, (object)null);
            Assert.Equal(new[] { "Linked model is invalid." }, Host.messages(eigen, GH_RuntimeMessageLevel.Warning));
            Assert.Empty(Host.output(eigen, 0));
        }

        [Fact]
        public void beamShellSliceResultsGiveTheTickedResultantsAtEachSlice()
        {
            var (doc, _, link, _) = solvedModel();
            var slice = Host.place<BeamShellSliceResultsComponent>(doc);
            var linked = Host.input<Param_GenericObject>(doc, slice, 0, link);
            Host.wire(doc.Objects.OfType<BeamShellSliceResultantsComponent>().Single(), 0, slice, 1);
            var loadcase = Host.input<Param_String>(doc, slice, 2, "Dead");
            var layout = ((LorvilorComponent)slice).attributes.layoutControl;
            ((CustomCheckboxControl)layout.findControl("chkFx")).value = true;
            ((CustomCheckboxControl)layout.findControl("chkMz")).value = true;
            // constant spacing 2.5 along the 5 m beam: slices at t = 0, 0.5, 1
            var points = new[] { 0, 0.5, 1 }.Select(t => new[] { 5 * t, 0, 3 }).ToList();
            foreach (string lc in F.Keys)
            {
                setInput(loadcase, lc);
                Assert.Empty(allMessages(slice));
                Assert.Equal(new[] { "Slice 1", "Slice 1" }, Host.values<string>(slice, 0));
                Assert.Equal(new[] { 0, 2.5, 5, 0, 2.5, 5 }, Host.values<double>(slice, 1), new Tolerance());
                Assert.All(Host.values<string>(slice, 2), name => Assert.EndsWith(":" + lc, name));
                Assert.Equal(new[] { "Fx", "Mz" }, Host.values<string>(slice, 3));
                Assert.Equal(points.Select(p => beam(lc, 1, p)).Concat(points.Select(p => beam(lc, 6, p))), Host.values<double>(slice, 4), new Tolerance());
                Assert.Equal(new[] { "{0;0}", "{1;0}" }, slice.Params.Output[4].VolatileData.Paths.Select(p => p.ToString()));
            }
            setInput(loadcase, "Nope");
            Assert.Equal(new[] { "Loadcase Nope was not found in the model." }, Host.messages(slice));
            Assert.Empty(Host.output(slice, 4));
            setInput(linked, (object)null);
            Assert.Equal(new[] { "Linked model is invalid." }, Host.messages(slice));
        }

        [Fact]
        public void memberResultsExtractorsGiveTheResultsOfEachMemberElement()
        {
            var (_, members, link, app) = solvedModel();
            var mesh = app.database.currentMesh;
            var elements = memberFeatures(members, app).SelectMany(f => mesh.elementsOf(f)).ToList();
            Assert.Equal(8, elements.Count);
            // element/node pairs as Member results gathers them from the members' group: each element once per node
            int[] elementIds = elements.SelectMany(e => e.nodes.Select(n => e.id)).ToArray();
            int[] nodeIds = elements.SelectMany(e => e.nodes.Select(n => n.id)).ToArray();
            string[] components = { "Fx", "Mz" };
            foreach (string lc in F.Keys)
            {
                var nodal = new NodalResultsExtractor(link.Value.modeller, elementIds, nodeIds, lc, "Force/Moment - Thick 3D Beam", components, NodalResultsType.Unaveraged);
                var rows = nodal.getResults().getAllResults().ToList();
                Assert.Equal(elementIds.Select(i => (long)i), rows.Select(r => r.elementId));
                Assert.Equal(nodeIds.Select(i => (long)i), rows.Select(r => r.nodeId));
                var xyz = elements.SelectMany(e => e.nodes.Select(n => n.xyz)).ToList();
                Assert.Equal(xyz.Select(p => beam(lc, 1, p)), rows.Select(r => r.resultPerComponent["Fx"]), new Tolerance());
                Assert.Equal(xyz.Select(p => beam(lc, 6, p)), rows.Select(r => r.resultPerComponent["Mz"]), new Tolerance());
                var trees = (e: new Grasshopper.DataTree<long>(), n: new Grasshopper.DataTree<long>(), lcs: new Grasshopper.DataTree<string>(), c: new Grasshopper.DataTree<string>(), v: new Grasshopper.DataTree<double>());
                ResultsComponentOutput.fillNodalResultsComponentOutputs(rows, components, 0, ref trees.e, ref trees.n, ref trees.lcs, ref trees.c, ref trees.v);
                Assert.Equal(rows[3].resultPerComponent["Mz"], trees.v.Branch(new Grasshopper.Kernel.Data.GH_Path(3, 1, 0)).Single());

                var internalPoints = new InternalResultsExtractor(link.Value.modeller, elementIds, lc, "Force/Moment - Thick 3D Beam", components, InternalResultsType.Internal);
                var perElement = internalPoints.getResults().getAllResults().ToList();
                Assert.Equal(elements.Select(e => (long)e.id), perElement.Select(r => r.elementId));
                foreach (var (element, r) in elements.Zip(perElement, (e, r) => (e, r)))
                {
                    var ends = element.nodes.Select(n => n.xyz).ToArray();
                    var at3 = new[] { 0, 0.5, 1 }.Select(t => at(ends[0], ends[1], t)).ToList();
                    Assert.Equal(at3.Select(p => beam(lc, 1, p)), r.resultsPerComponent["Fx"], new Tolerance());
                    Assert.Equal(at3.Select(p => beam(lc, 6, p)), r.resultsPerComponent["Mz"], new Tolerance());
                }
            }
            var unknown = new InternalResultsExtractor(link.Value.modeller, elementIds, "Nope", "Force/Moment - Thick 3D Beam", components, InternalResultsType.Internal);
            Assert.Null(unknown.getResults());
            Assert.Equal(new[] { "Loadcase Nope was not found in the model." }, unknown.getMessages().Select(m => m.Item2));
        }

        [Fact]
        public void inspectionLocationResultsGiveTheResultsAtEachLocationOfEachMember()
        {
            var (_, members, link, app) = solvedModel();
            var features = memberFeatures(members, app);
            var location = new GHInspectionLocation(InspectionDistanceTypeLines.ParametricStart, false, new[] { 0.25, 1.0 });
            foreach (string lc in F.Keys)
            {
                var extractor = new InspectionLocationResultsExtractor(link.Value.modeller, features.ToArray<object>(), lc, "Force/Moment - Thick 3D Beam", new[] { "Fx", "Mz" }, location);
                var storage = extractor.getResults();
                Assert.Empty(extractor.getMessages());
                var rows = storage.getAllResults().ToList();
                Assert.Equal(features.Select(f => new FeatureKey(f.featureId, 2)), rows.Select(r => r.feature));
                foreach (var (feature, r) in features.Zip(rows, (f, r) => (f, r)))
                {
                    var points = new[] { 0.25, 1.0 }.Select(u => feature.curve.at(u)).ToList();
                    Assert.Equal(points.Select(p => beam(lc, 1, p)), r.resultsPerComponent["Fx"], new Tolerance());
                    Assert.Equal(points.Select(p => beam(lc, 6, p)), r.resultsPerComponent["Mz"], new Tolerance());
                }
                Assert.Equal(2 * 2 + 2, storage.getTabularResults().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length);
                Assert.DoesNotContain(app.database.allAttributes, a => a.type == "Inspection location");
            }
        }

        [Fact]
        public void meshResultsExtractorsGiveTheResultsOfTheNodesAndElementsById()
        {
            var (_, _, link, app) = solvedModel();
            var mesh = app.database.currentMesh;
            Modeller.Node node(double x, double z) => mesh.nodes.Single(n => n.xyz[0] == x && n.xyz[1] == 0 && n.xyz[2] == z);
            var nodes = new[] { node(0, 0), node(0, 1.5), node(2.5, 3), node(5, 3) };
            var beamElements = mesh.elements.Where(e => e.nodes.Any(n => n.xyz[0] == 5) || e.nodes.Any(n => n.xyz[2] == 0)).ToList();
            foreach (string lc in F.Keys)
            {
                var displacement = new NodalResultsExtractor(link.Value.modeller, new int[0], nodes.Select(n => n.id).ToArray(), lc, "Displacement", new[] { "DX", "DZ", "RZ" }, NodalResultsType.Averaged);
                var rows = displacement.getResults().getAllResults().ToList();
                Assert.Equal(nodes.Select(n => (long)n.id), rows.Select(r => r.nodeId));
                Assert.All(rows, r => Assert.Equal(-1, r.elementId));
                // the base node is supported
                Assert.Equal(nodes.Select(n => n.xyz[2] == 0 ? 0 : 0.001 * g(n.xyz) * F[lc][0]), rows.Select(r => r.resultPerComponent["DX"]), new Tolerance());
                Assert.Equal(nodes.Select(n => n.xyz[2] == 0 ? 0 : 0.001 * g(n.xyz) * F[lc][2]), rows.Select(r => r.resultPerComponent["DZ"]), new Tolerance());
                Assert.Equal(nodes.Select(n => n.xyz[2] == 0 ? 0 : 0.0001 * g(n.xyz) * F[lc][2]), rows.Select(r => r.resultPerComponent["RZ"]), new Tolerance());
                var reaction = new NodalResultsExtractor(link.Value.modeller, new int[0], nodes.Select(n => n.id).ToArray(), lc, "Reaction", new[] { "FZ" }, NodalResultsType.Averaged);
                Assert.Equal(nodes.Select(n => n.xyz[2] == 0 ? -F[lc][2] : 0), reaction.getResults().getAllResults().Select(r => r.resultPerComponent["FZ"]), new Tolerance());

                var gauss = new InternalResultsExtractor(link.Value.modeller, beamElements.Select(e => e.id).ToArray(), lc, "Force/Moment - Thick 3D Beam", new[] { "Mx" }, InternalResultsType.Gauss);
                var perElement = gauss.getResults().getAllResults().ToList();
                Assert.Equal(beamElements.Select(e => (long)e.id), perElement.Select(r => r.elementId));
                foreach (var (element, r) in beamElements.Zip(perElement, (e, r) => (e, r)))
                {
                    var points = new[] { 0.5 - 0.5 / Math.Sqrt(3), 0.5 + 0.5 / Math.Sqrt(3) }.Select(t => at(element.nodes[0].xyz, element.nodes[1].xyz, t));
                    Assert.Equal(points.Select(p => beam(lc, 4, p)), r.resultsPerComponent["Mx"], new Tolerance());
                }
            }
            var cache = MeshResultsInfoCache.createFromNodes(nodes.Select(n => (long)n.id).ToList(), link.Value.modeller);
            Assert.Equal(nodes.Select(n => new Point3d(n.xyz[0], n.xyz[1], n.xyz[2])), cache.nodeCoordinates);
        }

        [Fact]
        public void resultsHelperListsTheLoadcasesAndTheEntitiesOfTheLiveModel()
        {
            var (_, _, link, app) = solvedModel();
            ResultsHelper.show(link.Value.modeller);
            var form = Application.OpenForms.OfType<ResultsHelper>().Single();
            try
            {
                var loadcases = form.Controls.OfType<TreeView>().Single(t => t.Name == "treeLoadcases");
                var components = form.Controls.OfType<TreeView>().Single(t => t.Name == "treeComponents");
                Assert.Equal(new[] { "Static", "Modal" }, loadcases.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "1:Dead", "2:Live" }, loadcases.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                loadcases.SelectedNode = loadcases.Nodes[0].Nodes[1];
                Assert.Equal(new[] { "Displacement", "Reaction", "Force/Moment - Thick 3D Beam" }, components.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "Fx", "Fy", "Fz", "Mx", "My", "Mz" }, components.Nodes[2].Nodes.Cast<TreeNode>().Select(n => n.Text));
                components.ExpandAll();
                form.Refresh();
                Application.DoEvents();
                using (var bitmap = new System.Drawing.Bitmap(form.Width, form.Height))
                {
                    using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        graphics.CopyFromScreen(form.Location, System.Drawing.Point.Empty, form.Size); // the window as shown on the (virtual) screen
                    }
                    bitmap.Save("/tmp/resultshelper.png");
                }
            }
            finally
            {
                form.Close();
            }
            Assert.False(ResultsHelper.isShowing);
        }

        class Tolerance : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => Math.Abs(a - b) <= 1e-9 * Math.Max(1, Math.Abs(a));
            public int GetHashCode(double x) => 0;
        }
    }
}
