/*
 * Tests the plug-in's upgraders through Grasshopper's component server. upstream builds a small
 * definition that provides an output for each plug-in parameter type, and oldComponent emits an
 * obsolete component wired to those outputs or to new data params. upgrade then runs an upgrader,
 * and it and checkParams verify that the new component took the old one's place, signature and
 * kept wires. The theory compares the first output text before and after upgrading. The facts
 * cover the two upgraders of the Link 1002 and the hidden obsolete components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using pelrora.Components;
using pelrora.Components.Upgraders;
using Rhino.Geometry;
using Xunit;

namespace pelrora.Tests
{
    public class UpgradeTests
    {
        /// <summary>
        /// ComponentGuid that both Link 1002 upgraders start from; m_link is the UpgradeTo of the
        /// upgraders ending at the current Link.
        /// </summary>
        static readonly Guid m_link1002 = new Guid("1942adfd-e0de-4fbc-9d8f-c7b602102579");
        static readonly Guid m_link = new Guid("54b95c69-8270-49c9-bdb8-e3ef83088a88");

        // Every upgrader of the plug-in but the second one for the Link 1002 (see linkUpgradersOfTheSameOldComponent).
        public static IEnumerable<object[]> upgraders()
        {
            // Each IGH_UpgradeObject type in the plug-in assembly, given by type name and looked
            // up again among the loaded upgraders in the theory.
            return typeof(pelroraInfo).Assembly.GetTypes().Where(t => typeof(IGH_UpgradeObject).IsAssignableFrom(t) && t != typeof(Upgrade_LinkComponent_1002To2210))
                .Select(t => new object[] { t.Name });
        }

        // Each old component, wired to real inputs, solves; the host finds its upgrader, which swaps it for the new one
        // with its wires and the new strings; once its new required inputs are wired the new one gives what the old gave.
        [Theory]
        [MemberData(nameof(upgraders))]
        public void upgradeKeepsWiresAndTheNewComponentSolvesAsTheOld(string upgraderName)
        {
            var doc = Host.newDocument();
            var sources = upstream(doc);
            // Single() requires exactly one loaded upgrader with this type name.
            var upgrader = Instances.ComponentServer.Upgraders.Single(u => u.GetType().Name == upgraderName);
            var old = oldComponent(doc, upgrader.UpgradeFrom, sources);
            // The host must pick this very upgrader for its old id; this is why
            // Upgrade_LinkComponent_1002To2210 is left out of the theory cases.
            Assert.Same(upgrader, Instances.ComponentServer.FindUpgrader(upgrader.UpgradeFrom));
            Assert.Equal(GH_Exposure.hidden, old.Exposure);

            // The Link 2210 and the current Link create WPF-typed delegates when they solve: they cannot run under Mono.
            doc.NewSolution(false);
            // The Link 1002 output is the model script text, which must hold the static analysis
            // statement.
            if (old is LinkComponent_OBSOLETE1002)
            {
                Assert.Contains("ANALYSIS \"Static\" OVERWRITE", Host.values<string>(old, 0).Single());
            }
            if (!(old is LinkComponent_OBSOLETE2210))
            {
                Assert.Empty(Host.messages(old));
            }
            // The first output item's text, compared with the upgraded component's after it
            // solves.
            string before = text(old);

            var upgraded = upgrade(doc, old, upgrader);
            // Upgrades to the current Link stop after the swap checks, without solving.
            if (upgrader.UpgradeTo == m_link)
            {
                return;
            }
            foreach (var input in upgraded.Params.Input.Where(p => !p.Optional && p.Sources.Count == 0))
            {
                // The source is looked up by the new input's parameter type; a type missing from
                // upstream throws, failing the test.
                input.AddSource(sources[input.GetType().Name]);
            }
            doc.NewSolution(false);
            Assert.Empty(Host.messages(upgraded));
            // An empty text would make the comparison meaningless, so the old component must give
            // some output.
            Assert.NotEqual("", before);
            Assert.Equal(before, text(upgraded));
        }

        // Two upgraders start from the Link 1002, with the same Version: the host keeps the first one loaded, the
        // direct upgrade to the current Link. The other one, called directly, gives the Link 2210, which the host
        // upgrades in turn to the current Link with the same wires.
        [Fact]
        public void linkUpgradersOfTheSameOldComponent()
        {
            Host.load();
            // Both upgraders of the Link 1002, in the order the server loaded them.
            var both = Instances.ComponentServer.Upgraders.Where(u => u.UpgradeFrom == m_link1002).ToList();
            Assert.Equal(new[] { typeof(Upgrade_LinkComponent_1002), typeof(Upgrade_LinkComponent_1002To2210) }, both.Select(u => u.GetType()));
            Assert.Equal(both[0].Version, both[1].Version);
            // With equal Versions, FindUpgrader returns the direct upgrade to the current Link.
            Assert.IsType<Upgrade_LinkComponent_1002>(Instances.ComponentServer.FindUpgrader(m_link1002));

            var doc = Host.newDocument();
            var sources = upstream(doc);
            var old = oldComponent(doc, m_link1002, sources);
            // The generic param that oldComponent wired to output 0.
            var recipient = old.Params.Output[0].Recipients.Single();
            // Called directly, bypassing FindUpgrader.
            var link2210 = (IGH_Component)both[1].Upgrade(old, doc);
            Assert.IsType<LinkComponent_OBSOLETE2210>(link2210);
            Assert.Equal(new[] { "Mdl", "Pre", "App", "Run" }, link2210.Params.Input.Select(p => p.NickName));
            Assert.Same(sources["ModelParameter"], link2210.Params.Input[0].Sources.Single());
            // The 2210 output keeps its name and its recipient.
            Assert.Equal(("Model", recipient), (link2210.Params.Output[0].Name, link2210.Params.Output[0].Recipients.Single()));

            var upgrader = Instances.ComponentServer.FindUpgrader(link2210.ComponentGuid);
            Assert.IsType<Upgrade_LinkComponent_2210>(upgrader);
            var link = upgrade(doc, link2210, upgrader);
            Assert.IsType<LinkComponent>(link);
            Assert.Same(sources["ModelParameter"], link.Params.Input[0].Sources.Single());
            // The current Link's output 0 is not carried over, so the recipient is dropped;
            // checkParams has asserted that this matches the kept rule.
            Assert.Empty(link.Params.Output[0].Recipients);
        }

        // Every obsolete component is hidden from the tabs; the Analysis 2000 warns that it ignores gravity, and the
        // Gravity 2000, which has no upgrader, only says it is obsolete.
        [Fact]
        public void obsoleteComponentsAreHiddenAndSayWhatTheyNoLongerDo()
        {
            Host.load();
            // Proxies whose type name contains _OBSOLETE; their count is asserted.
            var obsolete = Instances.ComponentServer.ObjectProxies.Where(p => p.Type.Name.Contains("_OBSOLETE")).ToList();
            Assert.Equal(16, obsolete.Count);
            Assert.All(obsolete, p => Assert.Equal(GH_Exposure.hidden, p.Exposure));

            var doc = Host.newDocument();
            var analysis = Host.place<AnalysisComponent_OBSOLETE2000>(doc);
            Host.input<Param_String>(doc, analysis, 0, "Static");
            // Analysis type on input 0 and two loadcase names on input 1.
            Host.input<Param_String>(doc, analysis, 1, "Dead", "Live");
            var gravity = Host.place<GravityComponent_OBSOLETE2000>(doc);
            Host.input<Param_Number>(doc, gravity, 0, 1.0);
            // No upgrader exists for the Gravity 2000.
            Assert.Null(Instances.ComponentServer.FindUpgrader(gravity.ComponentGuid));
            doc.NewSolution(false);
            Assert.Equal(new[] { "This component is now obsolete. Use the Gravity input parameters on the Analysis and Loadcase components." }, Host.messages(gravity));
            Assert.Empty(Host.output(gravity, 0));
            Assert.Equal(new[] { "Obsolete component does not process gravity loads. Please upgrade the component to a later version." }, Host.messages(analysis, GH_RuntimeMessageLevel.Warning));
            // The obsolete analysis output text has one line per value: its type, then each
            // loadcase name.
            var lines = Host.output(analysis, 0).Single().ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "Static", "Dead", "Live" }, lines);
        }

        // Runs the upgrade as the host does and checks the swap: the new component takes the old one's place and the
        // template's signature and strings; each old parameter of the same kind at the same place is kept with its wires.
        static IGH_Component upgrade(GH_Document doc, IGH_Component old, IGH_UpgradeObject upgrader)
        {
            // The index is recorded so the check can require the new component to sit at the same
            // position.
            var index = doc.Objects.IndexOf(old);
            var inputs = old.Params.Input.ToList();
            var outputs = old.Params.Output.ToList();
            // Input wires first, then output wires; checkParams reads the output wires after an
            // offset of inputs.Count.
            var wires = inputs.Select(p => p.Sources.ToList()).Concat(outputs.Select(p => p.Recipients.ToList())).ToList();
            var upgraded = (IGH_Component)upgrader.Upgrade(old, doc);

            // A fresh instance of the target component, giving the expected names and parameter
            // signature.
            var template = (IGH_Component)Instances.ComponentServer.EmitObject(upgrader.UpgradeTo);
            Assert.Equal(upgrader.UpgradeTo, upgraded.ComponentGuid);
            Assert.Same(upgraded, doc.Objects[index]);
            Assert.DoesNotContain(old, doc.Objects);
            Assert.Equal((template.Name, template.NickName), (upgraded.Name, upgraded.NickName));
            checkParams(template.Params.Input, upgraded.Params.Input, inputs, wires, 0, p => p.Sources);
            checkParams(template.Params.Output, upgraded.Params.Output, outputs, wires, inputs.Count, p => p.Recipients);
            return upgraded;
        }

        static void checkParams(List<IGH_Param> template, List<IGH_Param> upgraded, List<IGH_Param> old, List<List<IGH_Param>> wires, int offset, Func<IGH_Param, IList<IGH_Param>> wiresOf)
        {
            // Both parameter lists must match in type, name, nickname and optionality, in order.
            Assert.Equal(template.Select(p => (p.GetType(), p.Name, p.NickName, p.Optional)), upgraded.Select(p => (p.GetType(), p.Name, p.NickName, p.Optional)));
            for (int i = 0; i < upgraded.Count; ++i)
            {
                // A parameter is kept only if an old one exists at that index with the template's
                // type. For example, if the old component had 2 inputs and the new one has 4,
                // inputs 2 and 3 must be new and unwired.
                bool kept = i < old.Count && old[i].GetType() == template[i].GetType();
                Assert.Equal(kept, i < old.Count && upgraded[i] == old[i]);
                Assert.Equal(kept ? wires[offset + i] : new List<IGH_Param>(), wiresOf(upgraded[i]).ToList());
            }
        }

        static string text(IGH_Component component)
        {
            // Only the first non-null item across all outputs is taken, so the texts compare one
            // value.
            return string.Join(" | ", component.Params.Output.SelectMany(o => o.VolatileData.AllData(false)).Select(g => g.ToString()).Take(1));
        }

        // The old component, each input wired to a real source and each output to a recipient.
        static IGH_Component oldComponent(GH_Document doc, Guid id, Dictionary<string, IGH_Param> sources)
        {
            var old = (IGH_Component)Instances.ComponentServer.EmitObject(id);
            doc.AddObject(old, false);
            foreach (var input in old.Params.Input)
            {
                // Plug-in parameter types take their source from upstream; other types get a data
                // param, and null leaves the input unwired.
                var source = sources.TryGetValue(input.GetType().Name, out IGH_Param s) ? s : data(doc, input);
                if (source != null)
                {
                    input.AddSource(source);
                }
            }
            foreach (var output in old.Params.Output)
            {
                // A recipient per output, so the output wires can be checked after the upgrade.
                var recipient = new Param_GenericObject();
                doc.AddObject(recipient, false);
                recipient.AddSource(output);
            }
            return old;
        }

        static IGH_Param data(GH_Document doc, IGH_Param input)
        {
            var curve = new LineCurve(new Point3d(0, 0, 0), new Point3d(5, 0, 0));
            var brep = Brep.CreateFromCornerPoints(new Point3d(0, 0, 0), new Point3d(5, 0, 0), new Point3d(5, 5, 0), new Point3d(0, 5, 0), 0.01);
            // String data by nickname: LC gets Dead, Grps gets G1, Pre and App get an empty
            // string, and all others get Static.
            string name = input.NickName == "LC" ? "Dead" : input.NickName == "Grps" ? "G1" : input.NickName == "Pre" || input.NickName == "App" ? "" : "Static";
            var values = new Dictionary<string, object> { { "Param_Curve", curve }, { "Param_Brep", brep }, { "Param_Point", new Point3d(5, 0, 0) }, { "Param_Boolean", false }, { "Param_String", name } };
            // Only curve, brep, point, boolean and string inputs get data.
            if (!values.ContainsKey(input.GetType().Name))
            {
                return null;
            }
            // A new param of the input's own type holding the chosen value.
            var param = (IGH_Param)Activator.CreateInstance(input.GetType());
            ((dynamic)param).SetPersistentData(values[input.GetType().Name]);
            doc.AddObject(param, false);
            return param;
        }

        // A small definition giving each kind of plug-in data an old component takes, by parameter type.
        static Dictionary<string, IGH_Param> upstream(GH_Document doc)
        {
            // Material, sections, support, load and loadcase feed a line member, an analysis, a
            // support assignment and finally a model.
            var material = Host.place<IsotropicMaterialComponent>(doc);
            Host.input<Param_String>(doc, material, 0, "Steel");
            Host.input<Param_Number>(doc, material, 1, 210e9);
            Host.input<Param_Number>(doc, material, 2, 0.3);
            Host.input<Param_Number>(doc, material, 3, 7850.0);
            var section = Host.place<LibrarySectionComponent>(doc);
            var surfaceSection = Host.place<SurfaceSectionComponent>(doc);
            Host.input<Param_Number>(doc, surfaceSection, 1, 0.2);
            var support = Host.place<SupportComponent>(doc);
            var load = Host.place<LoadComponent>(doc);
            Host.input<Param_Vector>(doc, load, 1, new Vector3d(0, 0, -10));
            var loadcase = Host.place<LoadcaseComponent>(doc);
            Host.input<Param_String>(doc, loadcase, 0, "Dead");
            var member = Host.place<LineMemberComponent>(doc);
            Host.input<Param_Curve>(doc, member, 0, new LineCurve(new Point3d(0, 0, 0), new Point3d(5, 0, 0)));
            Host.wire(material, 0, member, 1);
            Host.wire(section, 0, member, 2);
            var analysis = Host.place<AnalysisComponent>(doc);
            Host.input<Param_String>(doc, analysis, 0, "Static");
            Host.wire(loadcase, 0, analysis, 1);
            var assignment = Host.place<AssignSupportLineComponent>(doc);
            Host.input<Param_Curve>(doc, assignment, 0, new LineCurve(new Point3d(0, 0, 0), new Point3d(5, 0, 0)));
            Host.wire(support, 0, assignment, 1);
            var model = Host.place<ModelComponent>(doc);
            Host.wire(member, 0, model, 0);
            Host.wire(analysis, 0, model, 1);
            Host.wire(assignment, 0, model, 2);
            var components = new Dictionary<string, IGH_Component>
            {
                { "MaterialParameter", material }, { "SectionParameter", section }, { "SurfaceSectionParameter", surfaceSection },
                { "SupportParameter", support }, { "LoadParameter", load }, { "LoadcaseAssignmentParameter", loadcase },
                { "LoadcaseInputParameter", loadcase }, { "MemberParameter", member }, { "AnalysisParameter", analysis },
                { "AssignmentParameter", assignment }, { "ModelParameter", model },
            };
            // Each entry is output 0 of its component, keyed by the parameter type name that an
            // old input uses; the loadcase serves two keys.
            return components.ToDictionary(c => c.Key, c => c.Value.Params.Output[0]);
        }
    }
}
