using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using pelrora.Components;
using pelrora.DataModels;
using pelrora.Goos;
using Rhino.Geometry;
using Xunit;

namespace pelrora.Tests
{
    public class ModelTests
    {
        // Two line members (column, beam) and a slab on top, with material, sections, supports, loads in two loadcases
        // and one analysis, wired into the Model component.
        static (GH_Document doc, Dictionary<string, IGH_Component> c) definition()
        {
            var doc = Host.newDocument();
            var c = new Dictionary<string, IGH_Component>();
            IGH_Component place(string name)
            {
                var component = (IGH_Component)Grasshopper.Instances.ComponentServer.ObjectProxies.First(p => p.Type.Name == name).CreateInstance();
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
            Array.ForEach(new[] { fix, pointLoad, lineLoad, areaLoad }, a => Host.wire(a, 0, model, 2));
            return (doc, c);
        }

        static T control<T>(IGH_Component component, string name) where T : class => ((LorvilorComponent)component).attributes.layoutControl.findControl(name) as T;

        static LPIModelData model(IGH_Component modelComponent) => Host.values<LPIModelDataEx>(modelComponent, 0).Single().lpiModelData;

        static IEnumerable<string> loadcases(IGH_Component analysis) => Host.values<GHAnalysis>(analysis, 0).Single().loadcases.Select(l => l.Value.name);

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

            // Nonlinear loadcases: only the first of the analysis starts afresh.
            foreach (var loadcase in doc.Objects.OfType<LoadcaseComponent>())
            {
                control<CustomControls.CustomDropdownListControl>(loadcase, "cboControls").selectedIndex = (int)LoadcaseType.Nonlinear;
            }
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

        static void mouse(Control control, string handler, Rectangle item, int dy)
        {
            var args = new MouseEventArgs(MouseButtons.Left, 1, item.X + 5, item.Y + dy, 0);
            control.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
        }

        [Fact]
        public void reorderDialogChangesAndKeepsTheAnalysisLoadcaseOrder()
        {
            var doc = Host.newDocument();
            // GhWindowMenu adds its menu from a timer's worker thread: let it finish before a dialog runs on the UI thread.
            var start = DateTime.Now;
            while (!Host.editor.MainMenu.Items.Cast<ToolStripItem>().Any(i => i.Text == "LORVILOR") && DateTime.Now - start < TimeSpan.FromSeconds(10))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            var analysis = Host.place<AnalysisComponent>(doc);
            Host.input<Param_String>(doc, analysis, 0, "Staged");
            var names = Host.input<Param_String>(doc, analysis, 1, "Dead", "Live", "Wind");
            doc.NewSolution(false);
            analysis.Attributes.ExpireLayout();
            analysis.Attributes.PerformLayout();
            var button = control<CustomControls.CustomButtonControl>(analysis, "btnReorder");
            Assert.True(button.enabled);
            string shot = "/tmp/reorder_loadcases.png";
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                var form = Application.OpenForms.OfType<UI.ReorderLoadcases>().FirstOrDefault(f => f.Visible);
                if (form == null)
                {
                    return;
                }
                timer.Stop();
                ((CheckBox)form.Controls.Find("chkCustomOrder", true).Single()).Checked = true;
                var list = (UI.ListViewEx)form.Controls.Find("lstLoadcases", true).Single();
                // Drag "Wind" onto the upper half of "Live".
                mouse(list, "OnMouseDown", list.Items[2].Bounds, list.Items[2].Bounds.Height / 2);
                mouse(list, "OnMouseMove", list.Items[1].Bounds, 2);
                mouse(list, "OnMouseUp", list.Items[1].Bounds, 2);
                form.Refresh();
                Application.DoEvents();
                using (var bitmap = new Bitmap(form.Width, form.Height))
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.CopyFromScreen(form.Location, System.Drawing.Point.Empty, form.Size);
                    bitmap.Save(shot);
                }
                ((Button)form.Controls.Find("btnOK", true).Single()).PerformClick();
            };
            timer.Start();
            var at = new PointF(button.actualBounds.X + button.actualBounds.Width / 2, button.actualBounds.Y + button.actualBounds.Height / 2);
            Host.editor.Canvas.SimulateMouseDown(at, MouseButtons.Left);
            Host.editor.Canvas.SimulateMouseUp(at, MouseButtons.Left);
            timer.Dispose();
            Assert.Equal(new[] { "Dead", "Wind", "Live" }, loadcases(analysis));

            // The custom order is kept when loadcases are added, and in the saved file.
            ((Param_String)names).SetPersistentData("Snow", "Live", "Wind", "Dead");
            names.ExpireSolution(true);
            Assert.Equal(new[] { "Dead", "Wind", "Live", "Snow" }, loadcases(analysis));
            var chunk = new GH_IO.Serialization.GH_Chunk("analysis");
            analysis.Write(chunk);
            var copy = Host.place<AnalysisComponent>(doc);
            copy.Read(chunk);
            Host.input<Param_String>(doc, copy, 0, "Copy");
            Host.input<Param_String>(doc, copy, 1, "Snow", "Dead", "Wind", "Live");
            copy.ExpireSolution(true);
            Assert.Equal(new[] { "Dead", "Wind", "Live", "Snow" }, loadcases(copy));
        }

        [Fact]
        public void analysisTakesItsCheckboxesAndRejectsRepeatedLoadcases()
        {
            var doc = Host.newDocument();
            var analysis = Host.place<AnalysisComponent>(doc);
            Host.input<Param_String>(doc, analysis, 0, "Static");
            var lcs = Host.input<Param_String>(doc, analysis, 1, "Dead" + Environment.NewLine + "Live");
            doc.NewSolution(false);
            control<CustomControls.CustomCheckboxControl>(analysis, "chkBaseAnalysis").value = true;
            control<CustomControls.CustomCheckboxControl>(analysis, "chkGravity").value = true;
            GHAnalysis result = Host.values<GHAnalysis>(analysis, 0).Single();
            Assert.Equal((true, true), (result.isBase, result.hasGravity));
            Assert.Equal(new[] { "Dead", "Live" }, result.loadcases.Select(l => l.Value.name));

            ((Param_String)lcs).SetPersistentData("Dead", "Dead");
            lcs.ExpireSolution(true);
            Assert.Equal(new[] { "Loadcase names must be unique within an analysis." }, Host.messages(analysis));
            Assert.Empty(Host.output(analysis, 0));
        }

        [Fact]
        public void previewDrawsSectionsLoadsAndSupportsOfTheActiveLoadcase()
        {
            var (doc, c) = definition();
            foreach (var fix in ((LorvilorComponent)c["SupportComponent"]).attributes.layoutControl.allControls().OfType<CustomControls.CustomCheckboxControl>())
            {
                fix.value = true;
            }
            var preview = Host.place<ModelPreviewComponent>(doc);
            Host.wire(c["ModelComponent"], 0, preview, 0);
            doc.NewSolution(false);
            List<Rhino.Display.DrawRecord> draw()
            {
                var pipeline = new Rhino.Display.DisplayPipeline();
                doc.DrawViewportWires(new GH_PreviewArgs(doc, pipeline, new Rhino.Display.RhinoViewport()));
                doc.DrawViewportMeshes(new GH_PreviewArgs(doc, pipeline, new Rhino.Display.RhinoViewport()));
                return pipeline.Records;
            }
            List<Point3d> loadTips(List<Rhino.Display.DrawRecord> records)
            {
                return records.Where(r => r.Kind == "ArrowHead" && r.Color.ToArgb() == Color.Cyan.ToArgb()).Select(r => ((Line)r.Geometry).To).ToList();
            }

            // Dead (first loadcase): the sections of the three members, the point load at the beam's tip and the support at the foot.
            var records = draw();
            Assert.Equal(3, records.Count(r => r.Kind == "BrepShaded"));
            Assert.Equal(3, records.Count(r => r.Kind == "BrepWires" && r.Geometry is Brep));
            Assert.Equal(new[] { new Point3d(5, 0, 3) }, loadTips(records));
            var support = records.Where(r => r.Color.ToArgb() == Color.DarkGreen.ToArgb()).ToList();
            Assert.Equal(6, support.Count(r => r.Kind == "ArrowHead"));
            Assert.Equal(12, support.Count);
            Assert.Equal(3, support.Count(r => r.Kind == "ArrowHead" && ((Line)r.Geometry).To == Point3d.Origin));
            Assert.Equal(3, support.Count(r => r.Kind == "Arc"));

            // Live: the line load along the beam and the area load on the slab.
            control<CustomControls.CustomDropdownListControl>(preview, "cboLoadcase").selectItem("Live");
            var tips = loadTips(draw());
            Assert.Contains(tips, p => p.Y == 0 && p.X > 0 && p.X < 5);
            Assert.Contains(tips, p => p.Y > 0 && p.Y < 4);

            control<CustomControls.CustomCheckboxControl>(preview, "chkPreviewLoads").value = false;
            control<CustomControls.CustomCheckboxControl>(preview, "chkPreviewSections").value = false;
            records = draw();
            Assert.Empty(loadTips(records));
            Assert.DoesNotContain(records, r => r.Kind.StartsWith("Brep"));
            Assert.Equal(12, records.Count(r => r.Color.ToArgb() == Color.DarkGreen.ToArgb()));
        }

        [Fact]
        public void modelGivesTheConverterAndComponentMessagesForBadInput()
        {
            var (doc, c) = definition();
            var modelComponent = c["ModelComponent"];
            // A second base analysis, and a point load where no member is.
            var other = Host.place<AnalysisComponent>(doc);
            Host.input<Param_String>(doc, other, 0, "Other");
            Host.input<Param_String>(doc, other, 1, "Extra");
            Host.wire(other, 0, modelComponent, 1);
            var stray = Host.place<AssignLoadPointComponent>(doc);
            Host.input<Param_Point>(doc, stray, 0, new Point3d(9, 9, 9));
            Host.wire(c["LoadComponent"], 0, stray, 1);
            var scope = Host.input<Param_String>(doc, stray, 2, "Dead");
            Host.wire(stray, 0, modelComponent, 2);
            doc.NewSolution(false);
            control<CustomControls.CustomCheckboxControl>(c["AnalysisComponent"], "chkBaseAnalysis").value = true;
            control<CustomControls.CustomCheckboxControl>(other, "chkBaseAnalysis").value = true;
            Assert.Equal(new[] { "Multiple analyses marked as base. Static will be treated as the base analysis.", "1 load assignment(s) could not be matched to a member and were ignored." },
                         modelComponent.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            LPIModelData m = model(modelComponent);
            Assert.Equal(("Static", 2, 2), (m.baseAnalysis, m.analyses.Count, m.pointMembers.Count));

            // A load in a loadcase that no analysis has: an error and no model.
            ((Param_String)scope).SetPersistentData("Snow");
            scope.ExpireSolution(true);
            Assert.Equal(new[] { "Loadcase Snow referenced in a load assignment does not exist in the model." }, Host.messages(modelComponent));
            Assert.Empty(Host.output(modelComponent, 0));

            // A null member.
            var empty = new Param_GenericObject();
            empty.SetPersistentData(new object[] { null });
            doc.AddObject(empty, false);
            modelComponent.Params.Input[0].AddSource(empty);
            modelComponent.ExpireSolution(true);
            Assert.Contains("At least 1 invalid member has been specified.", Host.messages(modelComponent));
        }

        [Fact]
        public void sliceUtilityJoinsTheModelAndChecksItsLocations()
        {
            var (doc, c) = definition();
            var slice = Host.place<BeamShellSliceResultantsComponent>(doc);
            Host.input<Param_String>(doc, slice, 0, "Beam slices");
            Host.input<Param_Curve>(doc, slice, 1, new LineCurve(new Point3d(0, 0, 3), new Point3d(5, 0, 3)));
            var locations = Host.input<Param_String>(doc, slice, 2, "0.25");
            Host.wire(slice, 0, c["ModelComponent"], 3);
            doc.NewSolution(false);
            LPIModelData m = model(c["ModelComponent"]);
            LPIBeamShellSliceResultants utility = m.utilities.Single();
            Assert.Equal(("Beam slices", LPIBeamShellSliceSpacing.Specific, "0.25"), (utility.name, utility.spacing, utility.sliceLocations));
            Assert.Same(m.lineMembers[1], utility.lines.Single());
            Assert.Equal(2, m.lineMembers.Count);

            ((Param_String)locations).SetPersistentData("0.25", "0.5");
            locations.ExpireSolution(true);
            Assert.Equal(new[] { "Multiple slice locations can only be defined for Parametric or Constant spacing types." }, Host.messages(slice));
            control<CustomControls.CustomDropdownListControl>(slice, "cboSliceSpacing").selectedIndex = 1;
            Assert.Equal("0.25;0.5", model(c["ModelComponent"]).utilities.Single().sliceLocations);
        }

        [Fact]
        public void inspectionLocationAddsAndRemovesItsInputsWithTheTarget()
        {
            var doc = Host.newDocument();
            var location = Host.place<InspectionLocationComponent>(doc);
            Host.input<Param_Number>(doc, location, 0, 0.0, 0.5);
            doc.NewSolution(false);
            Assert.Equal(new[] { "U" }, location.Params.Input.Select(p => p.NickName));
            Assert.Equal(new[] { 0.0, 0.5 }, Host.values<GHInspectionLocation>(location, 0).Single().distancesU);
            var target = control<CustomControls.CustomDropdownListControl>(location, "cboType");
            target.selectedIndex = 2;
            Assert.Equal(new[] { "U", "V", "W" }, location.Params.Input.Select(p => p.NickName));
            Host.input<Param_Number>(doc, location, 1, 0.5, 1.5);
            Host.input<Param_Number>(doc, location, 2, 1.0);
            location.ExpireSolution(true);
            Assert.Equal(new[] { "Parametric distances must be in the range [0,1]." }, Host.messages(location));
            target.selectedIndex = 1;
            Assert.Equal(new[] { "U", "V" }, location.Params.Input.Select(p => p.NickName));
        }
    }
}
