/*
 * Exercises the attribute components, which produce line, surface and volume meshes, mesh
 * releases, supports, loads, custom attributes, tendon profiles, activation stages and referred
 * attributes, by driving their inputs and their custom dropdown and checkbox controls and reading
 * the resulting model objects. Persistent inputs are added with Host.input, replaced or emptied
 * through set, and controls are changed through drop and check, whose setters re-solve the
 * component. Most tests end by feeding an invalid value and reading the single runtime message it
 * raises. The last tests check the refer-attribute dialog against a model written to a temporary
 * file, and that control settings survive a Write and Read round trip.
 */
using System;
using System.Collections.Generic;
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
        // Controls are driven as a click drives them: the setters raise the control's event, which re-solves.
        private static void drop(IGH_Component component, string name, int index)
        {
            ((CustomDropdownListControl)((LorvilorComponent)component).attributes.layoutControl.findControl(name)).selectedIndex = index;
        }

        /// <summary>
        /// Sets a checkbox value in the same way drop sets a dropdown index, re-solving through the
        /// control's event.
        /// </summary>
        private static void check(IGH_Component component, string name, bool value)
        {
            ((CustomCheckboxControl)((LorvilorComponent)component).attributes.layoutControl.findControl(name)).value = value;
        }

        /// <summary>
        /// Single fails the test unless exactly one message of the level is present; the level
        /// defaults to Error.
        /// </summary>
        private static string error(IGH_ActiveObject obj, GH_RuntimeMessageLevel level = GH_RuntimeMessageLevel.Error)
        {
            return Host.messages(obj, level).Single();
        }

        private static T single<T>(IGH_Component component)
        {
            // Reads output 0 through Host.values, so T is the wrapped model type and the output
            // must hold exactly one value.
            return Host.values<T>(component, 0).Single();
        }

        private static void set(IGH_Param param, params object[] values)
        {
            ((dynamic)param).SetPersistentData(values);
            // SetPersistentData is reached through dynamic so the overload of the concrete
            // parameter type is bound at run time; the tests call set with no values to leave an
            // input empty, and expiring with true re-solves at once.
            param.ExpireSolution(true);
        }

        // Saves the component as a .gh file does and loads it into a fresh one.
        private static T reload<T>(GH_Document doc, T component) where T : GH_Component
        {
            var chunk = new GH_IO.Serialization.GH_Chunk("component");
            // Write and Read must both succeed; the copy is a new component of the same type that
            // gets its settings from the chunk alone.
            Assert.True(component.Write(chunk));
            var copy = Host.place<T>(doc);
            Assert.True(copy.Read(chunk));
            copy.ExpireSolution(true);
            return copy;
        }

        [Fact]
        public void lineMeshTakesDivisionsOrLengthItsDropdownsAndReleases()
        {
            var doc = Host.newDocument();
            var mesh = Host.place<LineMeshComponent>(doc);
            var releases = Host.place<LineMeshReleasesComponent>(doc);
            Host.input<Param_String>(doc, mesh, 0, "Beams");
            // Input 1 holds a division count; the length at input 2 is added later.
            var divisions = Host.input<Param_Integer>(doc, mesh, 1, 6);
            doc.NewSolution(false);
            var m = single<LPILineMesh>(mesh);
            // With no releases component wired in, startReleases is null.
            Assert.Equal(("Beams", LineMeshType.ThickBeam, LineMeshElementOrder.LinearTwoNoded, 6, null), (m.name, m.type, m.elementOrder, m.spacing.divisions, m.startReleases));

            // Index 2 of cboType is Bar and index 1 of cboOrder is QuadraticThreeNoded.
            drop(mesh, "cboType", 2);
            drop(mesh, "cboOrder", 1);
            m = single<LPILineMesh>(mesh);
            Assert.Equal((LineMeshType.Bar, LineMeshElementOrder.QuadraticThreeNoded), (m.type, m.elementOrder));
            // Index 3 of cboCategory sets the type to GrillageBeam, so choosing a category also
            // changes the type.
            drop(mesh, "cboCategory", 3);
            Assert.Equal(LineMeshType.GrillageBeam, single<LPILineMesh>(mesh).type);

            // The releases component feeds input 3.
            Host.wire(releases, 0, mesh, 3);
            // End thy is checked; conditions[4] below is that degree of freedom, fifth in the ux,
            // uy, uz, thx, thy, thz order.
            check(releases, "chkEndthy", true);
            set(divisions);
            // With the divisions emptied, a length of 0.5 is given instead, and the divisions then
            // read 0.
            var length = Host.input<Param_Number>(doc, mesh, 2, 0.5);
            // A newly added source is solved by expiring it.
            length.ExpireSolution(true);
            m = single<LPILineMesh>(mesh);
            Assert.Equal((0, 0.5, EndConditionType.RELEASED), (m.spacing.divisions, m.spacing.elementLength, m.endReleases.conditions[4]));

            set(length, -1.0);
            // A negative length is reported as a warning, not an error.
            Assert.Equal("Length must be a positive number or 0.", error(mesh, GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void lineMeshReleasesFollowTheirTwelveCheckboxes()
        {
            var doc = Host.newDocument();
            var releases = Host.place<LineMeshReleasesComponent>(doc);
            doc.NewSolution(false);

            string[] dofs = { "ux", "uy", "uz", "thx", "thy", "thz" };
            // Start boxes with an even index (ux, uz, thy) and end boxes with index 3 or more
            // (thx, thy, thz) are checked; the strings show R for released and F for fixed, with
            // ux as u, uy as v and uz as w.
            for (int i = 0; i < 6; i++)
            {
                check(releases, "chkStart" + dofs[i], i % 2 == 0);
                check(releases, "chkEnd" + dofs[i], i >= 3);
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
            var m = single<LPISurfaceMesh>(mesh);
            // Defaults: ThickPlate type, Triangle shape, regular spacing that does not allow
            // irregular elements.
            Assert.Equal(("Slab", SurfaceMeshType.ThickPlate, SurfaceMeshShape.Triangle, true, false, 8), (m.name, m.type, m.shape, m.spacing.regular, m.spacing.allowIrregular, m.spacing.divisions));

            // Index 0 of cboCategory turns the default ThickPlate type into ThickShell.
            drop(mesh, "cboCategory", 0);
            Assert.Equal(SurfaceMeshType.ThickShell, single<LPISurfaceMesh>(mesh).type);
            drop(mesh, "cboType", 2);
            drop(mesh, "cboShape", 1);
            drop(mesh, "cboOrder", 1);
            // Index 1 of cboRegularity keeps the mesh regular but also allows irregular elements.
            drop(mesh, "cboRegularity", 1);
            m = single<LPISurfaceMesh>(mesh);
            Assert.Equal((SurfaceMeshType.Membrane, SurfaceMeshShape.Quadrilateral, SurfaceMeshElementOrder.Quadratic, true, true), (m.type, m.shape, m.elementOrder, m.spacing.regular, m.spacing.allowIrregular));

            // Index 2 makes the mesh irregular, which conflicts with the divisions still on input
            // 1.
            drop(mesh, "cboRegularity", 2);
            Assert.Equal("Divisions cannot be defined for an irregular mesh.", error(mesh));
            set(divisions);
            // With the divisions emptied, the 0.25 size is used and the spacing is no longer
            // regular.
            var size = Host.input<Param_Number>(doc, mesh, 2, 0.25);
            size.ExpireSolution(true);
            Assert.Equal((false, 0.25), (single<LPISurfaceMesh>(mesh).spacing.regular, single<LPISurfaceMesh>(mesh).spacing.elementSize));
            set(size, -0.25);
            // A negative size is an error here, unlike the negative line mesh length.
            Assert.Equal("Size must be a positive number.", error(mesh));
        }

        [Fact]
        public void volumeMeshFollowsItsDropdownsAndTransitionCheckbox()
        {
            var doc = Host.newDocument();
            var mesh = Host.place<VolumeMeshComponent>(doc);
            Host.input<Param_String>(doc, mesh, 0, "Block");
            doc.NewSolution(false);
            var m = single<LPIVolumeMesh>(mesh);
            // The controls are held so their state can be read after the component changes them.
            var regularity = (CustomDropdownListControl)mesh.attributes.layoutControl.findControl("cboRegularity");
            var transition = (CustomCheckboxControl)mesh.attributes.layoutControl.findControl("chkAllowTransPattern");
            // Defaults: Tet shape, not regular, and the regularity dropdown at index 1.
            Assert.Equal(("Block", VolumeMeshShape.Tet, false, 1), (m.name, m.shape, m.spacing.regular, regularity.selectedIndex));

            drop(mesh, "cboShape", 2);
            drop(mesh, "cboOrder", 1);
            check(mesh, "chkAllowTransPattern", true);
            m = single<LPIVolumeMesh>(mesh);
            // After these choices the regularity dropdown reads index 0.
            Assert.Equal((VolumeMeshShape.Hex, VolumeMeshElementOrder.SecondOrder, true, 0), (m.shape, m.elementOrder, m.spacing.allowTransitionPattern, regularity.selectedIndex));

            // Giving divisions makes the mesh regular with divisionsW 3, and the transition
            // checkbox is cleared, unchecked and disabled.
            var divisions = Host.input<Param_Integer>(doc, mesh, 1, 3);
            divisions.ExpireSolution(true);
            m = single<LPIVolumeMesh>(mesh);
            Assert.Equal((true, 3, false, false, false), (m.spacing.regular, m.spacing.divisionsW, m.spacing.allowTransitionPattern, transition.value, transition.enabled));

            set(divisions);
            // A size on a mesh that is still regular is refused.
            Host.input<Param_Number>(doc, mesh, 2, 0.1).ExpireSolution(true);
            Assert.Equal("Size cannot be defined for a regular mesh.", error(mesh));
            // After index 0 of cboShape is chosen, the size is accepted as elementSize.
            drop(mesh, "cboShape", 0);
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

            // All six degrees of freedom are checked as fixed.
            foreach (string dof in new[] { "Tx", "Ty", "Tz", "Rx", "Ry", "Rz" })
            {
                check(support, "chk" + dof, true);
            }
            set(springs, new Vector3d(0, 0, 5e6));
            // Input 1 gives spring stiffnesses for Tx, Ty, Tz and input 2 for Rx, Ry, Rz; a
            // nonzero value turns a checked degree into Spring, so Tz (5e6) and Rx (2e3) become
            // springs and the rest stay Fixed.
            Host.input<Param_Vector>(doc, support, 2, new Vector3d(2e3, 0, 0)).ExpireSolution(true);
            var value = single<LPISupport>(support);
            Assert.Equal("Pin", value.name);
            Assert.Equal(new[] { SupportState.Fixed, SupportState.Fixed, SupportState.Spring, SupportState.Spring, SupportState.Fixed, SupportState.Fixed }, value.supportStates);
            Assert.Equal(new[] { 0, 0, 5e6, 2e3, 0, 0 }, value.springStiffnesses);

            set(springs, new Vector3d(-1, 0, 0));
            // Any negative component in a spring vector is refused and the output is empty.
            Assert.Equal("Negative spring values are not allowed.", error(support));
            Assert.Empty(Host.output(support, 0));
        }

        [Fact]
        public void loadGivesItsForceAndMomentComponents()
        {
            var doc = Host.newDocument();
            var load = Host.place<LoadComponent>(doc);
            Host.input<Param_String>(doc, load, 0, "Wind");
            // The force fills the first three load values; with no moment input the last three are
            // 0.
            var force = Host.input<Param_Vector>(doc, load, 1, new Vector3d(1e3, 0, -2e3));
            doc.NewSolution(false);
            Assert.Equal("Wind", single<GHLoad>(load).name);
            Assert.Equal(new double[] { 1e3, 0, -2e3, 0, 0, 0 }, single<GHLoad>(load).loadValues);

            set(force, new Vector3d(0, 5, 0));
            // Input 2 supplies the moment: force (0,5,0) and moment (0,0,7) give {0,5,0,0,0,7}.
            Host.input<Param_Vector>(doc, load, 2, new Vector3d(0, 0, 7)).ExpireSolution(true);
            Assert.Equal(new double[] { 0, 5, 0, 0, 0, 7 }, single<GHLoad>(load).loadValues);
        }

        [Fact]
        public void customAttributeCarriesItsScriptsAndRefusesAnEmptyDefinition()
        {
            var doc = Host.newDocument();
            var custom = Host.place<CustomAttributeComponent>(doc);
            // The definition and assignment scripts are expected back unchanged.
            string define = "ATTRIBUTE \"Loading\" \"Snow\" \"Concentrated Load\" FZ -3", assign = "ASSIGN \"Loading\" \"Snow\" p1";
            var defineParam = Host.input<Param_String>(doc, custom, 0, define);
            Host.input<Param_String>(doc, custom, 1, assign);
            doc.NewSolution(false);
            Assert.Equal((define, assign), (single<LPICustomAttribute>(custom).defineLpi, single<LPICustomAttribute>(custom).assignLpi));

            set(defineParam, "");
            // An empty definition is refused and the output is empty.
            Assert.Equal("Definition LPI cannot be empty.", error(custom));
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
            // For the line from (0,0,0) to (10,0,-1), parameter 0.5 lies halfway along, at x 5 and
            // z -0.5.
            var mid = single<LPITendonProfile>(tendon).profile.pointAt(0.5);
            Assert.Equal(("T1", 5.0, -0.5), (single<LPITendonProfile>(tendon).name, mid.X, mid.Z));

            set(curve, new ArcCurve(new Arc(new Point3d(0, 0, 0), new Point3d(4, 0, -1), new Point3d(8, 0, 0))));
            // The arc through (0,0,0), (4,0,-1) and (8,0,0) has its midpoint at (4,0,-1); rounding
            // to six places absorbs floating-point error.
            mid = single<LPITendonProfile>(tendon).profile.pointAt(0.5);
            Assert.Equal((4.0, -1.0), (Math.Round(mid.X, 6), Math.Round(mid.Z, 6)));

            set(curve);
            // With the curve emptied, the component outputs nothing.
            Assert.Empty(Host.output(tendon, 0));
        }

        [Fact]
        public void activateDeactivateFollowsItsLoadcasesAndMethod()
        {
            var doc = Host.newDocument();
            var component = Host.place<ActivateDeactivateComponent>(doc);
            Host.input<Param_String>(doc, component, 0, "Prop");
            var act = Host.input<Param_String>(doc, component, 1, "Stage 1");
            Host.input<Param_String>(doc, component, 2, "Stage 3");
            doc.NewSolution(false);
            var value = single<GHActivateDeactivate>(component);
            // The name gets " (activate)" or " (deactivate)" appended, each paired with its
            // loadcase, and Redistribute is the default method.
            Assert.Equal(("Prop (activate)", "Stage 1", "Prop (deactivate)", "Stage 3", DeactivateMethod.Redistribute),
                (value.activate.activate.name, value.activate.Item2, value.deactivate.deactivate.name, value.deactivate.Item2, value.deactivate.deactivate.deactivateMethod));

            // Index 1 gives Remove; emptying the activation loadcase then leaves activate null.
            drop(component, "cboDeactMethod", 1);
            set(act);
            value = single<GHActivateDeactivate>(component);
            Assert.Equal((null, DeactivateMethod.Remove), (value.activate.activate, value.deactivate.deactivate.deactivateMethod));
            // A value with a null activate part must still hash and compare equal to itself.
            Assert.Contains(value, new HashSet<GHActivateDeactivate> { value });

            set(act, "Stage 3");
            // The same loadcase for activation and deactivation is refused.
            Assert.Equal("Activation and deactivation loadcases must be different.", error(component));
        }

        [Fact]
        public void referAttributeNamesAnAttributeAndItsDialogListsTheLiveModel()
        {
            var doc = Host.newDocument();
            var refer = Host.place<ReferAttributeComponent>(doc);
            var name = Host.input<Param_String>(doc, refer, 0, "Pin");
            Host.input<Param_String>(doc, refer, 1, "Structural support");
            doc.NewSolution(false);
            // ToString names the attribute type and quotes the name.
            Assert.Equal("Referred Structural support \"Pin\"", single<LPIReferredAttribute>(refer).ToString());
            set(name, "");
            Assert.Equal("Name cannot be empty.", error(refer));

            // A small model: analysis A1 with loadcase LC1, and one point member carrying a Pin
            // support and a concentrated Snow load.
            var model = new LPIModelData(new LPIUnitSet("N,m,kg,s,C"), LPIAnalysisCategory.StaticAnalysis);
            model.addAnalysis("A1");
            model.addLoadcase("LC1", "A1");
            var member = model.createPointMember(new LPIPoint(0, 0, 0));
            member.assignSupport(new LPISupportAssignment(new LPISupport(new SupportState[6], new double[6], "Pin"), "LC1", LPISupportSpringDistribution.TOTAL));
            member.assignLoad(new LPILoadAssignment(new LPIConcentratedPointLoad(new double[] { 0, 0, -1, 0, 0, 0 }, "Snow"), new LPILoadcaseAssignmentScopeSpecific("LC1")));
            // A Guid in the name keeps repeated or parallel runs from sharing the file.
            string file = Path.Combine(Path.GetTempPath(), "refer-" + Guid.NewGuid() + ".lvb");
            // The writer settings point at the .mdl path, whose file name the dialog title reports
            // below.
            var writer = new LPIWriter(LPIWriterSettings.getDefaultNewModelSettings(Path.ChangeExtension(file, ".mdl")));
            Assert.True(writer.writeLPIToFile(writer.getLPIForModel(model), file));
            try
            {
                // The dialog lists the attributes of the model opened from the file, grouped by
                // type, with an empty SECTION group.
                ReferAttributeHelper.show(Modeller.Instances.start(file));
                var dialog = Application.OpenForms.OfType<ReferAttributeHelper>().Single();
                var tree = dialog.Controls.OfType<TreeView>().Single();
                Assert.Equal(new[] { "STRUCTURAL SUPPORT: Pin", "LOADING: Snow (Concentrated Load)", "SECTION: " },
                    tree.Nodes.Cast<TreeNode>().Select(n => n.Text + ": " + string.Join(",", n.Nodes.Cast<TreeNode>().Select(c => c.Text))));
                Assert.Equal("Attributes in " + Path.GetFileName(Path.ChangeExtension(file, ".mdl")), dialog.Text);
                dialog.Close();
                // Closing the dialog removes it from the open forms.
                Assert.Empty(Application.OpenForms.OfType<ReferAttributeHelper>());
            }
            finally
            {
                // Runs even when an assertion fails, so the modeller instances are closed and the
                // temporary file is deleted.
                Modeller.Instances.closeAll();
                File.Delete(file);
            }
        }

        [Fact]
        public void controlSettingsSurviveSavingAndLoading()
        {
            var doc = Host.newDocument();
            var line = Host.place<LineMeshComponent>(doc);
            var surface = Host.place<SurfaceMeshComponent>(doc);
            var volume = Host.place<VolumeMeshComponent>(doc);
            var support = Host.place<SupportComponent>(doc);
            doc.NewSolution(false);
            drop(line, "cboCategory", 3);
            drop(surface, "cboType", 1);
            drop(surface, "cboRegularity", 2);
            drop(volume, "cboShape", 1);
            check(volume, "chkAllowTransPattern", true);
            check(support, "chkRy", true);

            // Each component is saved and read into a fresh copy, and its category, type,
            // regularity, shape, transition and Ry settings must all come back.
            Assert.Equal(LineMeshType.GrillageBeam, single<LPILineMesh>(reload(doc, line)).type);
            var surfaceMesh = single<LPISurfaceMesh>(reload(doc, surface));
            // Index 2 of cboRegularity comes back as non-regular spacing.
            Assert.Equal((SurfaceMeshType.ThinPlate, false), (surfaceMesh.type, surfaceMesh.spacing.regular));
            var volumeMesh = single<LPIVolumeMesh>(reload(doc, volume));
            Assert.Equal((VolumeMeshShape.Pent, true), (volumeMesh.shape, volumeMesh.spacing.allowTransitionPattern));
            Assert.Equal(SupportState.Fixed, single<LPISupport>(reload(doc, support)).supportStates[4]);
        }
    }
}
