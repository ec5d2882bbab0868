using System;
using System.Collections.Generic;
using System.Linq;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using pelrora.Components;
using pelrora.DataModels;
using pelrora.Goos;
using Rhino.Geometry;
using Xunit;
using Xunit.Abstractions;

namespace pelrora.Tests
{
    public class ModelTests
    {
        readonly ITestOutputHelper m_out;

        public ModelTests(ITestOutputHelper output)
        {
            m_out = output;
        }

        // Two line members (column, beam) and a slab on top, with material, sections, supports, loads in two loadcases
        // and one analysis, wired into the Model component.
        static (GH_Document doc, Dictionary<string, IGH_Component> c) definition()
        {
            var doc = Host.newDocument();
            var c = new Dictionary<string, IGH_Component>();
            IGH_Component place(string name)
            {
                var proxy = Grasshopper.Instances.ComponentServer.ObjectProxies.First(p => p.Type.Name == name);
                var component = (IGH_Component)proxy.CreateInstance();
                doc.AddObject(component, false);
                return c[name] = component;
            }
            var material = place("IsotropicMaterialComponent");
            Host.input<Param_String>(doc, material, 0, "Steel");
            Host.input<Param_Number>(doc, material, 1, 210e9);
            Host.input<Param_Number>(doc, material, 2, 0.3);
            Host.input<Param_Number>(doc, material, 3, 7850.0);
            var section = place("LibrarySectionComponent");
            var slabSection = place("SurfaceSectionComponent");
            Host.input<Param_String>(doc, slabSection, 0, "Slab");
            Host.input<Param_Number>(doc, slabSection, 1, 0.2);
            var support = place("SupportComponent");
            var load = place("LoadComponent");
            Host.input<Param_Vector>(doc, load, 1, new Vector3d(0, 0, -10000));
            var lines = place("LineMemberComponent");
            Host.input<Param_Curve>(doc, lines, 0, new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 0, 3)), new LineCurve(new Point3d(0, 0, 3), new Point3d(5, 0, 3)));
            Host.wire(material, 0, lines, 1);
            Host.wire(section, 0, lines, 2);
            var slab = place("SurfaceMemberComponent");
            var slabBrep = Brep.CreateFromCornerPoints(new Point3d(0, 0, 3), new Point3d(5, 0, 3), new Point3d(5, 4, 3), new Point3d(0, 4, 3), 0.001);
            Host.input<Param_Brep>(doc, slab, 0, slabBrep);
            Host.wire(material, 0, slab, 1);
            Host.wire(slabSection, 0, slab, 2);
            var dead = place("LoadcaseComponent");
            Host.input<Param_String>(doc, dead, 0, "Dead");
            var live = place("LoadcaseComponent");
            Host.input<Param_String>(doc, live, 0, "Live");
            var analysis = place("AnalysisComponent");
            Host.input<Param_String>(doc, analysis, 0, "Static");
            Host.wire(dead, 0, analysis, 1);
            Host.wire(live, 0, analysis, 1);
            var fix = place("AssignSupportPointComponent");
            Host.input<Param_Point>(doc, fix, 0, new Point3d(0, 0, 0));
            Host.wire(support, 0, fix, 1);
            var pointLoad = place("AssignLoadPointComponent");
            Host.input<Param_Point>(doc, pointLoad, 0, new Point3d(5, 0, 3));
            Host.wire(load, 0, pointLoad, 1);
            Host.wire(dead, 0, pointLoad, 2);
            var lineLoad = place("AssignLoadLineComponent");
            Host.input<Param_Curve>(doc, lineLoad, 0, new LineCurve(new Point3d(0, 0, 3), new Point3d(5, 0, 3)));
            Host.wire(load, 0, lineLoad, 1);
            Host.wire(live, 0, lineLoad, 2);
            var areaLoad = place("AssignLoadAreaComponent");
            Host.input<Param_Brep>(doc, areaLoad, 0, slabBrep);
            Host.wire(load, 0, areaLoad, 1);
            Host.wire(live, 0, areaLoad, 2);
            var model = place("ModelComponent");
            Host.wire(lines, 0, model, 0);
            Host.wire(slab, 0, model, 0);
            Host.wire(analysis, 0, model, 1);
            foreach (var assignment in new[] { fix, pointLoad, lineLoad, areaLoad })
            {
                Host.wire(assignment, 0, model, 2);
            }
            return (doc, c);
        }

        static T control<T>(IGH_Component component, string name) where T : class
        {
            return ((LorvilorComponent)component).attributes.layoutControl.findControl(name) as T;
        }

        static LPIModelData model(IGH_Component modelComponent)
        {
            return Host.values<LPIModelDataEx>(modelComponent, 0).Single().lpiModelData;
        }

        [Fact]
        public void modelHoldsMembersAttributesAssignmentsAndAnalyses()
        {
            var (doc, c) = definition();
            doc.NewSolution(false);
            var modelComponent = c["ModelComponent"];
            Assert.Empty(modelComponent.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Concat(Host.messages(modelComponent)));
            LPIModelData m = model(modelComponent);
            Assert.Equal(("N,m,kg,s,C", LPIAnalysisCategory.MECHANICAL), (m.unitSet.LORVILORUnitSetName, m.analysisCategory));
            Assert.Equal("Static", m.analyses.Single().name);
            Assert.Equal(new[] { "Dead", "Live" }, m.analyses.Single().loadcases.Select(l => l.name));
            Assert.Equal(new[] { 3.0, 5.0 }, m.lineMembers.Select(l => l.curve.length));
            Assert.All(m.lineMembers.Concat<LPIGeometricMember>(m.surfaceMembers), mb => Assert.Equal("Steel", mb.materialAssignments.Single().material.name));
            Assert.Equal(0.2, ((LPIGeometricSurface)m.surfaceMembers.Single().geometricAssignments.Single().geometric).thickness);
            Assert.NotNull(((LPIGeometricLine)m.lineMembers[0].geometricAssignments.Single().geometric).startSection);
            // The point load and the support sit at line member end points: they go to point members made there.
            LPIPointMember foot = m.pointMembers.Single(p => p.point.Z == 0);
            LPIPointMember tip = m.pointMembers.Single(p => p.point.X == 5);
            Assert.Equal(m.supports.Single(), foot.supportAssignments.Single().support);
            Assert.Equal(-10000, ((LPIConcentratedPointLoad)tip.loadAssignments.Single().load).loadValues[2]);
            Assert.Equal("Dead", ((LPILoadcaseAssignmentScopeSpecific)tip.loadAssignments.Single().loadAssignmentScope).loadcaseName);
            Assert.IsType<LPIGlobalDistributedLineLoad>(m.lineMembers[1].loadAssignments.Single().load);
            Assert.IsType<LPIGlobalDistributedAreaLoad>(m.surfaceMembers.Single().loadAssignments.Single().load);
            Assert.Empty(m.lineMembers[0].loadAssignments);
        }

        [Fact]
        public void modelResolvesWhenRhinoUnitsChangeAndFollowsItsUnitsDropdown()
        {
            var (doc, c) = definition();
            var modelComponent = c["ModelComponent"];
            doc.NewSolution(false);
            try
            {
                Rhino.RhinoDoc.ActiveDoc.ModelUnitSystem = Rhino.UnitSystem.Millimeters;
                Assert.True(doc.RunScheduledSolution());
                Assert.Equal(new[] { "Make sure the selected length units match with Rhino's model units to proceed." }, Host.messages(modelComponent));
                Assert.Empty(Host.output(modelComponent, 0));
                control<CustomControls.CustomDropdownListControl>(modelComponent, "cboUnits").selectItem("N,mm,t,s,C");
                Assert.Empty(Host.messages(modelComponent));
                Assert.Equal("mm", model(modelComponent).unitSet.lengthUnits);
                control<CustomControls.CustomDropdownListControl>(modelComponent, "cboAnalysis").selectItem("Plate bending");
                Assert.Equal(LPIAnalysisCategory.BENDING, model(modelComponent).analysisCategory);
            }
            finally
            {
                Rhino.RhinoDoc.ActiveDoc.ModelUnitSystem = Rhino.UnitSystem.Meters;
            }
        }

        [Fact]
        public void probe()
        {
            var (doc, c) = definition();
            doc.NewSolution(false);
            foreach (var component in doc.Objects.OfType<IGH_Component>())
            {
                m_out.WriteLine(component.Name + ": " + string.Join("; ", component.RuntimeMessages(GH_RuntimeMessageLevel.Error).Concat(component.RuntimeMessages(GH_RuntimeMessageLevel.Warning))));
                foreach (var o in component.Params.Output)
                {
                    m_out.WriteLine("  " + o.NickName + " = " + string.Join(" | ", o.VolatileData.AllData(false).Select(x => x?.ToString() ?? "null")));
                }
            }
        }
    }
}
