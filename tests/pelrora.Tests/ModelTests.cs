/*
 * Builds whole Grasshopper definitions around the Model component and checks the LPI model data it
 * produces, the preview drawing, the analysis reorder dialog, solving through a modeller instance,
 * and the messages for bad input. Most tests start from definition(), which creates components by
 * class name, wires them and returns them keyed by that name, so a test can reach in and change
 * one part. Control settings such as dropdowns and checkboxes are changed through control<T>. The
 * model is then read straight away, so each change is expected to have triggered the new solution
 * itself. Tests that switch Rhino's model units restore metres in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BIMExport.LPIModelObjects;
using BIMExport.ModellerLink;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using pelrora.Components;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Results;
using Rhino.Geometry;
using Xunit;
using static pelrora.Tests.Host;
using Checkbox = pelrora.CustomControls.CustomCheckboxControl;
using Dropdown = pelrora.CustomControls.CustomDropdownListControl;

namespace pelrora.Tests
{
    public class ModelTests
    {
        // Two line members (column, beam) and a slab on top, with material, sections, supports, loads in two loadcases
        // and one analysis, wired into the Model component.
        static (GH_Document doc, Dictionary<string, IGH_Component> c) definition()
        {
            var doc = newDocument();
            var c = new Dictionary<string, IGH_Component>();
            // Creates a component from the component server by class name and adds it to the
            // document. When values are given, they are put in a new param wired to input 0, whose
            // type follows the first value: string, point, brep, otherwise curve. Each component
            // is stored under its class name, so a second one of the same class, such as the Live
            // loadcase, replaces the earlier entry.
            IGH_Component add(string name, params object[] first)
            {
                // First throws if no proxy has that type name.
                var component = (IGH_Component)Grasshopper.Instances.ComponentServer.ObjectProxies.First(p => p.Type.Name == name).CreateInstance();
                doc.AddObject(component, false);
                if (first.Length > 0)
                {
                    var param = (IGH_Param)Activator.CreateInstance(first[0] is string ? typeof(Param_String) : first[0] is Point3d ? typeof(Param_Point) : first[0] is Brep ? typeof(Param_Brep) : typeof(Param_Curve));
                    ((dynamic)param).SetPersistentData(first);
                    doc.AddObject(param, false);
                    component.Params.Input[0].AddSource(param);
                }
                return c[name] = component;
            }
            // Input 0 of the material gets the name Steel, which the first test reads back from
            // every member.
            var material = add("IsotropicMaterialComponent", "Steel");
            input<Param_Number>(doc, material, 1, 210e9);
            input<Param_Number>(doc, material, 2, 0.3);
            input<Param_Number>(doc, material, 3, 7850.0);
            // No inputs are given to the library section. The test only checks that a start
            // section ends up on the column.
            var section = add("LibrarySectionComponent");
            var slabSection = add("SurfaceSectionComponent", "Slab");
            input<Param_Number>(doc, slabSection, 1, 0.2);
            var support = add("SupportComponent");
            var load = add("LoadComponent");
            // One downward load of 10000 along z feeds the point, line and area assignments.
            input<Param_Vector>(doc, load, 1, new Vector3d(0, 0, -10000));
            // The beam curve is kept so that the line load can be given the same curve.
            var beam = new LineCurve(new Point3d(0, 0, 3), new Point3d(5, 0, 3));
            var lines = add("LineMemberComponent", new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 0, 3)), beam);
            wire(material, 0, lines, 1);
            wire(section, 0, lines, 2);
            // The slab is 5 by 4 at z = 3 and shares its front edge with the beam.
            var slabBrep = Brep.CreateFromCornerPoints(new Point3d(0, 0, 3), new Point3d(5, 0, 3), new Point3d(5, 4, 3), new Point3d(0, 4, 3), 0.001);
            var slab = add("SurfaceMemberComponent", slabBrep);
            wire(material, 0, slab, 1);
            wire(slabSection, 0, slab, 2);
            var dead = add("LoadcaseComponent", "Dead");
            var live = add("LoadcaseComponent", "Live");
            var analysis = add("AnalysisComponent", "Static");
            // Dead is wired first, so it is the analysis' first loadcase.
            wire(dead, 0, analysis, 1);
            wire(live, 0, analysis, 1);
            // The support at the origin is the column's foot, and the point load at (5,0,3) is the
            // beam's tip; both are member end points.
            var fix = add("AssignSupportPointComponent", Point3d.Origin);
            wire(support, 0, fix, 1);
            var pointLoad = add("AssignLoadPointComponent", new Point3d(5, 0, 3));
            wire(load, 0, pointLoad, 1);
            wire(dead, 0, pointLoad, 2);
            var lineLoad = add("AssignLoadLineComponent", beam);
            wire(load, 0, lineLoad, 1);
            wire(live, 0, lineLoad, 2);
            var areaLoad = add("AssignLoadAreaComponent", slabBrep);
            wire(load, 0, areaLoad, 1);
            wire(live, 0, areaLoad, 2);
            var model = add("ModelComponent");
            wire(lines, 0, model, 0);
            wire(slab, 0, model, 0);
            wire(analysis, 0, model, 1);
            // All four assignments go into model input 2.
            Array.ForEach(new[] { fix, pointLoad, lineLoad, areaLoad }, a => wire(a, 0, model, 2));
            return (doc, c);
        }

        /// <summary>
        /// Looks up a named control in the component's custom layout. The as cast gives null when
        /// the control found is of another type.
        /// </summary>
        static T control<T>(IGH_Component component, string name) where T : class => ((LorvilorComponent)component).attributes.layoutControl.findControl(name) as T;

        /// <summary>
        /// Single fails if the model component gave no model.
        /// </summary>
        static LPIModelData model(IGH_Component modelComponent) => values<LPIModelDataEx>(modelComponent, 0).Single().lpiModelData;

        static IEnumerable<string> loadcases(IGH_Component analysis) => values<GHAnalysis>(analysis, 0).Single().loadcases.Select(l => l.Value.name);

        [Fact]
        public void modelHoldsMembersAttributesAssignmentsAndAnalyses()
        {
            var (doc, c) = definition();
            doc.NewSolution(false);
            var modelComponent = c["ModelComponent"];
            // Both the warnings and messages() must be empty.
            Assert.Empty(modelComponent.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Concat(messages(modelComponent)));
            LPIModelData m = model(modelComponent);
            Assert.Equal(("N,m,kg,s,C", LPIAnalysisCategory.MECHANICAL), (m.unitSet.LORVILORUnitSetName, m.analysisCategory));
            Assert.Equal("Static", m.analyses.Single().name);
            Assert.Equal(new[] { "Dead", "Live" }, m.analyses.Single().loadcases.Select(l => l.name));
            // Line members come in input order: the column of length 3, then the beam of length 5.
            Assert.Equal(new[] { 3.0, 5.0 }, m.lineMembers.Select(l => l.curve.length));
            Assert.All(m.lineMembers.Concat<LPIGeometricMember>(m.surfaceMembers), mb => Assert.Equal("Steel", mb.materialAssignments.Single().material.name));
            Assert.Equal(0.2, ((LPIGeometricSurface)m.surfaceMembers.Single().geometricAssignments.Single().geometric).thickness);
            Assert.NotNull(((LPIGeometricLine)m.lineMembers[0].geometricAssignments.Single().geometric).startSection);
            // The point load and the support sit at line member end points: they go to point members made there.
            LPIPointMember foot = m.pointMembers.Single(p => p.point.Z == 0);
            LPIPointMember tip = m.pointMembers.Single(p => p.point.X == 5);
            Assert.Equal(m.supports.Single(), foot.supportAssignments.Single().support);
            // Index 2 holds the z value of the load vector.
            Assert.Equal(-10000, ((LPIConcentratedPointLoad)tip.loadAssignments.Single().load).loadValues[2]);
            Assert.Equal("Dead", ((LPILoadcaseAssignmentScopeSpecific)tip.loadAssignments.Single().loadAssignmentScope).loadcaseName);
            Assert.IsType<LPIGlobalDistributedLineLoad>(m.lineMembers[1].loadAssignments.Single().load);
            Assert.IsType<LPIGlobalDistributedAreaLoad>(m.surfaceMembers.Single().loadAssignments.Single().load);
            // The column carries no load, because the line load was given only the beam curve.
            Assert.Empty(m.lineMembers[0].loadAssignments);

            // Nonlinear loadcases: only the first of the analysis starts afresh.
            foreach (var loadcase in doc.Objects.OfType<LoadcaseComponent>())
            {
                control<Dropdown>(loadcase, "cboControls").selectedIndex = (int)LoadcaseType.Nonlinear;
            }
            // Each loadcase has one control string. It is split on ',' and then '=', and the value
            // of its first pair is compared: Dead, the first, starts with 'initial', and Live
            // continues from Dead.
            Assert.Equal(new[] { "initial", "continue from previous loadcase" }, model(modelComponent).loadcases.Select(l => l.controls.Single().Split(',')[0].Split('=')[1]));
        }

        [Fact]
        public void modelResolvesWhenRhinoUnitsChangeAndFollowsItsUnitsDropdown()
        {
            var (doc, c) = definition();
            var modelComponent = c["ModelComponent"];
            doc.NewSolution(false);
            try
            {
                // The unit switch schedules a new solution, which RunScheduledSolution must run.
                Rhino.RhinoDoc.ActiveDoc.ModelUnitSystem = Rhino.UnitSystem.Millimeters;
                Assert.True(doc.RunScheduledSolution());
                // The model's units are still metric, so the model refuses and gives no output.
                Assert.Equal(new[] { "Make sure the selected length units match with Rhino's model units to proceed." }, messages(modelComponent));
                Assert.Empty(output(modelComponent, 0));
                // Choosing a millimetre unit set re-solves the model and clears the error.
                control<Dropdown>(modelComponent, "cboUnits").selectItem("N,mm,t,s,C");
                Assert.Empty(messages(modelComponent));
                Assert.Equal("mm", model(modelComponent).unitSet.lengthUnits);
                // The 'Plate bending' item maps to the BENDING category.
                control<Dropdown>(modelComponent, "cboAnalysis").selectItem("Plate bending");
                Assert.Equal(LPIAnalysisCategory.BENDING, model(modelComponent).analysisCategory);
            }
            finally
            {
                // Metres are restored even when an assertion fails, because other tests build on
                // them.
                Rhino.RhinoDoc.ActiveDoc.ModelUnitSystem = Rhino.UnitSystem.Meters;
            }
        }

        /// <summary>
        /// Calls a non-public mouse handler of a WinForms control through reflection. The press
        /// lands 5 pixels in from the item's left edge and dy down from its top.
        /// </summary>
        static void mouse(Control control, string handler, Rectangle item, int dy)
        {
            var args = new MouseEventArgs(MouseButtons.Left, 1, item.X + 5, item.Y + dy, 0);
            control.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
        }

        [Fact]
        public void reorderDialogChangesAndKeepsTheAnalysisLoadcaseOrder()
        {
            var doc = newDocument();
            // GhWindowMenu adds its menu on the UI thread once its timer sees the editor: let it finish before a dialog runs there.
            var start = DateTime.Now;
            // Waits at most 10 seconds, pumping messages with DoEvents so the UI thread can add
            // the menu. After the timeout the test goes on anyway.
            while (!editor.MainMenu.Items.Cast<ToolStripItem>().Any(i => i.Text == "LORVILOR") && DateTime.Now - start < TimeSpan.FromSeconds(10))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            var analysis = place<AnalysisComponent>(doc);
            input<Param_String>(doc, analysis, 0, "Staged");
            // Three loadcases given in the order Dead, Live, Wind.
            var names = input<Param_String>(doc, analysis, 1, "Dead", "Live", "Wind");
            doc.NewSolution(false);
            // The layout gives the reorder button its bounds on the canvas, which the click below
            // needs.
            analysis.Attributes.PerformLayout();
            var button = control<CustomControls.CustomButtonControl>(analysis, "btnReorder");
            Assert.True(button.enabled);
            // The canvas click below is expected to open the dialog and return only after the
            // dialog closes. This timer ticks every 50 ms on the same thread, finds the visible
            // dialog and drives it.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                var form = Application.OpenForms.OfType<UI.ReorderLoadcases>().FirstOrDefault(f => f.Visible);
                if (form == null)
                {
                    return;
                }
                // Stopped before acting, so a later tick cannot drive the dialog a second time.
                timer.Stop();
                ((CheckBox)form.Controls.Find("chkCustomOrder", true).Single()).Checked = true;
                var list = (UI.ListViewEx)form.Controls.Find("lstLoadcases", true).Single();
                // Drag "Wind" onto the upper half of "Live".
                mouse(list, "OnMouseDown", list.Items[2].Bounds, list.Items[2].Bounds.Height / 2);
                // Moving to 2 pixels below the top of Live, in its upper half, drops Wind before
                // Live.
                mouse(list, "OnMouseMove", list.Items[1].Bounds, 2);
                mouse(list, "OnMouseUp", list.Items[1].Bounds, 2);
                ((Button)form.Controls.Find("btnOK", true).Single()).PerformClick();
            };
            timer.Start();
            // Clicks the centre of the button's actual bounds: mouse down, then mouse up.
            var at = new PointF(button.actualBounds.X + button.actualBounds.Width / 2, button.actualBounds.Y + button.actualBounds.Height / 2);
            editor.Canvas.SimulateMouseDown(at, MouseButtons.Left);
            editor.Canvas.SimulateMouseUp(at, MouseButtons.Left);
            timer.Dispose();
            Assert.Equal(new[] { "Dead", "Wind", "Live" }, loadcases(analysis));

            // The custom order is kept when loadcases are added.
            ((Param_String)names).SetPersistentData("Snow", "Live", "Wind", "Dead");
            names.ExpireSolution(true);
            Assert.Equal(new[] { "Dead", "Wind", "Live", "Snow" }, loadcases(analysis));
            ((Param_String)names).SetPersistentData("Dead", "Dead");
            names.ExpireSolution(true);
            Assert.Equal(new[] { "Loadcase names must be unique within an analysis." }, messages(analysis));
        }

        [Fact]
        public void previewDrawsSectionsLoadsAndSupportsOfTheActiveLoadcase()
        {
            var (doc, c) = definition();
            ((LorvilorComponent)c["SupportComponent"]).attributes.layoutControl.allControls().OfType<Checkbox>().ToList().ForEach(x => x.value = true);
            var preview = place<ModelPreviewComponent>(doc);
            wire(c["ModelComponent"], 0, preview, 0);
            doc.NewSolution(false);
            // Draws wires and then meshes for the whole document into a fresh pipeline and returns
            // the recorded draw calls.
            List<Rhino.Display.DrawRecord> draw()
            {
                var pipeline = new Rhino.Display.DisplayPipeline();
                doc.DrawViewportWires(new GH_PreviewArgs(doc, pipeline, new Rhino.Display.RhinoViewport()));
                doc.DrawViewportMeshes(new GH_PreviewArgs(doc, pipeline, new Rhino.Display.RhinoViewport()));
                return pipeline.Records;
            }
            // Load arrows are the cyan ArrowHead records, and the tip is the line's To point.
            List<Point3d> loadTips(List<Rhino.Display.DrawRecord> records) => records.Where(r => r.Kind == "ArrowHead" && r.Color.ToArgb() == Color.Cyan.ToArgb()).Select(r => ((Line)r.Geometry).To).ToList();

            // Dead (first loadcase): the sections of the three members, the point load at the beam's tip and the support at the foot.
            var records = draw();
            // One shaded brep and one brep wire per member: column, beam and slab.
            Assert.Equal((3, 3), (records.Count(r => r.Kind == "BrepShaded"), records.Count(r => r.Kind == "BrepWires" && r.Geometry is Brep)));
            Assert.Equal(new[] { new Point3d(5, 0, 3) }, loadTips(records));
            var support = records.Where(r => r.Color.ToArgb() == Color.DarkGreen.ToArgb()).ToList();
            // The support is drawn in dark green as 12 records, 3 of them arcs and 3 of them arrow
            // heads ending at the origin.
            Assert.Equal((12, 3, 3), (support.Count, support.Count(r => r.Kind == "Arc"), support.Count(r => r.Kind == "ArrowHead" && ((Line)r.Geometry).To == Point3d.Origin)));

            // Live: the line load along the beam and the area load on the slab.
            control<Dropdown>(preview, "cboLoadcase").selectItem("Live");
            var tips = loadTips(draw());
            // Line load arrows end on the beam strictly between its ends, and area load arrows end
            // within the slab's width of 0 to 4.
            Assert.Contains(tips, p => p.Y == 0 && p.X > 0 && p.X < 5);
            Assert.Contains(tips, p => p.Y > 0 && p.Y < 4);

            control<Checkbox>(preview, "chkPreviewLoads").value = false;
            control<Checkbox>(preview, "chkPreviewSections").value = false;
            records = draw();
            Assert.Empty(loadTips(records));
            Assert.DoesNotContain(records, r => r.Kind.StartsWith("Brep"));
            // With loads and sections switched off, the 12 support records still remain.
            Assert.Equal(12, records.Count(r => r.Color.ToArgb() == Color.DarkGreen.ToArgb()));

            // In a millimetre model the point load and the support stay at the member nodes.
            control<Checkbox>(preview, "chkPreviewLoads").value = true;
            control<Dropdown>(preview, "cboLoadcase").selectItem("Dead");
            try
            {
                Rhino.RhinoDoc.ActiveDoc.ModelUnitSystem = Rhino.UnitSystem.Millimeters;
                doc.RunScheduledSolution();
                // With millimetre units set on the model, the preview still puts the point load at
                // (5,0,3) and the support arrows at the origin, with no scaling.
                control<Dropdown>(c["ModelComponent"], "cboUnits").selectItem("N,mm,t,s,C");
                records = draw();
                Assert.Equal(new[] { new Point3d(5, 0, 3) }, loadTips(records));
                Assert.Equal(3, records.Count(r => r.Color.ToArgb() == Color.DarkGreen.ToArgb() && r.Kind == "ArrowHead" && ((Line)r.Geometry).To == Point3d.Origin));
            }
            finally
            {
                Rhino.RhinoDoc.ActiveDoc.ModelUnitSystem = Rhino.UnitSystem.Meters;
            }
        }

        // LORVILOR's rules: what is assigned in the base analysis A1 holds in A2 too (a section assigned with no analysis
        // goes to A1); a spring support assigned to A1 (so in its first loadcase D) holds in the later loadcase L too.
        [Fact]
        public void baseAnalysisAssignmentsHoldInEveryAnalysisAndASupportInTheLaterLoadcases()
        {
            var doc = newDocument();
            var material = place<IsotropicMaterialComponent>(doc);
            object[] properties = { "Steel", 210e9, 0.3, 7850.0 };
            // Material inputs 0 to 3 are set by index through generic params, in this array's
            // order.
            for (int i = 0; i < properties.Length; i++)
            {
                input<Param_GenericObject>(doc, material, i, properties[i]);
            }
            var column = new LineCurve(Point3d.Origin, new Point3d(0, 0, 3));
            var lines = place<LineMemberComponent>(doc);
            input<Param_Curve>(doc, lines, 0, column, new LineCurve(new Point3d(0, 0, 3), new Point3d(5, 0, 3)));
            wire(material, 0, lines, 1);
            wire(place<LibrarySectionComponent>(doc), 0, lines, 2);
            var spring = place<SupportComponent>(doc);
            input<Param_Vector>(doc, spring, 1, new Vector3d(1e6, 0, 0));
            var support = place<AssignSupportLineComponent>(doc);
            // The spring support goes on the column curve and is scoped to analysis A1 through
            // input 2.
            input<Param_Curve>(doc, support, 0, column);
            wire(spring, 0, support, 1);
            input<Param_String>(doc, support, 2, "A1");
            var load = place<LoadComponent>(doc);
            input<Param_Vector>(doc, load, 1, new Vector3d(0, 0, -10000));
            var tipLoad = place<AssignLoadPointComponent>(doc);
            input<Param_Point>(doc, tipLoad, 0, new Point3d(5, 0, 3));
            wire(load, 0, tipLoad, 1);
            // The tip load is scoped to L, A1's second loadcase.
            input<Param_String>(doc, tipLoad, 2, "L");
            var modelComponent = place<ModelComponent>(doc);
            wire(lines, 0, modelComponent, 0);
            Array.ForEach(new IGH_Component[] { support, tipLoad }, a => wire(a, 0, modelComponent, 2));
            // Creates A1 with loadcases D and L, and A2 with E, each wired to model input 1.
            // ToList forces the components to be placed now rather than lazily.
            var analyses = new[] { new[] { "A1", "D", "L" }, new[] { "A2", "E" } }.Select(a =>
            {
                var analysis = place<AnalysisComponent>(doc);
                input<Param_String>(doc, analysis, 0, a[0]);
                input<Param_String>(doc, analysis, 1, a.Skip(1).ToArray());
                wire(analysis, 0, modelComponent, 1);
                return analysis;
            }).ToList();
            var preview = place<ModelPreviewComponent>(doc);
            wire(modelComponent, 0, preview, 0);
            doc.NewSolution(false);
            // Marking A1 as base re-solves the model, which then names A1 as its base analysis.
            control<Checkbox>(analyses[0], "chkBaseAnalysis").value = true;
            Assert.Equal("A1", model(modelComponent).baseAnalysis);
            (int sections, int springs) draw()
            {
                var pipeline = new Rhino.Display.DisplayPipeline();
                doc.DrawViewportMeshes(new GH_PreviewArgs(doc, pipeline, new Rhino.Display.RhinoViewport()));
                doc.DrawViewportWires(new GH_PreviewArgs(doc, pipeline, new Rhino.Display.RhinoViewport()));
                return (pipeline.Records.Count(r => r.Kind == "BrepShaded"), pipeline.Records.Count(r => r.Color.ToArgb() == Color.DarkGreen.ToArgb()));
            }
            // Two section breps and five green support records in D. The same counts in L and in
            // A2's E show that A1's assignments carry over.
            Assert.Equal((2, 5), draw()); // D
            control<Dropdown>(preview, "cboLoadcase").selectItem("L");
            Assert.Equal((2, 5), draw());
            control<Dropdown>(preview, "cboAnalysis").selectItem("A2");
            Assert.Equal((2, 5), draw()); // E

            // Solved: in L the column's nodes carry the reactions of the rule at the top of Solver.cs.
            var (app, _) = startModeller(model(modelComponent));
            try
            {
                var solve = place<SolveComponent>(doc);
                // Single fails unless exactly one modeller instance is running.
                input<Param_GenericObject>(doc, solve, 0, new LinkedLorvilorInstanceGoo(ModellerInstanceManager.getAllRunningModellerInstances().Single()));
                wire(analyses[0], 0, solve, 1);
                doc.NewSolution(false);
                Assert.Empty(messages(solve));
                // Nodes with x = 0 lie on the column.
                var nodes = app.database.currentMesh.nodes.Where(n => n.xyz[0] == 0).Select(n => n.id).ToArray();
                var rows = new NodalResultsExtractor(values<ModellerInstance>(solve, 0).Single().modeller, new int[0], nodes, "L", "Reaction", new[] { "FZ" }, NodalResultsType.Averaged).getResults().getAllResults();
                // The 10000 tip load is expected to be shared evenly, so each of the n column
                // nodes carries 10000/n. With 4 nodes that is 2500 each.
                Assert.Equal(Enumerable.Repeat(10000.0 / nodes.Length, nodes.Length), rows.Select(r => r.resultPerComponent["FZ"]));
            }
            finally
            {
                // Closes every modeller instance even after a failure, so the next solve finds a
                // single instance.
                Modeller.Instances.closeAll();
            }
        }

        [Fact]
        public void modelGivesTheConverterAndComponentMessagesForBadInput()
        {
            var (doc, c) = definition();
            var modelComponent = c["ModelComponent"];
            // A second base analysis, and a point load where no member is.
            var other = place<AnalysisComponent>(doc);
            input<Param_String>(doc, other, 0, "Other");
            input<Param_String>(doc, other, 1, "Extra");
            wire(other, 0, modelComponent, 1);
            var stray = place<AssignLoadPointComponent>(doc);
            input<Param_Point>(doc, stray, 0, new Point3d(9, 9, 9));
            wire(c["LoadComponent"], 0, stray, 1);
            var scope = input<Param_String>(doc, stray, 2, "Dead");
            wire(stray, 0, modelComponent, 2);
            doc.NewSolution(false);
            // Both analyses are marked as base, and gravity is switched on for Other only.
            control<Checkbox>(c["AnalysisComponent"], "chkBaseAnalysis").value = true;
            control<Checkbox>(other, "chkBaseAnalysis").value = true;
            control<Checkbox>(other, "chkGravity").value = true;
            Assert.Equal(new[] { "Multiple analyses marked as base. Static will be treated as the base analysis.", "1 load assignment(s) could not be matched to a member and were ignored." },
                         modelComponent.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            LPIModelData m = model(modelComponent);
            // Static is kept as base, gravity is on only for the second analysis, and the stray
            // point at (9,9,9) adds no point member. The count stays at the foot and tip.
            Assert.Equal(("Static", false, true, 2), (m.baseAnalysis, m.analyses[0].hasGravity, m.analyses[1].hasGravity, m.pointMembers.Count));

            // A load in a loadcase that no analysis has: an error and no model.
            ((Param_String)scope).SetPersistentData("Snow");
            scope.ExpireSolution(true);
            Assert.Equal(new[] { "Loadcase Snow referenced in a load assignment does not exist in the model." }, messages(modelComponent));
            Assert.Empty(output(modelComponent, 0));

            // A null member.
            input<Param_GenericObject>(doc, modelComponent, 0, (object)null);
            modelComponent.ExpireSolution(true);
            Assert.Contains("At least 1 invalid member has been specified.", messages(modelComponent));
        }

        [Fact]
        public void sliceUtilityJoinsTheModelAndChecksItsLocations()
        {
            var (doc, c) = definition();
            var slice = place<BeamShellSliceResultantsComponent>(doc);
            input<Param_String>(doc, slice, 0, "Beam slices");
            // The slice line runs from the beam's tip back to its start, yet it still maps onto
            // the beam member.
            input<Param_Curve>(doc, slice, 1, new LineCurve(new Point3d(5, 0, 3), new Point3d(0, 0, 3)));
            var locations = input<Param_String>(doc, slice, 2, "0.25");
            wire(slice, 0, c["ModelComponent"], 3);
            doc.NewSolution(false);
            LPIModelData m = model(c["ModelComponent"]);
            LPIBeamShellSliceResultants utility = m.utilities.Single();
            Assert.Equal(("Beam slices", LPIBeamShellSliceSpacing.Specific, "0.25"), (utility.name, utility.spacing, utility.sliceLocations));
            Assert.Same(m.lineMembers[1], utility.lines.Single());
            // No extra line member is made for the slice line.
            Assert.Equal(2, m.lineMembers.Count);

            ((Param_String)locations).SetPersistentData("0.25", "0.5");
            locations.ExpireSolution(true);
            Assert.Equal(new[] { "Multiple slice locations can only be defined for Parametric or Constant spacing types." }, messages(slice));
            // Spacing index 1 accepts several locations, which the model joins with ';'.
            control<Dropdown>(slice, "cboSliceSpacing").selectedIndex = 1;
            Assert.Equal("0.25;0.5", model(c["ModelComponent"]).utilities.Single().sliceLocations);
        }

        [Fact]
        public void inspectionLocationAddsAndRemovesItsInputsWithTheTarget()
        {
            var doc = newDocument();
            var location = place<InspectionLocationComponent>(doc);
            input<Param_Number>(doc, location, 0, 0.0, 0.5);
            doc.NewSolution(false);
            // At first there is only the U distance input.
            Assert.Equal(new[] { "U" }, location.Params.Input.Select(p => p.NickName));
            Assert.Equal(new[] { 0.0, 0.5 }, values<GHInspectionLocation>(location, 0).Single().distancesU);
            var target = control<Dropdown>(location, "cboType");
            // Index 2 adds V and W inputs, and index 1 later keeps U and V and removes W.
            target.selectedIndex = 2;
            Assert.Equal(new[] { "U", "V", "W" }, location.Params.Input.Select(p => p.NickName));
            // V gets 0.5 and 1.5. The value 1.5 lies outside 0..1, which raises the range error.
            input<Param_Number>(doc, location, 1, 0.5, 1.5);
            input<Param_Number>(doc, location, 2, 1.0);
            location.ExpireSolution(true);
            Assert.Equal(new[] { "Parametric distances must be in the range [0,1]." }, messages(location));
            target.selectedIndex = 1;
            Assert.Equal(new[] { "U", "V" }, location.Params.Input.Select(p => p.NickName));
        }
    }
}
