using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.Common;
using BIMExport.Common;
using BIMExport.Converter;
using BIMExport.Logging;
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.LiveUpdate;
using pelrora.Properties;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelrora.Converter
{
    /// <summary>
    /// Contians methods to convert GHModelData into the LPI format.
    /// </summary>
    class GHToLpiModelDataConverter {
        /// <summary>
        /// Converted members, both ends of rigid links and slice-resultant lines join a group built
        /// from this prefix and the id of the component that produced them. All objects from one
        /// component can therefore be found by that group.
        /// </summary>
        internal const string AUTO_GROUP_PREFIX = "GH_Auto_";
        internal static string getAutoGroupName(Guid id) {
            return AUTO_GROUP_PREFIX + id.toFlattenedString();
        }

        /// <summary>
        /// Converts the supplied supprt assignment goos into ConvertedSupportAssignment.
        /// Point and line supports with the same target analysis or loadcase are combined into one object.
        /// </summary>
        /// <param name="assignments"></param>
        /// <returns></returns>
        internal static List<ValueTuple<ConvertedSupportAssignment, Guid>> convertSupportAssignments(IEnumerable<IGH_Goo> assignments) {
            var suppAssignments = new List<ValueTuple<ConvertedSupportAssignment, Guid>>();
            foreach (IModificationAwareGoo assignment in assignments.Where(a => a is IModificationAwareGoo)) {
                if (assignment is AssignSupportPointGoo pointSuppGoo) {
                    // ToList converts every point before the support entries are built.
                    IEnumerable<ValueTuple<ConvertedSupportAssignment, Guid>> convertedPointSupports = pointSuppGoo.points.Select(p => GeometryConversions.rhinoPointToLPIPoint(p, true))
                                                           .ToList()
                                                           .Select(p => (
                                                                        new ConvertedSupportAssignmentPoint(p,
                                                                                                            pointSuppGoo.Value,
                                                                                                            pointSuppGoo.assignmentTarget,
                                                                                                            pointSuppGoo.targetName) as ConvertedSupportAssignment,
                                                                        assignment.componentId));
                    suppAssignments.AddRange(convertedPointSupports);
                } else if (assignment is AssignSupportLineGoo lineSuppGoo) {
                    IEnumerable<ValueTuple<ConvertedSupportAssignment, Guid>> convertedLineSupports = GeometryConversions.rhinoCurvesToLPICurves(lineSuppGoo.curves.ToArray())
                                                                              .Select(c => (
                                                                                            new ConvertedSupportAssignmentLine(c,
                                                                                                                                lineSuppGoo.Value,
                                                                                                                                lineSuppGoo.assignmentTarget,
                                                                                                                                lineSuppGoo.targetName) as ConvertedSupportAssignment,
                                                                                            assignment.componentId));
                    suppAssignments.AddRange(convertedLineSupports);
                } else if (assignment is AssignSupportAreaGoo areaSuppGoo) {
                    // Null breps are skipped, and messages from the brep conversion are discarded
                    // here.
                    foreach (Brep brep in areaSuppGoo.breps.Where(b => b != null)) {
                        IEnumerable<LPISurface> surfaces = GeometryConversions.rhinoBrepToLPISurfaces(brep, out List<(GH_RuntimeMessageLevel, string)> _)
                                                                              .Select(tup => tup.Item1);
                        suppAssignments.AddRange(surfaces.Select(s =>
                                                (new ConvertedSupportAssignmentSurface(s,
                                                                                      areaSuppGoo.Value,
                                                                                      areaSuppGoo.assignmentTarget,
                                                                                      areaSuppGoo.targetName) as ConvertedSupportAssignment,
                                                assignment.componentId)));
                    }
                }
            }
            return suppAssignments;
        }

        /// <summary>
        /// Converts the given GH load assignement goos into ConvertedLoadAssignment.
        /// </summary>
        /// <param name="assignments"></param>
        /// <returns></returns>
        internal static List<ValueTuple<ConvertedLoadAssignment, Guid>> convertLoadAssignments(IEnumerable<IGH_Goo> assignments) {
            var loadAssignments = new List<ValueTuple<ConvertedLoadAssignment, Guid>>();
            foreach (IModificationAwareGoo assignment in assignments.Where(a => a is IModificationAwareGoo)) {
                if (assignment is AssignLoadPointGoo pointLoadGoo) {
                    List<LPIPoint> convertedPoints = pointLoadGoo.points.Select(p => GeometryConversions.rhinoPointToLPIPoint(p, true)).ToList();
                    LPIConcentratedPointLoad load = new LPIConcentratedPointLoad(pointLoadGoo.Value.loadValues, pointLoadGoo.Value.name);
                    loadAssignments.AddRange(convertedPoints.Select(p => 
                                                    (new ConvertedLoadAssignmentPoint(p, load, pointLoadGoo.loadcaseAssignmentScope) as ConvertedLoadAssignment, 
                                                    assignment.componentId)));
                }
                else if (assignment is AssignLoadLineGoo lineLoadGoo) {
                    List<LPICurve> convertedCurves = GeometryConversions.rhinoCurvesToLPICurves(lineLoadGoo.curves.ToArray());
                    LPIGlobalDistributedLineLoad lineLoad =
                        new LPIGlobalDistributedLineLoad(lineLoadGoo.Value.loadValues,
                                                        lineLoadGoo.Value.name);
                    loadAssignments.AddRange(convertedCurves.Select(c => 
                                                    (new ConvertedLoadAssignmentLine(c, lineLoad, lineLoadGoo.loadcaseAssignmentScope) as ConvertedLoadAssignment, 
                                                    assignment.componentId)));
                }
                else if (assignment is AssignLoadAreaGoo areaLoadGoo) {
                    LPIGlobalDistributedAreaLoad areaLoad =
                            new LPIGlobalDistributedAreaLoad(areaLoadGoo.Value.loadValues,
                                                                areaLoadGoo.Value.name);
                    foreach (Brep brep in areaLoadGoo.breps.Where(b => b != null)) {
                        IEnumerable<LPISurface> surfaces = GeometryConversions.rhinoBrepToLPISurfaces(brep, out List<(GH_RuntimeMessageLevel, string)> _)
                                                                              .Select(tup => tup.Item1);
                        loadAssignments.AddRange(surfaces.Select(s => 
                                                    (new ConvertedLoadAssignmentSurface(s,
                                                                                       areaLoad,
                                                                                       areaLoadGoo.loadcaseAssignmentScope) as ConvertedLoadAssignment,
                                                    assignment.componentId)));
                    }
                }
            }
            return loadAssignments;
        }

        public GHToLpiModelDataConverter() {

        }

        /// <summary>
        /// Being a set, an identical level and text pair reported for many members appears only
        /// once. Nothing in this class clears it, so messages accumulate across calls on the same
        /// instance.
        /// </summary>
        private HashSet<(GH_RuntimeMessageLevel, string)> m_conversionMessages = new HashSet<(GH_RuntimeMessageLevel, string)>();
        internal HashSet<(GH_RuntimeMessageLevel, string)> conversionMessages {
            get { return m_conversionMessages; }
        }

        /// <summary>
        /// True if any message collected so far on this instance has Error level.
        /// </summary>
        internal bool hasErrors {
            get {
                return conversionMessages.Any(m => m.Item1 == GH_RuntimeMessageLevel.Error);
            }
        }

        /// <summary>
        /// Converts a GHModelData instance into a LPIModelDataEx instance.
        /// </summary>
        /// <returns>A LPIModelDataEx instance representing the model in LPI format on succes, otherwise null.</returns>
        internal LPIModelDataEx convertLPIModelData(GHModelData modelData, HashSet<AutomatedMemberGroup> groupsToConvert = null) {
            LPIModelData lpiModelData = new LPIModelData(new LPIUnitSet(modelData.unitSet), modelData.analysisCategory);
            List<Goos.AnalysisGoo> baseAnalyses = modelData.analyses.Where(a => a.Value.isBase).ToList();
            bool multipleBaseAnalyses = baseAnalyses.Count > 1;

            foreach (AnalysisGoo analysisGoo in modelData.analyses) {
                // An analysis rejected by LPI is reported, but its loadcases are still attempted.
                try {
                    LPIAnalysis lpiAnalysis = lpiModelData.addAnalysis(analysisGoo.Value.name);
                    if (analysisGoo.Value.hasGravity) {
                        lpiAnalysis.addGravity();
                    }
                }
                catch (RestrictedByLPIException e) {
                    conversionMessages.Add((GH_RuntimeMessageLevel.Error, e.Message));
                }
                // Passed to getControlLPI so that only the first loadcase successfully added to
                // each analysis gets true. A rejected loadcase leaves the flag set for the next
                // one.
                bool first = true;
                foreach (LoadcaseGoo lcGoo in analysisGoo.Value.loadcases) {
                    try {
                        LPILoadcase lpiLoadcase = lpiModelData.addLoadcase(lcGoo.Value.name, analysisGoo.Value.name);
                        if (lcGoo.gravityFactor != null) {
                            lpiLoadcase.addGravity(lcGoo.gravityFactor.Value);
                        }
                        lpiLoadcase.addControls(lcGoo.getControlLPI(first, analysisGoo.Value.name));
                    }
                    catch (RestrictedByLPIException e) {
                        conversionMessages.Add((GH_RuntimeMessageLevel.Error, e.Message));
                        continue;
                    }
                    first = false;
                }
            }

            // The first base analysis in input order wins; any others only produce a warning.
            if (baseAnalyses.Count > 0) {
                string baseAnalysisName = baseAnalyses.First().Value.name;
                lpiModelData.setBaseAnalysis(baseAnalysisName);
                if (multipleBaseAnalyses) {
                    conversionMessages.Add((GH_RuntimeMessageLevel.Warning, $"Multiple analyses marked as base. {baseAnalysisName} will be treated as the base analysis."));
                }
            }

            List<ValueTuple<ConvertedLoadAssignment, Guid>> loadAssignments = convertLoadAssignments(modelData.assignments);

            // These queries are deferred. They run in the load assignment loops after the members
            // exist, and loadAssignments is not changed in between.
            IEnumerable<ConvertedLoadAssignmentPoint> pointLoadAssignments = loadAssignments.Where(la => la.Item1 is ConvertedLoadAssignmentPoint).Select(tup => tup.Item1).Cast<ConvertedLoadAssignmentPoint>();
            IEnumerable<ConvertedLoadAssignmentLine> lineLoadAssignments = loadAssignments.Where(la => la.Item1 is ConvertedLoadAssignmentLine).Select(tup => tup.Item1).Cast<ConvertedLoadAssignmentLine>();
            IEnumerable<ConvertedLoadAssignmentSurface> surfaceLoadAssignments = loadAssignments.Where(la => la.Item1 is ConvertedLoadAssignmentSurface).Select(tup => tup.Item1).Cast<ConvertedLoadAssignmentSurface>();
            // Each load assignment's loadcase scope is checked against the analyses and loadcases
            // added above. Messages are added only when validation fails, with their severity
            // mapped to GH levels.
            foreach (ValueTuple<ConvertedLoadAssignment, Guid> tup in loadAssignments) {
                var updatedLoadcaseScope = new HashSet<(MessageSeverity, string)>();
                if (!lpiModelData.validateLoadAssignmentScope(tup.Item1.loadcaseScope, ref updatedLoadcaseScope)) {
                    foreach ((MessageSeverity, string) message in updatedLoadcaseScope) {
                        conversionMessages.Add((Helpers.messageSeverityToGHMessageLevel(message.Item1), message.Item2));
                    }
                }
            }

            List<ValueTuple<ConvertedSupportAssignment, Guid>> suppAssignments = convertSupportAssignments(modelData.assignments);

            List<ConvertedSupportAssignmentPoint> pointSuppAssignments = suppAssignments.Where(la => la.Item1 is ConvertedSupportAssignmentPoint)
                                                                                        .Select(tup => tup.Item1)
                                                                                        .Cast<ConvertedSupportAssignmentPoint>()
                                                                                        .ToList();
            List<ConvertedSupportAssignmentLine> lineSuppAssignments = suppAssignments.Where(la => la.Item1 is ConvertedSupportAssignmentLine)
                                                                                       .Select(tup => tup.Item1)
                                                                                       .Cast<ConvertedSupportAssignmentLine>()
                                                                                       .ToList();
            List<ConvertedSupportAssignmentSurface> surfaceSuppAssignments = suppAssignments.Where(la => la.Item1 is ConvertedSupportAssignmentSurface)
                                                                                             .Select(tup => tup.Item1)
                                                                                             .Cast<ConvertedSupportAssignmentSurface>()
                                                                                             .ToList();
            foreach (ValueTuple<ConvertedSupportAssignment, Guid> tup in suppAssignments) {
                // A support with no target, or with an empty target name, needs no matching
                // loadcase or analysis.
                if (tup.Item1.assignmentTarget == SupportAssignmentTarget.None) {
                    continue;
                }

                if (tup.Item1.assignmentTarget == SupportAssignmentTarget.Loadcase) {
                    if (!string.IsNullOrEmpty(tup.Item1.targetName) && !lpiModelData.existsLoadcase(tup.Item1.targetName)) {
                        conversionMessages.Add((GH_RuntimeMessageLevel.Error, $"Support assignment loadcase {tup.Item1.targetName} has not been defined."));
                    }
                } else if (tup.Item1.assignmentTarget == SupportAssignmentTarget.Analysis) {
                    if (!string.IsNullOrEmpty(tup.Item1.targetName) && !lpiModelData.existsAnalysis(tup.Item1.targetName)) {
                        conversionMessages.Add((GH_RuntimeMessageLevel.Error, $"Support assignment analysis {tup.Item1.targetName} has not been defined."));
                    }
                }
            }

            // Stops before any member is created if analyses, loadcases, load scopes or support
            // targets produced an error. This also means getLoadcaseName below only sees analysis
            // names that exist.
            if (hasErrors) {
                return null;
            }

            foreach (PointMemberGoo member in modelData.members.Where(m => m is PointMemberGoo)) {
                // When groupsToConvert is given, members from components not listed in it are
                // skipped.
                if (groupsToConvert != null && !groupsToConvert.Any(g => g.groupId.Equals(member.componentId))) {
                    continue;
                }
                LPIPointMember pointMember = lpiModelData.createPointMember(member.Value.point);
                if (member.Value.otherAttributes != null) {
                    assignOtherAttributes(lpiModelData, pointMember, member.Value.otherAttributes);
                }
                if (member.Value.groupNames != null) {
                    foreach (string groupName in member.Value.groupNames) {
                        if (!string.IsNullOrEmpty(groupName)) {
                            pointMember.addToGroup(groupName);
                        }
                    }
                }
                string autoGroupName = getAutoGroupName(member.componentId);
                pointMember.addToGroup(autoGroupName);
            }
            // Maps each LPI curve to a Rhino curve, and the first entry for a curve wins. Line
            // members run first and keep their original Rhino curve. Boundary curves of surfaces
            // and volumes are converted only when not already present.
            Dictionary<LPICurve, Curve> lpiCurveLinkDict = new Dictionary<LPICurve, Curve>();
            foreach (LineMemberGoo member in modelData.members.Where(m => m is LineMemberGoo)) {
                if (groupsToConvert != null && !groupsToConvert.Any(g => g.groupId.Equals(member.componentId))) {
                    continue;
                }
                if (!lpiCurveLinkDict.ContainsKey(member.Value.curve)) {
                    lpiCurveLinkDict.Add(member.Value.curve, member.rhinoCurve);
                }
                List<ValueTuple<LPIGeometricLine, string>> geometricLines = new List<ValueTuple<LPIGeometricLine, string>>();
                if (member.Value.sections != null) {
                    foreach (SectionGoo sectGoo in member.Value.sections) {
                        LPIGeometricLine geomLine = new LPIGeometricLine(sectGoo.Value.name, sectGoo.Value);
                        geomLine.setEccentricity(sectGoo.ey, sectGoo.ez);
                        // Assignments incorrectly targeted to the base analysis will be assigned as stage independent
                        string geomLineAssignmentAnalysis = (string.IsNullOrEmpty(sectGoo.analysis) && !string.IsNullOrEmpty(lpiModelData.baseAnalysis)) ? lpiModelData.baseAnalysis : sectGoo.analysis;
                        geometricLines.Add((geomLine, geomLineAssignmentAnalysis));
                    }
                    // An empty analysis means stage-independent. That section and the one for the
                    // base analysis both apply in the base analysis, so they must agree
                    // geometrically.
                    SectionGoo independentSect = member.Value.sections.FirstOrDefault(s => string.IsNullOrEmpty(s.analysis));

                    SectionGoo baseSection = member.Value.sections.FirstOrDefault(s => string.Equals(s.analysis, lpiModelData.baseAnalysis));
                    if (independentSect != null && baseSection != null && !independentSect.geometricAssignmentEquals(baseSection)) {
                        conversionMessages.Add((GH_RuntimeMessageLevel.Error, "Line member is assigned different sections in the base analysis. Check all section assignments."));
                    }
                }
                LPILineMember lineMember = lpiModelData.createLineMember(member.Value.curve);
                if (member.Value.materials != null) {
                    foreach (MaterialGoo matGoo in member.Value.materials) {
                        // An empty analysis name assigns the material independent of stage. A
                        // named analysis must exist; otherwise the material is skipped and an
                        // error recorded.
                        string analysisName = string.IsNullOrEmpty(matGoo.analysis) ? string.Empty : matGoo.analysis;
                        if (string.IsNullOrEmpty(analysisName) || lpiModelData.existsAnalysis(analysisName)) {
                            lineMember.assignMaterial(matGoo.Value, analysisName);
                        }
                        else {
                            conversionMessages.Add((GH_RuntimeMessageLevel.Error, $"Analysis {analysisName} referenced in material assignment does not exist in the model."));
                        }
                    }
                }
                if (geometricLines != null) {
                    foreach ((LPIGeometricLine lpiLine, string analysis) tup in geometricLines) {
                        LPIGeometricLine lpiLine = tup.lpiLine;
                        string analysisName = tup.analysis ?? string.Empty;
                        if (string.IsNullOrEmpty(analysisName) || lpiModelData.existsAnalysis(analysisName)) {
                            lineMember.assignGeometricAttribute(lpiLine, analysisName);
                        }
                        else {
                            conversionMessages.Add((GH_RuntimeMessageLevel.Error, $"Analysis {analysisName} referenced in section assignment does not exist in the model."));
                        }
                    }
                }
                if (member.Value.mesh != null) {
                    // The mesh type's analysis category must include the model's category.
                    // Otherwise the mesh is not assigned and an error is recorded.
                    if (member.Value.mesh.Value.type.getData().AnalysisCategory.HasFlag(modelData.analysisCategory)) {
                        // Without a beta angle the mesh is assigned with 0.0.
                        if (member.Value.mesh.betaAngle != null) {
                            lineMember.assignLineMesh(member.Value.mesh.Value, member.Value.mesh.betaAngle.Value);
                        }
                        else {
                            lineMember.assignLineMesh(member.Value.mesh.Value, 0.0);
                        }
                    }
                    else {
                        conversionMessages.Add((GH_RuntimeMessageLevel.Error, $"Line mesh analysis category must match with the model's analysis category."));
                    }
                }
                if (member.Value.otherAttributes != null) {
                    assignOtherAttributes(lpiModelData, lineMember, member.Value.otherAttributes);
                }
                if (member.Value.groupNames != null) {
                    foreach (string groupName in member.Value.groupNames) {
                        if (!string.IsNullOrEmpty(groupName)) {
                            lineMember.addToGroup(groupName);
                        }
                    }
                }
                string autoGroupName = getAutoGroupName(member.componentId);
                lineMember.addToGroup(autoGroupName);
            }
            Dictionary<LPISurface, BrepFace> lpiSurfaceLinkDict = new Dictionary<LPISurface, BrepFace>();
            foreach (SurfaceMemberGoo member in modelData.members.Where(m => m is SurfaceMemberGoo)) {
                if (groupsToConvert != null && !groupsToConvert.Any(g => g.groupId.Equals(member.componentId))) {
                    continue;
                }
                // Same first-entry-wins rule as for curves: a surface shared by several members
                // keeps the first Rhino face.
                if (!lpiSurfaceLinkDict.ContainsKey(member.Value.surface)) {
                    lpiSurfaceLinkDict.Add(member.Value.surface, member.rhinoFace);
                }
                foreach (LPICurve c in member.Value.surface.allCurves()) {
                    if (!lpiCurveLinkDict.ContainsKey(c)) {
                        lpiCurveLinkDict.Add(c, GeometryConversions.lpiCurveToRhinoCurve(c, false));
                    }
                }
                LPISurfaceMember surfaceMember = lpiModelData.createSurfaceMember(member.Value.surface);
                if (member.Value.materials != null) {
                    foreach (MaterialGoo matGoo in member.Value.materials) {
                        string analysisName = matGoo.analysis == null ? string.Empty : matGoo.analysis;
                        if (string.IsNullOrEmpty(analysisName) || lpiModelData.existsAnalysis(analysisName)) {
                            surfaceMember.assignMaterial(matGoo.Value, analysisName);
                        }
                        else {
                            conversionMessages.Add((GH_RuntimeMessageLevel.Error, $"Analysis {analysisName} referenced in material assignment does not exist in the model."));
                        }
                    }
                }
                if (member.Value.sections != null) {
                    foreach (SurfaceSectionGoo sectGoo in member.Value.sections) {
                        string analysisName = string.IsNullOrEmpty(sectGoo.analysis) ? string.Empty : sectGoo.analysis;
                        if (string.IsNullOrEmpty(analysisName) || lpiModelData.existsAnalysis(analysisName)) {
                            surfaceMember.assignGeometricAttribute(sectGoo.Value, analysisName);
                        }
                        else {
                            conversionMessages.Add((GH_RuntimeMessageLevel.Error, $"Analysis {analysisName} referenced in section assignment does not exist in the model."));
                        }
                    }
                    SurfaceSectionGoo independentSect = member.Value.sections.FirstOrDefault(s => string.IsNullOrEmpty(s.analysis));
                    SurfaceSectionGoo baseSection = member.Value.sections.FirstOrDefault(s => string.Equals(s.analysis, lpiModelData.baseAnalysis));
                    if (independentSect != null && baseSection != null && !independentSect.geometricAssignmentEquals(baseSection)) {
                        conversionMessages.Add((GH_RuntimeMessageLevel.Error, "Surface member is assigned different sections in the base analysis. Check all surface section assignments."));
                    }
                }
                if (member.Value.surfaceMesh != null) {
                    if (member.Value.surfaceMesh.type.getData().AnalysisCategory.HasFlag(modelData.analysisCategory)) {
                        surfaceMember.assignMesh(member.Value.surfaceMesh);
                    }
                    else {
                        conversionMessages.Add((GH_RuntimeMessageLevel.Error, $"Surface mesh analysis category must match with the model's analysis category."));
                    }
                }
                if (member.Value.otherAttributes != null) {
                    assignOtherAttributes(lpiModelData, surfaceMember, member.Value.otherAttributes);
                }
                if (member.Value.groupNames != null) {
                    foreach (string groupName in member.Value.groupNames) {
                        if (!string.IsNullOrEmpty(groupName)) {
                            surfaceMember.addToGroup(groupName);
                        }
                    }
                }
                string autoGroupName = getAutoGroupName(member.componentId);
                surfaceMember.addToGroup(autoGroupName);
            }
            foreach (VolumeMemberGoo member in modelData.members.Where(m => m is VolumeMemberGoo)) {
                if (groupsToConvert != null && !groupsToConvert.Any(g => g.groupId.Equals(member.componentId))) {
                    continue;
                }
                // Volume faces and their boundary curves join the link dictionaries only when not
                // already present.
                foreach ((LPISurface surface, BrepFace rhinoBrepFace) tup in member.rhinoBrepFaceMap) {
                    if (!lpiSurfaceLinkDict.ContainsKey(tup.surface)) {
                        lpiSurfaceLinkDict.Add(tup.surface, tup.rhinoBrepFace);
                    }
                    foreach (LPICurve c in tup.surface.allCurves()) {
                        if (!lpiCurveLinkDict.ContainsKey(c)) {
                            lpiCurveLinkDict.Add(c, GeometryConversions.lpiCurveToRhinoCurve(c, false));
                        }
                    }
                }
                LPIVolumeMember volumeMember = lpiModelData.createVolumeMember(member.Value.volume);
                if (member.Value.materials != null) {
                    foreach (MaterialGoo matGoo in member.Value.materials) {
                        string analysisName = matGoo.analysis == null ? string.Empty : matGoo.analysis;
                        if (string.IsNullOrEmpty(analysisName) || lpiModelData.existsAnalysis(analysisName)) {
                            volumeMember.assignMaterial(matGoo.Value, analysisName);
                        }
                        else {
                            conversionMessages.Add((GH_RuntimeMessageLevel.Error, $"Analysis {analysisName} referenced in material assignment does not exist in the model."));
                        }
                    }
                }
                if (member.Value.volumeMesh != null) {
                    volumeMember.assignMesh(member.Value.volumeMesh);
                }
                if (member.Value.otherAttributes != null) {
                    assignOtherAttributes(lpiModelData, volumeMember, member.Value.otherAttributes);
                }
                if (member.Value.groupNames != null) {
                    foreach (string groupName in member.Value.groupNames) {
                        if (!string.IsNullOrEmpty(groupName)) {
                            volumeMember.addToGroup(groupName);
                        }
                    }
                }
                string autoGroupName = getAutoGroupName(member.componentId);
                volumeMember.addToGroup(autoGroupName);
            }

            // Loads and supports are attached only after all members exist, by looking up the
            // member at the assignment's point, curve or surface. Assignments with no member there
            // stay uncounted and are reported below.
            var loadAssignmentsAssigned = 0;
            foreach (ConvertedLoadAssignmentPoint pointLoadAssignment in pointLoadAssignments) {
                LPIPointMember memberAtPoint = lpiModelData.getPointMemberAt(pointLoadAssignment.point);
                if (memberAtPoint != null) {
                    memberAtPoint.assignLoad(new LPILoadAssignment(pointLoadAssignment.load, pointLoadAssignment.loadcaseScope));
                    loadAssignmentsAssigned++;
                }
            }
            foreach (ConvertedLoadAssignmentLine lineLoadAssignment in lineLoadAssignments) {
                LPILineMember memberAtCurve = lpiModelData.getLineMemberAt(lineLoadAssignment.curve);
                if (memberAtCurve != null) {
                    memberAtCurve.assignLoad(new LPILoadAssignment(lineLoadAssignment.load, lineLoadAssignment.loadcaseScope));
                    loadAssignmentsAssigned++;
                }
            }
            foreach (ConvertedLoadAssignmentSurface surfaceLoadAssignment in surfaceLoadAssignments) {
                LPISurfaceMember memberAtSurface = lpiModelData.getSurfaceMemberAt(surfaceLoadAssignment.surface);
                if (memberAtSurface != null) {
                    memberAtSurface.assignLoad(new LPILoadAssignment(surfaceLoadAssignment.load, surfaceLoadAssignment.loadcaseScope));
                    loadAssignmentsAssigned++;
                }
            }

            var suppAssignmentsAssigned = 0;
            // Spring distribution follows the geometry: Distributed for points, Row for lines,
            // Grid for surfaces.
            foreach (ConvertedSupportAssignmentPoint pointSuppAssignment in pointSuppAssignments) {
                LPIPointMember memberAtPoint = lpiModelData.getPointMemberAt(pointSuppAssignment.point);
                if (memberAtPoint != null) {
                    memberAtPoint.assignSupport(new LPISupportAssignment(pointSuppAssignment.support,
                                                                         getLoadcaseName(lpiModelData, pointSuppAssignment.assignmentTarget, pointSuppAssignment.targetName),
                                                                         LPISupportSpringDistribution.Distributed));
                    suppAssignmentsAssigned++;
                }
            }
            foreach (ConvertedSupportAssignmentLine lineSuppAssignment in lineSuppAssignments) {
                LPILineMember memberAtCurve = lpiModelData.getLineMemberAt(lineSuppAssignment.curve);
                if (memberAtCurve != null) {
                    memberAtCurve.assignSupport(new LPISupportAssignment(lineSuppAssignment.support,
                                                                         getLoadcaseName(lpiModelData, lineSuppAssignment.assignmentTarget, lineSuppAssignment.targetName),
                                                                         LPISupportSpringDistribution.Row));
                    suppAssignmentsAssigned++;
                }
            }
            foreach (ConvertedSupportAssignmentSurface surfaceSuppAssignment in surfaceSuppAssignments) {
                LPISurfaceMember memberAtSurface = lpiModelData.getSurfaceMemberAt(surfaceSuppAssignment.surface);
                if (memberAtSurface != null) {
                    memberAtSurface.assignSupport(new LPISupportAssignment(surfaceSuppAssignment.support,
                                                                           getLoadcaseName(lpiModelData, surfaceSuppAssignment.assignmentTarget, surfaceSuppAssignment.targetName),
                                                                           LPISupportSpringDistribution.Grid));
                    suppAssignmentsAssigned++;
                }
            }

            // Rigid links run after all members are created, because the converter maps link ends
            // onto existing members.
            LPIRigidLinkConverter rigidLinkConverter = new LPIRigidLinkConverter(lpiModelData);
            var rigidLinkConvertFail = 0;
            var rigidLinkZeroLength = 0;
            foreach (RigidLinkGoo link in modelData.members.Where(m => m is RigidLinkGoo)) {
                LPIPoint lp1 = GeometryConversions.rhinoPointToLPIPoint(link.Value.point1, true);
                LPIPoint lp2 = GeometryConversions.rhinoPointToLPIPoint(link.Value.point2, true);
                // Coincident end points give a zero-length link, which is counted and discarded
                // instead of converted.
                if (lp1.coincidesWith(lp2)) {
                    rigidLinkZeroLength++;
                    continue;
                }
                LPIRigidLink convertedLink = rigidLinkConverter.getConvertedRigidLink(lp1, lp2);
                if (convertedLink != null) {
                    string groupName = getAutoGroupName(link.componentId);
                    // Both ends join the link component's auto group.
                    convertedLink.primary.addToGroup(groupName);
                    convertedLink.secondary.addToGroup(groupName);
                    lpiModelData.addRigidLink(convertedLink);
                }
                else {
                    rigidLinkConvertFail++;
                }
            }
            if (rigidLinkConvertFail > 0) {
                conversionMessages.Add((GH_RuntimeMessageLevel.Warning, $"{rigidLinkConvertFail} rigid links could not be mapped to any members in the model."));
            }
            if (rigidLinkZeroLength > 0) {
                conversionMessages.Add((GH_RuntimeMessageLevel.Warning, $"{rigidLinkZeroLength} rigid links have no length and were discarded."));
            }
            // Unique primary joint points are enforced only when the model has members and at
            // least one link. An error here does not make the result null.
            if (lpiModelData.hasMembers && lpiModelData.rigidLinks.Count > 0) {
                try {
                    rigidLinkConverter.setUniquePrimaryJointPointsForRigidLinks();
                }
                catch (LPIRigidLinkConverter.CouldNotCreateLinksWithUniquePrimaryPoints) {
                    conversionMessages.Add((GH_RuntimeMessageLevel.Error, BIMExport.Resources.CommonExportMessages.RigidLinksDoNotHaveUniquePrimaryPoints));
                }
                if (!lpiModelData.canCalculateRigidLinkProperties) {
                    conversionMessages.Add((GH_RuntimeMessageLevel.Warning, BIMExport.Resources.CommonExportMessages.CantCalculateRigidLinkMaterialProperties));
                }
            }

            // A slice-resultant utility reuses the line member already at each curve, or creates
            // one. Each line joins the utility's auto group before the lines are handed to the
            // utility.
            foreach (BeamShellSliceResultantsGoo utility in modelData.utilities.Where(u => u is BeamShellSliceResultantsGoo)) {
                if (groupsToConvert != null && !groupsToConvert.Any(g => g.groupId.Equals(utility.componentId))) {
                    continue;
                }
                List<LPILineMember> linesExisting = new List<LPILineMember>();
                foreach (LPICurve curve in utility.curves) {
                    LPILineMember lineMember = lpiModelData.getLineMemberAt(curve) ?? lpiModelData.createLineMember(curve);
                    lineMember.addToGroup(getAutoGroupName(utility.componentId));
                    linesExisting.Add(lineMember);
                }

                utility.Value.setLines(linesExisting);
                lpiModelData.addToModel(utility.Value);
            }

            // Tendon profiles are added regardless of groupsToConvert.
            foreach (TendonProfileGoo tendon in modelData.members.Where(m => m is TendonProfileGoo)) {
                lpiModelData.addToModel(tendon.Value);
            }

            // Example: 5 load assignments with 3 matched to members gives a warning that 2 were
            // ignored.
            var unassignedLoadAssignments = loadAssignments.Count - loadAssignmentsAssigned;
            if (unassignedLoadAssignments > 0) {
                conversionMessages.Add((GH_RuntimeMessageLevel.Warning, $"{unassignedLoadAssignments} load assignment(s) could not be matched to a member and were ignored."));
            }
            var unassignedSuppAssignments = suppAssignments.Count - suppAssignmentsAssigned;
            if (unassignedSuppAssignments > 0) {
                conversionMessages.Add((GH_RuntimeMessageLevel.Warning, $"{unassignedSuppAssignments} support assignment(s) could not be matched to a member and were ignored."));
            }

            return new LPIModelDataEx(lpiModelData, lpiCurveLinkDict, lpiSurfaceLinkDict);
        }

        /// <summary>
        /// Referred and custom attributes are passed through by type. An activate or deactivate
        /// part is assigned when either its value or its loadcase name is set. A loadcase name not
        /// in the model is reported as an error, but the attribute is still assigned.
        /// </summary>
        private void assignOtherAttributes(LPIModelData lpiModelData, LPIMember member, List<IGH_Goo> otherAttributes) {
            member.assignReferredAttributes(otherAttributes.Where(c => c is ReferredAttributeGoo).Cast<ReferredAttributeGoo>().Select(r => r.Value));
            member.assignCustomAttributes(otherAttributes.Where(c => c is CustomAttributeGoo).Cast<CustomAttributeGoo>().Select(r => r.Value));
            foreach (ActivateDeactivateGoo actDeactGoo in otherAttributes.Where(c => c is ActivateDeactivateGoo).Cast<ActivateDeactivateGoo>()) {
                (LPIActivate activate, string loadcaseName) = actDeactGoo.Value.activate;
                if (activate != null || loadcaseName != null) {
                    member.assignActivateAttribute(activate, loadcaseName);
                    if (!lpiModelData.existsLoadcase(loadcaseName)) {
                        conversionMessages.Add((GH_RuntimeMessageLevel.Error, $"Loadcase {loadcaseName} referenced in an activate/deactivate attribute does not exist in the model."));
                    }
                }
                (LPIDeactivate deactivate, string deactivateLoadcaseName) = actDeactGoo.Value.deactivate;
                if (deactivate != null || deactivateLoadcaseName != null) {
                    member.assignDeactivateAttribute(deactivate, deactivateLoadcaseName);
                    if (!lpiModelData.existsLoadcase(deactivateLoadcaseName)) {
                        conversionMessages.Add((GH_RuntimeMessageLevel.Error, $"Loadcase {deactivateLoadcaseName} referenced in an activate/deactivate attribute does not exist in the model."));
                    }
                }
            }
        }

        /// <summary>
        /// Maps a support target to the loadcase name stored on the support. None and an empty
        /// analysis name give null, and a loadcase target returns its name unchanged. An analysis
        /// target gives the name of that analysis's first loadcase, or null if the analysis has
        /// none.
        /// </summary>
        private string getLoadcaseName(LPIModelData lpiModelData, SupportAssignmentTarget assignmentTarget, string targetName) {
            if (assignmentTarget == SupportAssignmentTarget.None) {
                return null;
            }
            if (assignmentTarget == SupportAssignmentTarget.Loadcase) {
                return targetName;
            }
            else if (assignmentTarget == SupportAssignmentTarget.Analysis) {
                if (string.IsNullOrEmpty(targetName)) {
                    return null;
                }
                if (!lpiModelData.existsAnalysis(targetName)) {
                    // Callers in this file reach here only after unknown analysis names have
                    // produced an error and stopped the conversion before any member was created.
                    throw new InvalidOperationException("Analysis does not exist in the model.");
                }
                LPIAnalysis analysis = lpiModelData.analyses.FirstOrDefault(a => string.Equals(a.name, targetName));
                return analysis == null ? null : analysis.loadcases.FirstOrDefault()?.name;
            }
            // Any other target value throws.
            throw new NotSupportedException();
        }
    }
}
