using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BIMExport.Common.Enums;
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using BIMExport.LPIWrite;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using pelrora.Components;
using pelrora.CustomControls;
using pelrora.DataModels;
using pelrora.UI;
using Rhino.Geometry;
using Xunit;

namespace pelrora.Tests
{
    public class AttributeTests
    {
        private static T control<T>(IGH_Component component, string name) where T : CustomControl
        {
            return (T)((LorvilorComponent)component).attributes.layoutControl.findControl(name);
        }

        private static T single<T>(IGH_Component component)
        {
            return Host.values<T>(component, 0).Single();
        }

        // Saves the component as a .gh file does and loads the chunk into a fresh one; gives the fresh one, solved.
        private static T reload<T>(GH_Document doc, T component) where T : GH_Component
        {
            var chunk = new GH_IO.Serialization.GH_Chunk("component");
            Assert.True(component.Write(chunk));
            var copy = Host.place<T>(doc);
            Assert.True(copy.Read(chunk));
            copy.ExpireSolution(true);
            return copy;
        }

        private static void set(IGH_Param param, params object[] values)
        {
            ((dynamic)param).SetPersistentData(values);
            param.ExpireSolution(true);
        }

        [Fact]
        public void lineMeshTakesDivisionsOrLengthItsDropdownsAndReleases()
        {
            var doc = Host.newDocument();
            var mesh = Host.place<LineMeshComponent>(doc);
            var releases = Host.place<LineMeshReleasesComponent>(doc);
            Host.input<Param_String>(doc, mesh, 0, "Beams");
            var divisions = Host.input<Param_Integer>(doc, mesh, 1, 6);
            doc.NewSolution(false);
            var lineMesh = single<LPILineMesh>(mesh);
            Assert.Equal(("Beams", LineMeshType.ThickBeam, LineMeshElementOrder.LinearTwoNoded, 6, null), (lineMesh.name, lineMesh.type, lineMesh.elementOrder, lineMesh.spacing.divisions, lineMesh.startReleases));

            control<CustomDropdownListControl>(mesh, "cboType").selectedIndex = 2;
            control<CustomDropdownListControl>(mesh, "cboOrder").selectedIndex = 1;
            Assert.Equal((LineMeshType.Bar, LineMeshElementOrder.QuadraticThreeNoded), (single<LPILineMesh>(mesh).type, single<LPILineMesh>(mesh).elementOrder));
            control<CustomDropdownListControl>(mesh, "cboCategory").selectedIndex = 3;
            Assert.Equal(LineMeshType.GrillageBeam, single<LPILineMesh>(mesh).type);

            Host.wire(releases, 0, mesh, 3);
            control<CustomCheckboxControl>(releases, "chkEndthy").value = true;
            set(divisions);
            var length = Host.input<Param_Number>(doc, mesh, 2, 0.5);
            length.ExpireSolution(true);
            lineMesh = single<LPILineMesh>(mesh);
            Assert.Equal((0, 0.5, EndConditionType.RELEASED), (lineMesh.spacing.divisions, lineMesh.spacing.elementLength, lineMesh.endReleases.conditions[4]));

            set(length, -1.0);
            Assert.Equal(new[] { "Length must be a positive number or 0." }, Host.messages(mesh, GH_RuntimeMessageLevel.Warning));
            set(divisions, 3);
            Assert.Equal(new[] { "Divisions and length cannot be simultaneously defined. Please define either one." }, Host.messages(mesh, GH_RuntimeMessageLevel.Warning));
            set(length);
            set(divisions, 0);
            Assert.Equal(new[] { "Divisions must be a positive number larger than 0." }, Host.messages(mesh, GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void lineMeshReleasesFollowTheirTwelveCheckboxes()
        {
            var doc = Host.newDocument();
            var releases = Host.place<LineMeshReleasesComponent>(doc);
            doc.NewSolution(false);
            Assert.All(single<GHLineMeshReleases>(releases).startReleases.conditions.Concat(single<GHLineMeshReleases>(releases).endReleases.conditions), c => Assert.Equal(EndConditionType.FIXED, c));

            string[] dofs = { "ux", "uy", "uz", "thx", "thy", "thz" };
            for (int i = 0; i < 6; i++)
            {
                control<CustomCheckboxControl>(releases, "chkStart" + dofs[i]).value = i % 2 == 0;
                control<CustomCheckboxControl>(releases, "chkEnd" + dofs[i]).value = i >= 3;
            }
            var value = single<GHLineMeshReleases>(releases);
            Assert.Equal("u:R v:F w:R thx:F thy:R thz:F", value.startReleases.ToString());
            Assert.Equal("u:F v:F w:F thx:R thy:R thz:R", value.endReleases.ToString());
        }

        [Fact]
        public void surfaceMeshFollowsItsFiveDropdownsAndChecksItsSpacing()
        {
            var doc = Host.newDocument();
            var mesh = Host.place<SurfaceMeshComponent>(doc);
            Host.input<Param_String>(doc, mesh, 0, "Slab");
            var divisions = Host.input<Param_Integer>(doc, mesh, 1, 8);
            doc.NewSolution(false);
            var surfaceMesh = single<LPISurfaceMesh>(mesh);
            Assert.Equal(("Slab", SurfaceMeshType.ThickPlate, SurfaceMeshShape.Triangle, SurfaceMeshElementOrder.Linear, true, 8), (surfaceMesh.name, surfaceMesh.type, surfaceMesh.shape, surfaceMesh.elementOrder, surfaceMesh.spacing.regular, surfaceMesh.spacing.divisions));

            control<CustomDropdownListControl>(mesh, "cboCategory").selectedIndex = 0;
            Assert.Equal(SurfaceMeshType.ThickShell, single<LPISurfaceMesh>(mesh).type);
            control<CustomDropdownListControl>(mesh, "cboType").selectedIndex = 2;
            control<CustomDropdownListControl>(mesh, "cboShape").selectedIndex = 1;
            control<CustomDropdownListControl>(mesh, "cboOrder").selectedIndex = 1;
            control<CustomDropdownListControl>(mesh, "cboRegularity").selectedIndex = 1;
            surfaceMesh = single<LPISurfaceMesh>(mesh);
            Assert.Equal((SurfaceMeshType.Membrane, SurfaceMeshShape.Quadrilateral, SurfaceMeshElementOrder.Quadratic, true, true), (surfaceMesh.type, surfaceMesh.shape, surfaceMesh.elementOrder, surfaceMesh.spacing.regular, surfaceMesh.spacing.allowIrregular));

            control<CustomDropdownListControl>(mesh, "cboRegularity").selectedIndex = 2;
            Assert.Equal(new[] { "Divisions cannot be defined for an irregular mesh." }, Host.messages(mesh));
            set(divisions);
            var size = Host.input<Param_Number>(doc, mesh, 2, 0.25);
            size.ExpireSolution(true);
            Assert.Equal((false, 0.25), (single<LPISurfaceMesh>(mesh).spacing.regular, single<LPISurfaceMesh>(mesh).spacing.elementSize));
            set(size, -0.25);
            Assert.Equal(new[] { "Size must be a positive number." }, Host.messages(mesh));
        }

        [Fact]
        public void volumeMeshFollowsItsDropdownsAndTransitionCheckbox()
        {
            var doc = Host.newDocument();
            var mesh = Host.place<VolumeMeshComponent>(doc);
            Host.input<Param_String>(doc, mesh, 0, "Block");
            doc.NewSolution(false);
            var volumeMesh = single<LPIVolumeMesh>(mesh);
            var regularity = control<CustomDropdownListControl>(mesh, "cboRegularity");
            Assert.Equal(("Block", VolumeMeshShape.Tet, false, 1), (volumeMesh.name, volumeMesh.shape, volumeMesh.spacing.regular, regularity.selectedIndex));

            control<CustomDropdownListControl>(mesh, "cboShape").selectedIndex = 2;
            control<CustomDropdownListControl>(mesh, "cboOrder").selectedIndex = 1;
            var transition = control<CustomCheckboxControl>(mesh, "chkAllowTransPattern");
            transition.value = true;
            volumeMesh = single<LPIVolumeMesh>(mesh);
            Assert.Equal((VolumeMeshShape.Hex, VolumeMeshElementOrder.SecondOrder, true, 0), (volumeMesh.shape, volumeMesh.elementOrder, volumeMesh.spacing.allowTransitionPattern, regularity.selectedIndex));

            var divisions = Host.input<Param_Integer>(doc, mesh, 1, 3);
            divisions.ExpireSolution(true);
            volumeMesh = single<LPIVolumeMesh>(mesh);
            Assert.Equal((true, 3, false, false, false), (volumeMesh.spacing.regular, volumeMesh.spacing.divisionsW, volumeMesh.spacing.allowTransitionPattern, transition.value, transition.enabled));

            var size = Host.input<Param_Number>(doc, mesh, 2, 0.1);
            size.ExpireSolution(true);
            Assert.Equal(new[] { "Divisions and size cannot be simultaneously defined. Please define either one." }, Host.messages(mesh));
            set(divisions);
            Assert.Equal(new[] { "Size cannot be defined for a regular mesh." }, Host.messages(mesh));
            control<CustomDropdownListControl>(mesh, "cboShape").selectedIndex = 0;
            Assert.Equal(0.1, single<LPIVolumeMesh>(mesh).elementSize);
        }

        [Fact]
        public void supportTakesFixedCheckboxesAndSpringsAndRefusesNegativeSprings()
        {
            var doc = Host.newDocument();
            var support = Host.place<SupportComponent>(doc);
            Host.input<Param_String>(doc, support, 0, "Pin");
            var springs = Host.input<Param_Vector>(doc, support, 1, new Vector3d(0, 0, 0));
            doc.NewSolution(false);
            Assert.All(single<LPISupport>(support).supportStates, s => Assert.Equal(SupportState.Condition, s));

            foreach (string dof in new[] { "Tx", "Ty", "Tz", "Rx", "Ry", "Rz" })
            {
                control<CustomCheckboxControl>(support, "chk" + dof).value = true;
            }
            set(springs, new Vector3d(0, 0, 5e6));
            Host.input<Param_Vector>(doc, support, 2, new Vector3d(2e3, 0, 0)).ExpireSolution(true);
            var value = single<LPISupport>(support);
            Assert.Equal("Pin", value.name);
            Assert.Equal(new[] { SupportState.Fixed, SupportState.Fixed, SupportState.Spring, SupportState.Spring, SupportState.Fixed, SupportState.Fixed }, value.supportStates);
            Assert.Equal(new[] { 0, 0, 5e6, 2e3, 0, 0 }, value.springStiffnesses);

            set(springs, new Vector3d(-1, 0, 0));
            Assert.Equal(new[] { "Negative spring values are not allowed." }, Host.messages(support));
        }

        [Fact]
        public void loadGivesItsForceAndMomentComponents()
        {
            var doc = Host.newDocument();
            var load = Host.place<LoadComponent>(doc);
            Host.input<Param_String>(doc, load, 0, "Wind");
            var force = Host.input<Param_Vector>(doc, load, 1, new Vector3d(1e3, 0, -2e3));
            doc.NewSolution(false);
            var value = single<GHLoad>(load);
            Assert.Equal("Wind", value.name);
            Assert.Equal(new double[] { 1e3, 0, -2e3, 0, 0, 0 }, value.loadValues);

            set(force, new Vector3d(0, 5, 0));
            Host.input<Param_Vector>(doc, load, 2, new Vector3d(0, 0, 7)).ExpireSolution(true);
            Assert.Equal(new double[] { 0, 5, 0, 0, 0, 7 }, single<GHLoad>(load).loadValues);
        }

        [Fact]
        public void customAttributeCarriesItsScriptsAndRefusesAnEmptyDefinition()
        {
            var doc = Host.newDocument();
            var custom = Host.place<CustomAttributeComponent>(doc);
            var define = Host.input<Param_String>(doc, custom, 0, "ATTRIBUTE \"Loading\" \"Snow\" \"Concentrated Load\" FZ -3");
            Host.input<Param_String>(doc, custom, 1, "assign Snow");
            doc.NewSolution(false);
            var value = single<LPICustomAttribute>(custom);
            Assert.Equal(("ATTRIBUTE \"Loading\" \"Snow\" \"Concentrated Load\" FZ -3", "assign Snow"), (value.defineLpi, value.assignLpi));

            set(define, "");
            Assert.Equal(new[] { "Definition LPI cannot be empty." }, Host.messages(custom));
            Assert.Empty(Host.output(custom, 0));
        }

        [Fact]
        public void tendonProfileFollowsItsCurve()
        {
            var doc = Host.newDocument();
            var tendon = Host.place<TendonProfileComponent>(doc);
            Host.input<Param_String>(doc, tendon, 0, "T1");
            var curve = Host.input<Param_Curve>(doc, tendon, 1, new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, -1)));
            doc.NewSolution(false);
            var value = single<LPITendonProfile>(tendon);
            Assert.Equal(("T1", 5.0, -0.5), (value.name, value.profile.pointAt(0.5).X, value.profile.pointAt(0.5).Z));

            set(curve, new ArcCurve(new Arc(new Point3d(0, 0, 0), new Point3d(4, 0, -1), new Point3d(8, 0, 0))));
            Assert.Equal((4.0, -1.0), (Math.Round(single<LPITendonProfile>(tendon).profile.pointAt(0.5).X, 6), Math.Round(single<LPITendonProfile>(tendon).profile.pointAt(0.5).Z, 6)));

            set(curve);
            Assert.Empty(Host.output(tendon, 0));
        }

        [Fact]
        public void activateDeactivateFollowsItsLoadcasesAndMethod()
        {
            var doc = Host.newDocument();
            var component = Host.place<ActivateDeactivateComponent>(doc);
            Host.input<Param_String>(doc, component, 0, "Prop");
            var act = Host.input<Param_String>(doc, component, 1, "Stage 1");
            var deact = Host.input<Param_String>(doc, component, 2, "Stage 3");
            doc.NewSolution(false);
            var value = single<GHActivateDeactivate>(component);
            Assert.Equal(("Prop (activate)", "Stage 1", "Prop (deactivate)", "Stage 3", DeactivateMethod.Redistribute),
                (value.activate.activate.name, value.activate.Item2, value.deactivate.deactivate.name, value.deactivate.Item2, value.deactivate.deactivate.deactivateMethod));

            control<CustomDropdownListControl>(component, "cboDeactMethod").selectedIndex = 1;
            set(act);
            value = single<GHActivateDeactivate>(component);
            Assert.Equal((null, DeactivateMethod.Remove), (value.activate.activate, value.deactivate.deactivate.deactivateMethod));

            set(act, "Stage 3");
            Assert.Equal(new[] { "Activation and deactivation loadcases must be different." }, Host.messages(component));
            set(act, " ");
            Assert.Equal(new[] { "Loadcase name cannot be an empty string." }, Host.messages(component));
        }

        [Fact]
        public void referAttributeNamesAnAttributeAndItsDialogListsTheLiveModel()
        {
            var doc = Host.newDocument();
            var refer = Host.place<ReferAttributeComponent>(doc);
            var name = Host.input<Param_String>(doc, refer, 0, "Pin");
            Host.input<Param_String>(doc, refer, 1, "Structural support");
            doc.NewSolution(false);
            Assert.Equal("Referred Structural support \"Pin\"", single<LPIReferredAttribute>(refer).ToString());
            set(name, "");
            Assert.Equal(new[] { "Name cannot be empty." }, Host.messages(refer));

            var model = new LPIModelData(new LPIUnitSet("N,m,kg,s,C"), LPIAnalysisCategory.StaticAnalysis);
            model.addAnalysis("A1");
            model.addLoadcase("LC1", "A1");
            var member = model.createPointMember(new LPIPoint(0, 0, 0));
            member.assignSupport(new LPISupportAssignment(new LPISupport(new SupportState[6], new double[6], "Pin"), "LC1", LPISupportSpringDistribution.TOTAL));
            member.assignLoad(new LPILoadAssignment(new LPIConcentratedPointLoad(new double[] { 0, 0, -1, 0, 0, 0 }, "Snow"), new LPILoadcaseAssignmentScopeSpecific("LC1")));
            string file = Path.Combine(Path.GetTempPath(), "refer-" + Guid.NewGuid() + ".lvb");
            var writer = new LPIWriter(LPIWriterSettings.getDefaultNewModelSettings(Path.ChangeExtension(file, ".mdl")));
            Assert.True(writer.writeLPIToFile(writer.getLPIForModel(model), file));
            try
            {
                var modeller = Modeller.Instances.start(file);
                ReferAttributeHelper.show(modeller);
                var dialog = Application.OpenForms.OfType<ReferAttributeHelper>().Single();
                var tree = dialog.Controls.OfType<TreeView>().Single();
                Assert.Equal(new[] { "STRUCTURAL SUPPORT: Pin", "LOADING: Snow (Concentrated Load)", "SECTION: " },
                    tree.Nodes.Cast<TreeNode>().Select(n => n.Text + ": " + string.Join(",", n.Nodes.Cast<TreeNode>().Select(c => c.Text))));
                Assert.Equal("Attributes in " + Path.GetFileName(Path.ChangeExtension(file, ".mdl")), dialog.Text);
                dialog.Close();
                Assert.False(ReferAttributeHelper.isShowing);
            }
            finally
            {
                Modeller.Instances.closeAll();
                File.Delete(file);
            }
        }
    
        [Fact]
        public void controlSettingsSurviveSavingAndLoadingAndUndo()
        {
            var doc = Host.newDocument();
            var line = Host.place<LineMeshComponent>(doc);
            var releases = Host.place<LineMeshReleasesComponent>(doc);
            var surface = Host.place<SurfaceMeshComponent>(doc);
            var volume = Host.place<VolumeMeshComponent>(doc);
            var support = Host.place<SupportComponent>(doc);
            var actDeact = Host.place<ActivateDeactivateComponent>(doc);
            Host.input<Param_String>(doc, actDeact, 2, "Stage 2");
            doc.NewSolution(false);
            control<CustomDropdownListControl>(line, "cboCategory").selectedIndex = 3;
            control<CustomDropdownListControl>(line, "cboType").selectedIndex = 0;
            control<CustomCheckboxControl>(releases, "chkStartuz").value = true;
            control<CustomDropdownListControl>(surface, "cboType").selectedIndex = 1;
            control<CustomDropdownListControl>(surface, "cboRegularity").selectedIndex = 2;
            control<CustomDropdownListControl>(volume, "cboShape").selectedIndex = 1;
            control<CustomCheckboxControl>(volume, "chkAllowTransPattern").value = true;
            control<CustomCheckboxControl>(support, "chkRy").value = true;
            control<CustomDropdownListControl>(actDeact, "cboDeactMethod").selectedIndex = 1;

            Assert.Equal(LineMeshType.GrillageBeam, single<LPILineMesh>(reload(doc, line)).type);
            Assert.Equal(EndConditionType.RELEASED, single<GHLineMeshReleases>(reload(doc, releases)).startReleases.conditions[2]);
            var surfaceMesh = single<LPISurfaceMesh>(reload(doc, surface));
            Assert.Equal((SurfaceMeshType.ThinPlate, false), (surfaceMesh.type, surfaceMesh.spacing.regular));
            var volumeMesh = single<LPIVolumeMesh>(reload(doc, volume));
            Assert.Equal((VolumeMeshShape.Pent, true), (volumeMesh.shape, volumeMesh.spacing.allowTransitionPattern));
            Assert.Equal(SupportState.Fixed, single<LPISupport>(reload(doc, support)).supportStates[4]);
            var actDeactCopy = reload(doc, actDeact);
            Host.input<Param_String>(doc, actDeactCopy, 2, "Stage 2").ExpireSolution(true);
            Assert.Equal(DeactivateMethod.Remove, single<GHActivateDeactivate>(actDeactCopy).deactivate.deactivate.deactivateMethod);

            doc.UndoServer.Undo();
            Assert.Equal(DeactivateMethod.Redistribute, single<GHActivateDeactivate>(actDeact).deactivate.deactivate.deactivateMethod);
            doc.UndoServer.Undo();
            Assert.Equal(SupportState.Condition, single<LPISupport>(support).supportStates[4]);
            doc.UndoServer.Redo();
            Assert.Equal(SupportState.Fixed, single<LPISupport>(support).supportStates[4]);
        }
    }
}
