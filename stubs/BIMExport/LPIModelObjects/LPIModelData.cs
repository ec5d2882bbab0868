// Replacement of LORVILOR's BIMExport library (small working replacement): the model being built
// (analyses and loadcases, members, rigid links, utilities and the attribute collections).
using System.Collections.Generic;
using System.Linq;
using BIMExport.Common;
using BIMExport.Logging;
using BIMExport.LPIGeometry;

namespace BIMExport.LPIModelObjects
{
    public class LPIModelData
    {
        public LPIModelData(LPIUnitSet unitSet, LPIAnalysisCategory analysisCategory)
        {
            this.unitSet = unitSet;
            this.analysisCategory = analysisCategory;
        }

        public LPIUnitSet unitSet { get; }
        public LPIAnalysisCategory analysisCategory { get; }
        public string baseAnalysis { get; private set; }
        public List<LPIAnalysis> analyses { get; } = new List<LPIAnalysis>();
        public List<LPIPointMember> pointMembers { get; } = new List<LPIPointMember>();
        public List<LPILineMember> lineMembers { get; } = new List<LPILineMember>();
        public List<LPISurfaceMember> surfaceMembers { get; } = new List<LPISurfaceMember>();
        public List<LPIVolumeMember> volumeMembers { get; } = new List<LPIVolumeMember>();
        public List<LPIRigidLink> rigidLinks { get; } = new List<LPIRigidLink>();
        public List<LPIBeamShellSliceResultants> utilities { get; } = new List<LPIBeamShellSliceResultants>();
        public List<LPITendonProfile> tendonProfiles { get; } = new List<LPITendonProfile>();

        public bool hasMembers => allMembers.Any();

        public IEnumerable<LPIMember> allMembers => pointMembers.Cast<LPIMember>().Concat(lineMembers).Concat(surfaceMembers).Concat(volumeMembers);

        // Rigid link properties are derived from the materials of the model, so it needs at least one.
        public bool canCalculateRigidLinkProperties => materials.Any(m => m is LPIIsotropicMaterial || (m is LPILibraryMaterial l && l.associatedMaterial != null));

        #region Analyses and loadcases

        public IEnumerable<LPILoadcase> loadcases => analyses.SelectMany(a => a.loadcases);

        static void checkName(string name, string kind)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new RestrictedByLPIException($"{kind} name cannot be empty.");
            }
            if (name.Contains("\"") || name.Contains("\n"))
            {
                throw new RestrictedByLPIException($"{kind} name \"{name}\" contains characters that are not allowed.");
            }
        }

        public LPIAnalysis addAnalysis(string name)
        {
            checkName(name, "Analysis");
            if (existsAnalysis(name))
            {
                throw new RestrictedByLPIException($"Analysis {name} is defined more than once.");
            }
            var analysis = new LPIAnalysis(name);
            analyses.Add(analysis);
            return analysis;
        }

        public LPILoadcase addLoadcase(string name, string analysisName)
        {
            checkName(name, "Loadcase");
            LPIAnalysis analysis = analyses.FirstOrDefault(a => a.name == analysisName);
            if (analysis == null)
            {
                throw new RestrictedByLPIException($"Analysis {analysisName} of loadcase {name} does not exist.");
            }
            if (existsLoadcase(name))
            {
                throw new RestrictedByLPIException($"Loadcase {name} is defined more than once. Loadcase names must be unique in the model.");
            }
            var loadcase = new LPILoadcase(name);
            analysis.loadcases.Add(loadcase);
            return loadcase;
        }

        public void setBaseAnalysis(string name)
        {
            if (!existsAnalysis(name))
            {
                throw new RestrictedByLPIException($"Base analysis {name} does not exist.");
            }
            baseAnalysis = name;
        }

        public bool existsAnalysis(string name)
        {
            return analyses.Any(a => a.name == name);
        }

        public bool existsLoadcase(string name)
        {
            return loadcases.Any(l => l.name == name);
        }

        public string getAnalysisFromLoadcase(string loadcase)
        {
            return analyses.FirstOrDefault(a => a.loadcases.Any(l => l.name == loadcase))?.name;
        }

        int loadcaseIndex(string loadcase)
        {
            string analysis = getAnalysisFromLoadcase(loadcase);
            return analyses.First(a => a.name == analysis).loadcases.FindIndex(l => l.name == loadcase);
        }

        // False (with the reasons added to messages) when the scope names loadcases or analyses that do not exist,
        // or a range whose ends are in different analyses or in the wrong order.
        public bool validateLoadAssignmentScope(LPILoadcaseAssignmentScope scope, ref HashSet<(MessageSeverity, string)> messages)
        {
            int count = messages.Count;
            switch (scope)
            {
                case LPILoadcaseAssignmentScopeSpecific s:
                    if (!existsLoadcase(s.loadcaseName))
                    {
                        messages.Add((MessageSeverity.Error, $"Loadcase {s.loadcaseName} referenced in a load assignment does not exist in the model."));
                    }
                    break;
                case LPILoadcaseAssignmentScopeAll a:
                    if (!existsAnalysis(a.analysisName))
                    {
                        messages.Add((MessageSeverity.Error, $"Analysis {a.analysisName} referenced in a load assignment does not exist in the model."));
                    }
                    break;
                case LPILoadcaseAssignmentScopeRange r:
                    foreach (string lc in new[] { r.fromLoadcase, r.toLoadcase }.Where(l => l != null && !existsLoadcase(l)))
                    {
                        messages.Add((MessageSeverity.Error, $"Loadcase {lc} referenced in a load assignment does not exist in the model."));
                    }
                    if (messages.Count == count && r.toLoadcase != null)
                    {
                        if (getAnalysisFromLoadcase(r.fromLoadcase) != getAnalysisFromLoadcase(r.toLoadcase))
                        {
                            messages.Add((MessageSeverity.Error, $"Loadcases {r.fromLoadcase} and {r.toLoadcase} of a load assignment range belong to different analyses."));
                        }
                        else if (loadcaseIndex(r.toLoadcase) < loadcaseIndex(r.fromLoadcase))
                        {
                            messages.Add((MessageSeverity.Error, $"Loadcase {r.toLoadcase} comes before {r.fromLoadcase} in a load assignment range."));
                        }
                    }
                    break;
                default:
                    messages.Add((MessageSeverity.Error, "A load assignment has no loadcase scope."));
                    break;
            }
            return messages.Count == count;
        }

        public bool loadcaseAssignmentScopeContainsLoadcase(LPILoadcaseAssignmentScope scope, string loadcase)
        {
            if (!existsLoadcase(loadcase))
            {
                return false;
            }
            switch (scope)
            {
                case LPILoadcaseAssignmentScopeSpecific s:
                    return s.loadcaseName == loadcase;
                case LPILoadcaseAssignmentScopeAll a:
                    return getAnalysisFromLoadcase(loadcase) == a.analysisName;
                case LPILoadcaseAssignmentScopeRange r:
                    if (!existsLoadcase(r.fromLoadcase) || getAnalysisFromLoadcase(r.fromLoadcase) != getAnalysisFromLoadcase(loadcase))
                    {
                        return false;
                    }
                    int index = loadcaseIndex(loadcase);
                    return index >= loadcaseIndex(r.fromLoadcase) && (r.toLoadcase == null || (existsLoadcase(r.toLoadcase) && index <= loadcaseIndex(r.toLoadcase)));
                default:
                    return false;
            }
        }

        #endregion

        #region Members

        int nextId => allMembers.Count() + 1;

        public LPIPointMember createPointMember(LPIPoint point)
        {
            var member = new LPIPointMember(this, nextId, point);
            pointMembers.Add(member);
            return member;
        }

        public LPILineMember createLineMember(LPICurve curve)
        {
            var member = new LPILineMember(this, nextId, curve);
            lineMembers.Add(member);
            return member;
        }

        public LPISurfaceMember createSurfaceMember(LPISurface surface)
        {
            var member = new LPISurfaceMember(this, nextId, surface);
            surfaceMembers.Add(member);
            return member;
        }

        public LPIVolumeMember createVolumeMember(LPIVolume volume)
        {
            var member = new LPIVolumeMember(this, nextId, volume);
            volumeMembers.Add(member);
            return member;
        }

        // The point member at point; one is created when point is a node of the model (an end point of a member's
        // curve), as point loads and supports go to line member end points.
        public LPIPointMember getPointMemberAt(LPIPoint point)
        {
            LPIPointMember member = pointMembers.FirstOrDefault(m => m.point.coincidesWith(point));
            IEnumerable<LPICurve> curves = lineMembers.Select(m => m.curve).Concat(edgeCurves);
            if (member == null && curves.Any(c => c.startPoint.coincidesWith(point) || c.endPoint.coincidesWith(point)))
            {
                member = createPointMember(point);
            }
            return member;
        }

        // Edge curves of the surface members and of the volume members' faces.
        IEnumerable<LPICurve> edgeCurves => surfaceMembers.SelectMany(m => m.surface.allCurves())
            .Concat(volumeMembers.SelectMany(m => m.volume.surfaces.SelectMany(s => s.allCurves())));

        // The line member on curve; one is created on a surface or volume face edge that coincides with curve (sharing
        // that edge curve, so the script writes one line feature for both), as line loads and supports go to edges.
        public LPILineMember getLineMemberAt(LPICurve curve)
        {
            LPILineMember member = lineMembers.FirstOrDefault(m => m.curve.coincidesWith(curve));
            LPICurve edge = member == null ? edgeCurves.FirstOrDefault(c => c.coincidesWith(curve)) : null;
            return edge == null ? member : createLineMember(edge);
        }

        public LPISurfaceMember getSurfaceMemberAt(LPISurface surface)
        {
            return surfaceMembers.FirstOrDefault(m => m.surface.coincidesWith(surface));
        }

        public void addRigidLink(LPIRigidLink link)
        {
            rigidLinks.Add(link);
        }

        public void addToModel(LPIBeamShellSliceResultants utility)
        {
            utilities.Add(utility);
        }

        public void addToModel(LPITendonProfile tendonProfile)
        {
            if (!tendonProfiles.Contains(tendonProfile))
            {
                tendonProfiles.Add(tendonProfile);
            }
        }

        #endregion

        #region Attribute collections (from the members' assignments, each value once)

        public IEnumerable<string> groups => allMembers.SelectMany(m => m.groupNames).Distinct();

        public List<LPISupport> supports => allMembers.SelectMany(m => m.supportAssignments).Select(s => s.support).Distinct().ToList();

        public List<LPILoad> loads => allMembers.SelectMany(m => m.loadAssignments).Select(l => l.load).Distinct().ToList();

        public List<LPIMaterial> materials => allMembers.SelectMany(m => m.materialAssignments).Select(a => a.material).Distinct().ToList();

        public List<LPIMesh> meshes => lineMembers.Where(m => m.lineMeshAssignment != null).Select(m => (LPIMesh)m.lineMeshAssignment.mesh)
                                                  .Concat(surfaceMembers.Select(m => m.mesh))
                                                  .Concat(volumeMembers.Select(m => m.mesh))
                                                  .Where(m => m != null).Distinct().ToList();

        public List<LPIGeometricLine> geometricAttributes => lineMembers.SelectMany(m => m.geometricAssignments).Select(g => g.geometric)
                                                                        .OfType<LPIGeometricLine>().Distinct().ToList();

        public List<LPIGeometricSurface> surfaceGeometricAttributes => surfaceMembers.SelectMany(m => m.geometricAssignments).Select(g => g.geometric)
                                                                                     .OfType<LPIGeometricSurface>().Distinct().ToList();

        public List<LPISection> sections => geometricAttributes.Select(g => g.startSection).Where(s => s != null).Distinct().ToList();

        // No member kind assigns local coordinate systems yet.
        public List<LPIAttribute> localCoordinateSystems => new List<LPIAttribute>();

        public List<LPIAttribute> activateDeactivateAttributes => allMembers.SelectMany(m => m.activateDeactivateAssignments).Select(a => a.attribute)
                                                                            .Where(a => a != null).Distinct().ToList();

        public List<LPIReferredAttribute> referredAttributes => allMembers.SelectMany(m => m.referredAttributes).Distinct().ToList();

        public List<LPICustomAttribute> customAttributes => allMembers.SelectMany(m => m.customAttributes).Distinct().ToList();

        #endregion
    }
}
