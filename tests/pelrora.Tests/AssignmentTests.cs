/*
 * Checks the assignment components, which combine a material, section, surface section, line mesh,
 * load or support with geometry and an analysis or loadcase name into one output goo. Each test
 * builds a Grasshopper document through the Host helpers: persistent inputs are set by index,
 * upstream outputs are wired in, and doc.NewSolution or ExpireSolution(true) solves before outputs
 * and runtime messages are read. The private helpers fix the input layout the tests rely on, with
 * geometry at input 0, the attribute at 1, and a name, loadcase or scope from 2 on. Invalid names
 * are then set to confirm that each component reports its own message and outputs nothing.
 */
using System.Linq;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using pelrora.Components;
using pelrora.CustomControls;
using pelrora.DataModels;
using pelrora.Goos;
using Rhino.Geometry;
using Xunit;

namespace pelrora.Tests
{
    public class AssignmentTests
    {
        /// <summary>
        /// Two points 5 apart on the x axis, used directly as point geometry and as the joint
        /// shared by the two lines from curves().
        /// </summary>
        static readonly Point3d[] s_points = { new Point3d(0, 0, 0), new Point3d(5, 0, 0) };

        /// <summary>
        /// Builds new curves on every call, so no two components hold the same instances; the
        /// second line starts where the first ends and runs to (5,4,0).
        /// </summary>
        static LineCurve[] curves()
        {
            return new[] { new LineCurve(s_points[0], s_points[1]), new LineCurve(s_points[1], new Point3d(5, 4, 0)) };
        }

        /// <summary>
        /// Two planar 4 by 4 squares that share the edge at x = 4, each built from corner points
        /// with a tolerance of 0.001, as new instances on every call.
        /// </summary>
        static Brep[] breps()
        {
            return new[]
            {
                Brep.CreateFromCornerPoints(new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 4, 0), new Point3d(0, 4, 0), 0.001),
                Brep.CreateFromCornerPoints(new Point3d(4, 0, 0), new Point3d(8, 0, 0), new Point3d(8, 4, 0), new Point3d(4, 4, 0), 0.001)
            };
        }

        /// <summary>
        /// Places a load component named "Wind" with the force at input 1 and the moment at input
        /// 2; its output 0 is the load that placeWired feeds to assign components.
        /// </summary>
        static IGH_Component load(GH_Document doc, Vector3d force, Vector3d moment)
        {
            var load = Host.place<LoadComponent>(doc);
            Host.input<Param_String>(doc, load, 0, "Wind");
            Host.input<Param_Vector>(doc, load, 1, force);
            Host.input<Param_Vector>(doc, load, 2, moment);
            return load;
        }

        static IGH_Component loadcase(GH_Document doc, string name)
        {
            var loadcase = Host.place<LoadcaseComponent>(doc);
            Host.input<Param_String>(doc, loadcase, 0, name);
            return loadcase;
        }

        /// <summary>
        /// Places an assign component of type T, gives it the geometry as persistent data of a P
        /// parameter on input 0, and wires output 0 of source into input 1. Inputs from 2 on are
        /// left to the caller.
        /// </summary>
        static T placeWired<T, P>(GH_Document doc, IGH_Component source, params object[] geometry) where T : IGH_Component where P : IGH_Param, new()
        {
            var component = Host.place<T>(doc);
            Host.input<P>(doc, component, 0, geometry);
            Host.wire(source, 0, component, 1);
            return component;
        }

        static T single<T>(IGH_Component component)
        {
            // Single throws unless output 0 holds exactly one item, so every call also asserts
            // that the component produced one value.
            return (T)Host.output(component, 0).Single();
        }

        // As the Assignment parameter casts what it gets.
        static bool castsToItself<T>(T goo) where T : class, IGH_Goo
        {
            // Because T is constrained to a reference type, == compares references, so this holds
            // only when CastTo hands back the very same object rather than a new one.
            return goo.CastTo(out T same) && same == goo;
        }

        static CustomControl control(IGH_Component component, string name)
        {
            // Controls are looked up by name in the layout of the component's custom attributes,
            // so the component must be a LorvilorComponent.
            return ((LorvilorComponent)component).attributes.layoutControl.findControl(name);
        }

        [Fact]
        public void assignAttributesKeepTheirAnalysisOrGiveTheirOwnMessage()
        {
            var doc = Host.newDocument();
            var material = Host.place<IsotropicMaterialComponent>(doc);
            Host.input<Param_String>(doc, material, 0, "S355");
            Host.input<Param_Number>(doc, material, 1, 210e9);
            Host.input<Param_Number>(doc, material, 2, 0.3);
            Host.input<Param_Number>(doc, material, 3, 7850.0);
            var assignMaterial = Host.place<AssignMaterialComponent>(doc);
            Host.wire(material, 0, assignMaterial, 0);
            // Only the first line is kept as the analysis name, so the output carries "Panel".
            Host.input<Param_String>(doc, assignMaterial, 1, "Panel\nsecond line");
            // A second assign with no analysis input shows the material passing through with a
            // null analysis.
            var baseMaterial = Host.place<AssignMaterialComponent>(doc);
            Host.wire(material, 0, baseMaterial, 0);
            var section = Host.place<LibrarySectionComponent>(doc);
            var assignSection = Host.place<AssignSectionComponent>(doc);
            Host.wire(section, 0, assignSection, 0);
            Host.input<Param_String>(doc, assignSection, 1, "Panel");
            // Input 2 becomes the ez eccentricity; ey is never given and stays 0.0.
            Host.input<Param_Number>(doc, assignSection, 2, 0.1);
            var surfaceSection = Host.place<SurfaceSectionComponent>(doc);
            Host.input<Param_Number>(doc, surfaceSection, 1, 0.25);
            var assignSurface = Host.place<AssignSurfaceSectionComponent>(doc);
            Host.wire(surfaceSection, 0, assignSurface, 0);
            var surfaceAnalysis = Host.input<Param_String>(doc, assignSurface, 1, "Slab");
            var lineMesh = Host.place<LineMeshComponent>(doc);
            var assignMesh = Host.place<AssignLineMeshComponent>(doc);
            Host.wire(lineMesh, 0, assignMesh, 0);
            // The beta angle of 30 is accepted while the line mesh keeps its default ThickBeam
            // type.
            Host.input<Param_Number>(doc, assignMesh, 1, 30.0);
            doc.NewSolution(false);

            MaterialGoo assigned = single<MaterialGoo>(assignMaterial), onBase = single<MaterialGoo>(baseMaterial);
            Assert.Equal(("S355", "Panel"), (assigned.Value.name, assigned.analysis));
            Assert.Equal(("S355", null), (onBase.Value.name, onBase.analysis));
            SectionGoo sectionGoo = single<SectionGoo>(assignSection);
            LPISection librarySection = single<SectionGoo>(section).Value;
            Assert.Equal((librarySection, "Panel", 0.1, 0.0), (sectionGoo.Value, sectionGoo.analysis, sectionGoo.ez, sectionGoo.ey));
            SurfaceSectionGoo surface = single<SurfaceSectionGoo>(assignSurface);
            Assert.Equal((0.25, "Slab"), (surface.Value.thickness, surface.analysis));
            LineMeshGoo mesh = single<LineMeshGoo>(assignMesh);
            Assert.Equal((LineMeshType.ThickBeam, 30.0), (mesh.Value.type, mesh.betaAngle));

            // Kept in a Data parameter, each is duplicated with its analysis, eccentricity and beta angle.
            var kept = new Param_GenericObject();
            kept.SetPersistentData(assigned, sectionGoo, surface, mesh);
            doc.AddObject(kept, false);
            doc.NewSolution(false);
            var copies = kept.VolatileData.AllData(false).ToList();
            Assert.Equal(("Panel", "Panel", 0.1, "Slab", 30.0), (((MaterialGoo)copies[0]).analysis, ((SectionGoo)copies[1]).analysis, ((SectionGoo)copies[1]).ez, ((SurfaceSectionGoo)copies[2]).analysis, ((LineMeshGoo)copies[3]).betaAngle));

            ((Param_String)surfaceAnalysis).SetPersistentData("1st");
            // Expiring with true re-solves downstream at once, so the message and the empty output
            // below come from the new solution; a name starting with a digit is refused.
            surfaceAnalysis.ExpireSolution(true);
            Assert.Equal(new[] { "Analysis name cannot be an empty string or start with a number." }, Host.messages(assignSurface));
            Assert.Empty(Host.output(assignSurface, 0));
            ((CustomDropdownListControl)control(lineMesh, "cboType")).selectedItem = "Bar";
            // Setting the dropdown re-solves through the control's event, so the change to Bar
            // reaches the assign component without an explicit solve.
            Assert.Equal(new[] { "Line mesh of type Bar is not allowed a beta angle." }, Host.messages(assignMesh));
            Assert.Empty(Host.output(assignMesh, 0));
        }

        [Fact]
        public void assignLoadsCarryGeometryLoadAndLoadcaseOrTheirOwnMessage()
        {
            var doc = Host.newDocument();
            var wind = load(doc, new Vector3d(1, 2, -3), new Vector3d(4, 5, 6));
            var scope = Host.place<LoadcaseAssignmentScopeComponent>(doc);
            Host.input<Param_String>(doc, scope, 0, "Wind");
            Host.input<Param_String>(doc, scope, 1, "Snow");
            // The points are passed as object[] so they fill the params argument one by one; a
            // Point3d[] would not convert and would arrive as a single object.
            var point = placeWired<AssignLoadPointComponent, Param_Point>(doc, wind, s_points.Cast<object>().ToArray());
            // The output of a loadcase component gives a scope for that one loadcase.
            Host.wire(loadcase(doc, "Wind"), 0, point, 2);
            var lines = curves();
            var areas = breps();
            var line = placeWired<AssignLoadLineComponent, Param_Curve>(doc, wind, lines);
            // A scope component with both a start and an end loadcase gives a range from Wind to
            // Snow.
            Host.wire(scope, 0, line, 2);
            var area = placeWired<AssignLoadAreaComponent, Param_Brep>(doc, wind, areas);
            // A plain string is read as a single loadcase, first line only, giving a specific
            // scope for Snow.
            var areaLoadcase = Host.input<Param_String>(doc, area, 2, "Snow\nsecond line");
            doc.NewSolution(false);

            AssignLoadPointGoo pointLoad = single<AssignLoadPointGoo>(point);
            Assert.Equal(s_points, pointLoad.points);
            // Point loads keep all six values: the force (1,2,-3) followed by the moment (4,5,6).
            Assert.Equal(new GHLoad("Wind", new double[] { 1, 2, -3, 4, 5, 6 }), pointLoad.Value);
            Assert.Equal(new LPILoadcaseAssignmentScopeSpecific("Wind"), pointLoad.loadcaseAssignmentScope);
            AssignLoadLineGoo lineLoad = single<AssignLoadLineGoo>(line);
            // Geometry is compared by DataCRC, which compares content, so the check holds whether
            // or not the goo keeps the same curve instances.
            Assert.Equal(lines.Select(c => c.DataCRC(0)), lineLoad.curves.Select(c => c.DataCRC(0)));
            Assert.Equal(new LPILoadcaseAssignmentScopeRange("Wind", "Snow"), lineLoad.loadcaseAssignmentScope);
            AssignLoadAreaGoo areaLoad = single<AssignLoadAreaGoo>(area);
            Assert.Equal(areas.Select(b => b.DataCRC(0)), areaLoad.breps.Select(b => b.DataCRC(0)));
            // Area loads carry only the three force values; the moment (4,5,6) is not part of the
            // result.
            Assert.Equal(new GHLoad("Wind", new double[] { 1, 2, -3 }), areaLoad.Value);
            Assert.Equal(new LPILoadcaseAssignmentScopeSpecific("Snow"), areaLoad.loadcaseAssignmentScope);
            Assert.True(castsToItself(pointLoad) && castsToItself(lineLoad) && castsToItself(areaLoad));

            ((Param_String)areaLoadcase).SetPersistentData("2nd");
            // The loadcase name is checked like an analysis name: one starting with a digit gives
            // the message and empties the output.
            areaLoadcase.ExpireSolution(true);
            Assert.Equal(new[] { "Loadcase name cannot be an empty string or start with a number." }, Host.messages(area));
            Assert.Empty(Host.output(area, 0));
        }

        [Fact]
        public void reSolvingWithEqualInputsKeepsTheChangeStampAndAChangedLoadChangesIt()
        {
            var doc = Host.newDocument();
            var wind = load(doc, new Vector3d(0, 0, -10), Vector3d.Zero);
            var point = placeWired<AssignLoadPointComponent, Param_Point>(doc, wind, s_points.Cast<object>().ToArray());
            Host.input<Param_String>(doc, point, 2, "Wind");
            doc.NewSolution(false);
            // After the first solve the change stamp must hold a value other than -1.
            long stamp = single<AssignLoadPointGoo>(point).lastModified;
            Assert.NotEqual(-1, stamp);

            // Re-solving the load with unchanged inputs must leave the stamp as it was.
            wind.ExpireSolution(true);
            Assert.Equal(stamp, single<AssignLoadPointGoo>(point).lastModified);

            // The force vector is the persistent parameter that Host.input wired into the load's
            // input 1, so changing its data changes the load.
            var force = (Param_Vector)wind.Params.Input[1].Sources.Single();
            force.SetPersistentData(new Vector3d(0, 0, -20));
            force.ExpireSolution(true);
            Assert.NotEqual(stamp, single<AssignLoadPointGoo>(point).lastModified);
            // Index 2 is the z of the force, now -20.
            Assert.Equal(-20, single<AssignLoadPointGoo>(point).Value.loadValues[2]);
        }

        [Fact]
        public void assignSupportsCarryGeometrySupportAndTargetOrTheirOwnMessage()
        {
            var doc = Host.newDocument();
            var support = Host.place<SupportComponent>(doc);
            Host.input<Param_String>(doc, support, 0, "Pinned");
            // With no analysis or loadcase input the point support has target None and a null
            // target name.
            var point = placeWired<AssignSupportPointComponent, Param_Point>(doc, support, s_points.Cast<object>().ToArray());
            var line = placeWired<AssignSupportLineComponent, Param_Curve>(doc, support, curves());
            // An analysis name alone gives target Analysis.
            var lineAnalysis = Host.input<Param_String>(doc, line, 2, "Construction");
            var area = placeWired<AssignSupportAreaComponent, Param_Brep>(doc, support, breps());
            Host.input<Param_String>(doc, area, 2, "Construction");
            // With both an analysis and a loadcase on the area, the loadcase wins and the
            // component adds a remark that the analysis is not used.
            Host.wire(loadcase(doc, "Wind"), 0, area, 3);
            doc.NewSolution(false);

            LPISupport pinned = single<SupportGoo>(support).Value;
            Assert.Equal("Pinned", pinned.name);
            AssignSupportPointGoo pointSupport = single<AssignSupportPointGoo>(point);
            Assert.Equal(s_points, pointSupport.points);
            Assert.Equal((pinned, SupportAssignmentTarget.None, (string)null), (pointSupport.Value, pointSupport.assignmentTarget, pointSupport.targetName));
            AssignSupportLineGoo lineSupport = single<AssignSupportLineGoo>(line);
            Assert.Equal((2, pinned, SupportAssignmentTarget.Analysis, "Construction"), (lineSupport.curves.Count, lineSupport.Value, lineSupport.assignmentTarget, lineSupport.targetName));
            AssignSupportAreaGoo areaSupport = single<AssignSupportAreaGoo>(area);
            Assert.Equal((2, pinned, SupportAssignmentTarget.Loadcase, "Wind"), (areaSupport.breps.Count, areaSupport.Value, areaSupport.assignmentTarget, areaSupport.targetName));
            Assert.Equal(new[] { "Analysis parameter will not be used when loadcase is specified." }, Host.messages(area, GH_RuntimeMessageLevel.Remark));
            Assert.True(castsToItself(pointSupport) && castsToItself(lineSupport) && castsToItself(areaSupport));

            ((Param_String)lineAnalysis).SetPersistentData("2nd");
            // A name starting with a digit is refused and the line support outputs nothing.
            lineAnalysis.ExpireSolution(true);
            Assert.Equal(new[] { "Analysis name cannot be an empty string or start with a number." }, Host.messages(line));
            Assert.Empty(Host.output(line, 0));
        }

        [Fact]
        public void loadcaseScopeIsSpecificARangeUntilTheEndOrAllOfAnAnalysis()
        {
            var doc = Host.newDocument();
            var scope = Host.place<LoadcaseAssignmentScopeComponent>(doc);
            // With only the first loadcase given, the scope is Specific.
            var from = Host.input<Param_String>(doc, scope, 0, "Wind");
            doc.NewSolution(false);
            Assert.Equal(new LPILoadcaseAssignmentScopeSpecific("Wind"), single<LoadcaseAssignmentScopeGoo>(scope).Value);

            var untilEnd = (CustomCheckboxControl)control(scope, "chkUntilEnd");
            // Checking until-end turns the scope into a one-ended range from Wind; the box is
            // unchecked again before the analysis is wired.
            untilEnd.value = true;
            Assert.Equal(new LPILoadcaseAssignmentScopeRange("Wind"), single<LoadcaseAssignmentScopeGoo>(scope).Value);
            untilEnd.value = false;

            var analysis = Host.place<AnalysisComponent>(doc);
            Host.input<Param_String>(doc, analysis, 0, "Construction");
            Host.input<Param_String>(doc, analysis, 1, "Wind");
            // With the analysis wired into input 2 and the first loadcase source removed, the
            // scope covers all of the Construction analysis.
            Host.wire(analysis, 0, scope, 2);
            scope.Params.Input[0].RemoveSource(from);
            // Removing a source does not expire the component, so NewSolution(true) expires every
            // object before solving.
            doc.NewSolution(true);
            Assert.Equal(new LPILoadcaseAssignmentScopeAll("Construction"), single<LoadcaseAssignmentScopeGoo>(scope).Value);

            scope.Params.Input[2].RemoveAllSources();
            // Giving only the end loadcase, with neither a start loadcase nor an analysis, is
            // refused.
            Host.input<Param_String>(doc, scope, 1, "Snow");
            doc.NewSolution(true);
            Assert.Equal(new[] { "\"Loadcase to\" can only be specified together with \"Loadcase\" to form a loadcase range." }, Host.messages(scope));
            Assert.Empty(Host.output(scope, 0));
        }
    }
}
