/*
 * Draws a structural model in the Rhino viewport through Grasshopper's preview interface. It shows
 * swept section solids for line members, thickened slabs for surface members, grey lines for rigid
 * links, and arrows, arcs, springs and spirals for loads and supports, filtered by the active
 * loadcase. Each draw pass walks the members in point, line, surface, volume order and skips
 * members that are not active in the loadcase. It builds or fetches section breps from two static
 * caches shared by every instance, then prunes both caches to the keys that pass used. Symbol
 * spacing along curves and across faces comes from an average member size recomputed on each wire
 * pass, and problems met while building surface slabs are collected in a message list exposed
 * through an internal property.
 */
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.Common;
using pelrora.Converter;
using pelrora.DataModels;
using pelrora.Goos.Preview;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using LPIVector3d = BIMExport.Geometry.Vector3d;

namespace pelrora.Goos
{
    /// <summary>
    /// A Grasshopper Goo object for the LORVILOR model.
    /// </summary>
    public class ModelPreviewGoo : GH_Goo<IGH_Goo>, IGH_PreviewData
    {
        /// <summary>
        /// Shared by every instance, so equal keys from different previews reuse the same breps.
        /// Each entry maps a line member's curve, geometric assignment and mesh assignment to its
        /// swept solids, and a key is dropped whenever a pruning draw pass does not use it.
        /// </summary>
        private static Dictionary<LineMemberPreviewKey, List<Brep>> m_lineMemberPreviewCache = new Dictionary<LineMemberPreviewKey, List<Brep>>();
        /// <summary>
        /// Surface counterpart, keyed by Rhino face, thickness and eccentricity and holding one
        /// thickened brep. Only successful builds are stored here; a failure adds a message
        /// instead.
        /// </summary>
        private static Dictionary<SurfaceMemberPreviewKey, Brep> m_surfaceMemberPreviewCache = new Dictionary<SurfaceMemberPreviewKey, Brep>();

        /// <summary>
        /// Source model; the draw methods read its lpiModelData and its Rhino curve and face
        /// lookups, so it must be set before any draw call.
        /// </summary>
        private ModelGoo m_modelGoo;
        private double m_previewScale;
        /// <summary>
        /// Loadcase that filters members, loads and supports; when it is null, previewMemberLoads
        /// lets every load assignment through.
        /// </summary>
        private string m_activeLoadcase;
        /// <summary>
        /// These three switches gate loads, supports and sections; each is also combined with
        /// whether the model has anything of that kind.
        /// </summary>
        private bool m_previewLoads;
        private bool m_previewSupports;
        private bool m_previewSections;

        /// <summary>
        /// World X, Y and Z unit vectors. Index i serves translational entry i, and i - 3 serves
        /// rotational entry i, in load and support arrays.
        /// </summary>
        private readonly Vector3d[] m_previewDirections = new Vector3d[] {
                new Vector3d(1, 0, 0),
                new Vector3d(0, 1, 0),
                new Vector3d(0, 0, 1) };
        /// <summary>
        /// Cleared at the start of each draw pass and appended to when a surface slab cannot be
        /// built, so it reflects the latest pass only.
        /// </summary>
        private List<(GH_RuntimeMessageLevel level, string message)> m_previewMessages = new List<(GH_RuntimeMessageLevel level, string message)>();

        public ModelPreviewGoo()
        {
            Value = null;
        }

        /// <summary>
        /// Stores the model reference and display settings; nothing is computed until a draw call.
        /// </summary>
        public ModelPreviewGoo(ModelGoo model, double previewScale, string activeLoadcase, bool previewLoads, bool previewSupports, bool previewSections)
        {
            m_modelGoo = model;
            m_previewScale = previewScale;
            m_activeLoadcase = activeLoadcase;
            m_previewLoads = previewLoads;
            m_previewSupports = previewSupports;
            m_previewSections = previewSections;
        }

        public override bool IsValid => (Value != null);
        public override string TypeName => "Model preview";
        public override string TypeDescription => "Preview a LORVILOR model sections, loads and supports.";

        /// <summary>
        /// An empty box adds no extents to the viewport clipping box.
        /// </summary>
        public BoundingBox ClippingBox => BoundingBox.Empty;
        internal List<(GH_RuntimeMessageLevel level, string message)> previewMessages => m_previewMessages;

        /// <summary>
        /// Creates a new wrapper around the same model reference and settings; the model object
        /// itself is passed along as is.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            return new ModelPreviewGoo(m_modelGoo, m_previewScale, m_activeLoadcase, m_previewLoads, m_previewSupports, m_previewSections);
        }

        /// <summary>
        /// Returns an empty string, so the goo shows no text summary.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Handles two kinds of request: types assignable from this class receive Value, and types
        /// assignable from ModelGoo receive the wrapped model. Both branches report success even
        /// when they hand back default because the source is null; any other type fails.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(ModelPreviewGoo)))
            {
                if (Value == null)
                    target = default;
                else
                    target = (Q)(object)Value;

                return true;
            }
            if (typeof(Q).IsAssignableFrom(typeof(ModelGoo)))
            {
                if (m_modelGoo == null)
                    target = default;
                else
                    target = (Q)(object)m_modelGoo;

                return true;
            }
            target = default;
            return false;
        }

        /// <summary>
        /// Nothing converts into a preview; instances are only built through the constructor.
        /// </summary>
        public override bool CastFrom(object source)
        {
            return false;
        }

        /// <summary>
        /// Wire pass that draws section outlines, rigid links and all load and support symbols. It
        /// exits early when the display settings forbid drawing, or when no enabled category has
        /// content. For example, with previewLoads true but no loads, no supports and no members,
        /// nothing is drawn and the caches are left untouched.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            m_previewMessages.Clear();

            if (!canPreviewBasedOnSettings(args.Pipeline.IsDynamicDisplay))
                return;

            // Created for each pass; modelScale is recomputed each time and sets the sample
            // spacing of load and support symbols.
            PreviewPropsManager previewManager = new PreviewPropsManager(args, m_previewScale);
            double modelScale = getModelScale(m_modelGoo.Value.lpiModelData);

            bool enableLoads = m_modelGoo.Value.lpiModelData.loads.Any() && m_previewLoads;
            bool enableSupports = m_modelGoo.Value.lpiModelData.supports.Any() && m_previewSupports;
            bool enableSection = m_modelGoo.Value.lpiModelData.hasMembers && m_previewSections;

            if (!enableLoads && !enableSupports && !enableSection)
                return;

            // Keys touched by this pass; after the loop they decide which cache entries survive.
            List<LineMemberPreviewKey> usedLineMemberKeys = new List<LineMemberPreviewKey>();
            List<SurfaceMemberPreviewKey> usedSurfaceMemberKeys = new List<SurfaceMemberPreviewKey>();
            foreach (var member in getModelMembers(m_modelGoo.Value))
            {
                // Members outside the active loadcase get no sections, loads or supports.
                if (!member.isActiveInLoadcase(m_activeLoadcase))
                    continue;

                // Preview member's
                if (enableSection)
                {
                    if (member is LPILineMember lineMember)
                    {
                        LineMemberPreviewKey previewKey = previewLineMemberSectionWires(args, lineMember);
                        // A null key means there was no active line geometry or no profile to
                        // sweep, so nothing is recorded and the entry is pruned.
                        if (previewKey != null)
                            usedLineMemberKeys.Add(previewKey);
                    }
                    else if (member is LPISurfaceMember surfaceMember)
                    {
                        SurfaceMemberPreviewKey previewKey = previewSurfaceMemberSectionWires(args, surfaceMember);
                        if (previewKey != null)
                            usedSurfaceMemberKeys.Add(previewKey);
                    }
                }

                // Preview loads on members if required
                if (enableLoads)
                    previewMemberLoads(previewManager, modelScale, member);

                // Preview supports on members if required
                if (enableSupports)
                    previewMemberSupports(previewManager, modelScale, member);
            }

            // preview of rigid link
            if (enableSection)
            {
                // Rigid links are drawn under the section switch, as a grey line between the
                // primary and secondary points with a Z label at the midpoint.
                List<LPIRigidLink> rigidLinks = m_modelGoo.Value.lpiModelData.rigidLinks;

                for (int i = 0; i < rigidLinks.Count; i++)
                {
                    var rigidLink = rigidLinks[i];

                    var primaryPoint = GeometryConversions.lpiPtToRhinoPt(rigidLink.primary.point, false);
                    var secondPoint = GeometryConversions.lpiPtToRhinoPt(rigidLink.secondary.point, false);
                    args.Pipeline.DrawLine(new Line(primaryPoint, secondPoint), Color.FromArgb(255, 80, 80, 80));
                    previewManager.draw2dText("Z", (primaryPoint + secondPoint) / 2, Color.FromArgb(255, 80, 80, 80));
                }
            }

            // Tidy up the member preview cache
            if (enableSection)
                tidyUpMemberPreviewCache(usedLineMemberKeys, usedSurfaceMemberKeys);
        }

        /// <summary>
        /// Shaded pass that draws only section solids, with no symbols, and then prunes both caches
        /// to the members it drew.
        /// </summary>
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            m_previewMessages.Clear();

            if (!canPreviewBasedOnSettings(args.Pipeline.IsDynamicDisplay))
                return;

            // Sections must be both requested and present; loads and supports have no shaded form.
            if (!m_modelGoo.Value.lpiModelData.hasMembers || !m_previewSections)
                return;

            List<LineMemberPreviewKey> usedLineMemberKeys = new List<LineMemberPreviewKey>();
            List<SurfaceMemberPreviewKey> usedSurfaceMemberKeys = new List<SurfaceMemberPreviewKey>();
            foreach (var member in getModelMembers(m_modelGoo.Value))
            {

                if (!member.isActiveInLoadcase(m_activeLoadcase))
                    continue;

                if (member is LPILineMember lineMember)
                {
                    LineMemberPreviewKey previewKey = previewLineMemberSectionMeshes(args, lineMember);
                    usedLineMemberKeys.Add(previewKey);
                }
                else if (member is LPISurfaceMember surfaceMember)
                {
                    SurfaceMemberPreviewKey previewKey = previewSurfaceMemberSectionMeshes(args, surfaceMember);
                    usedSurfaceMemberKeys.Add(previewKey);
                }
            }

            // Tidy up the member preview cache
            tidyUpMemberPreviewCache(usedLineMemberKeys, usedSurfaceMemberKeys);
        }

        /// <summary>
        /// Fetches the member's cached or newly swept breps and outlines each one in the component
        /// colour. It returns the key so the caller can keep that cache entry alive.
        /// </summary>
        private LineMemberPreviewKey previewLineMemberSectionWires(GH_PreviewWireArgs args, LPILineMember member)
        {
            (LineMemberPreviewKey key, var breps) = getLineMemberPreviewBreps(member);

            if (breps == null)
                return null;

            foreach (var brep in breps)
            {
                args.Pipeline.DrawBrepWires(brep, args.Color);
            }

            return key;
        }

        /// <summary>
        /// Uses the same lookup as the wire version, but shades with the preview material.
        /// </summary>
        private LineMemberPreviewKey previewLineMemberSectionMeshes(GH_PreviewMeshArgs args, LPILineMember member)
        {
            (LineMemberPreviewKey key, var breps) = getLineMemberPreviewBreps(member);

            if (breps == null)
                return null;

            foreach (var brep in breps)
            {
                args.Pipeline.DrawBrepShaded(brep, args.Material);
            }

            return key;
        }

        /// <summary>
        /// Draws the single thickened slab; a null brep means no active surface geometry or a
        /// failed offset.
        /// </summary>
        private SurfaceMemberPreviewKey previewSurfaceMemberSectionMeshes(GH_PreviewMeshArgs args, LPISurfaceMember member)
        {
            (SurfaceMemberPreviewKey key, var brep) = getSurfaceMemberPreviewBrep(member);

            if (brep == null)
                return null;

            args.Pipeline.DrawBrepShaded(brep, args.Material);

            return key;
        }

        private SurfaceMemberPreviewKey previewSurfaceMemberSectionWires(GH_PreviewWireArgs args, LPISurfaceMember surfaceMember)
        {
            (SurfaceMemberPreviewKey key, var brep) = getSurfaceMemberPreviewBrep(surfaceMember);

            if (brep == null)
                return null;

            args.Pipeline.DrawBrepWires(brep, args.Color);

            return key;
        }

        /// <summary>
        /// Rebuilds both caches as new dictionaries holding only entries whose key appears in the
        /// used lists, which List.Contains tests with the key type's equality. Filling a new
        /// dictionary avoids removing entries from the one being enumerated, which would throw.
        /// With empty lists, both caches end up empty.
        /// </summary>
        private static void tidyUpMemberPreviewCache(List<LineMemberPreviewKey> lineMemberKeysUsed, List<SurfaceMemberPreviewKey> surfaceMemberKeysUsed)
        {
            // Line Member Preview Cache
            {
                var filteredCache = new Dictionary<LineMemberPreviewKey, List<Brep>>();
                foreach (var key in m_lineMemberPreviewCache.Keys)
                {
                    if (lineMemberKeysUsed.Contains(key))
                        filteredCache.Add(key, m_lineMemberPreviewCache[key]);
                }

                m_lineMemberPreviewCache = filteredCache;
            }

            // Surface Member Preview Cache
            {
                var filteredCache = new Dictionary<SurfaceMemberPreviewKey, Brep>();
                foreach (var key in m_surfaceMemberPreviewCache.Keys)
                {
                    if (surfaceMemberKeysUsed.Contains(key))
                        filteredCache.Add(key, m_surfaceMemberPreviewCache[key]);
                }

                m_surfaceMemberPreviewCache = filteredCache;
            }
        }

        /// <summary>
        /// True when dynamic fleshing is on, or when the pipeline is not in a dynamic redraw; the
        /// second operand reduces to !isDynamicDisplay. So with fleshing off, previews are hidden
        /// during dynamic redraws.
        /// </summary>
        private bool canPreviewBasedOnSettings(bool isDynamicDisplay)
        {
            return (PersistentSettings.Current.DynamicFleshing || (!PersistentSettings.Current.DynamicFleshing && !isDynamicDisplay));
        }

        /// <summary>
        /// Lazily yields point, line, surface, then volume members, reading each list by index, so
        /// all kinds flow through one loop.
        /// </summary>
        private IEnumerable<LPIMember> getModelMembers(LPIModelDataEx modelEx)
        {
            for (int i = 0; i < modelEx.lpiModelData.pointMembers.Count; i++)
            {
                yield return modelEx.lpiModelData.pointMembers[i];
            }
            for (int i = 0; i < modelEx.lpiModelData.lineMembers.Count; i++)
            {
                yield return modelEx.lpiModelData.lineMembers[i];
            }
            for (int i = 0; i < modelEx.lpiModelData.surfaceMembers.Count; i++)
            {
                yield return modelEx.lpiModelData.surfaceMembers[i];
            }
            for (int i = 0; i < modelEx.lpiModelData.volumeMembers.Count; i++)
            {
                yield return modelEx.lpiModelData.volumeMembers[i];
            }
        }

        /// <summary>
        /// Resolves the analysis tied to the active loadcase, takes the member's geometric
        /// assignment for it and requires a surface attribute; otherwise it returns (null, null).
        /// The key combines the Rhino face with thickness and eccentricity, so a change to any of
        /// them builds a new slab.
        /// </summary>
        private (SurfaceMemberPreviewKey key, Brep brep) getSurfaceMemberPreviewBrep(LPISurfaceMember member)
        {
            string activeAnalysis = m_modelGoo.Value.lpiModelData.getAnalysisFromLoadcase(m_activeLoadcase);

            // Get active geometric attribute.
            var geomAssignment = member.getGeometricAssignmentActiveInAnalysis(activeAnalysis);
            if (geomAssignment == null) { return (null, null);  }

            var geomAttribute = geomAssignment.geometric;
            if (!(geomAttribute is LPIGeometricSurface surfGeomAttribute))
                return (null, null);

            // Check brep cache
            var rhinoFace = m_modelGoo.Value.getRhinoFaceFor(member.surface);
            SurfaceMemberPreviewKey key = new SurfaceMemberPreviewKey(rhinoFace, surfGeomAttribute.thickness, surfGeomAttribute.eccentricity);
            Brep brep;
            if (m_surfaceMemberPreviewCache.ContainsKey(key))
            {
                brep = m_surfaceMemberPreviewCache[key];
            }
            else
            {
                brep = getSurfaceMemberPreviewBrep();
                if (brep == null)
                {
                    // The build failed, so this reports it and returns without caching, and the
                    // build is tried again on the next pass.
                    m_previewMessages.Add((GH_RuntimeMessageLevel.Error, "Some of the surface sections are not previewed because of the surface complexity."));
                    return (null, null);
                }

                m_surfaceMemberPreviewCache.Add(key, brep);
            }

            return (key, brep);

            Brep getSurfaceMemberPreviewBrep()
            {
                double tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                // Shifts the face by the negated eccentricity as a single surface, then thickens
                // that face by half the thickness on both sides into a solid, using the active
                // document's absolute tolerance. For example, thickness 0.2 and eccentricity 0.05
                // give a slab 0.2 thick, centred 0.05 from the original face against its offset
                // direction.
                Brep offsetBrep = Brep.CreateFromOffsetFace(rhinoFace, -surfGeomAttribute.eccentricity, tolerance, false, false);
                if (offsetBrep == null)
                    return null;
                Brep newBrep = Brep.CreateFromOffsetFace(offsetBrep.Faces.First(),
                                                         surfGeomAttribute.thickness / 2, tolerance, true, true);

                // Kept only when the builder returned a brep that passes isValid; otherwise null
                // signals failure to the caller.
                if (newBrep != null && newBrep.isValid(out var errors))
                    return newBrep;

                return null;
            }
        }

        /// <summary>
        /// Line counterpart: requires an active line geometric attribute and takes the model's
        /// Rhino curve, converting the curve directly when none is found. It then looks up or
        /// sweeps breps under a key of curve, geometric assignment and mesh assignment. A null
        /// result from the sweep is stored under the key as well.
        /// </summary>
        private (LineMemberPreviewKey key, List<Brep> breps) getLineMemberPreviewBreps(LPILineMember member)
        {
            string activeAnalysis = m_modelGoo.Value.lpiModelData.getAnalysisFromLoadcase(m_activeLoadcase);

            // Get active geometric attribute.
            var geomAssignment = member.getGeometricAssignmentActiveInAnalysis(activeAnalysis);
            if (geomAssignment == null) { return (null, null); }

            var geomAttribute = geomAssignment.geometric;
            if (!(geomAttribute is LPIGeometricLine lineGeomAttribute))
                return (null, null);

            var rhinoCurve = m_modelGoo.Value.getRhinoCurveFor(member.curve);

            if (rhinoCurve == null)
                rhinoCurve = GeometryConversions.lpiCurveToRhinoCurve(member.curve, false);

            // Check breps cache.
            LineMemberPreviewKey key = new LineMemberPreviewKey(rhinoCurve, geomAssignment, member.lineMeshAssignment);
            List<Brep> brep;
            if (m_lineMemberPreviewCache.ContainsKey(key))
            {
                brep = m_lineMemberPreviewCache[key];
            }
            else
            {
                brep = getLineMemberPreviewBreps(member.lineMeshAssignment);
                m_lineMemberPreviewCache.Add(key, brep);
            }

            return (key, brep);

            List<Brep> getLineMemberPreviewBreps(LPILineMeshAssignment lineMeshAssignment)
            {
                // Profile curves for the start section; null means there is no profile, and
                // nothing is swept.
                var sectionCurves = SectionPreviewServer.getSectionCurveFor(lineGeomAttribute.startSection);
                if (sectionCurves == null)
                    return null;

                List<Brep> allBreps = new List<Brep>();
                // The area centroid of the first curve sets the shift: subtract the centroid, then
                // add (ey, -ez). For example, centroid (0.1, 0.15), ey 0 and ez 0.05 give (-0.1,
                // -0.2, 0). Every curve gets the same shift, so the section loops stay aligned
                // with each other.
                var chCentroid = AreaMassProperties.Compute(sectionCurves[0]).Centroid;
                var offSetLength = new Vector3d(-chCentroid) + new Vector3d(lineGeomAttribute.ey, -lineGeomAttribute.ez, 0);
                foreach (var sectionCurve in sectionCurves)
                {
                    var transform = Transform.Translation(offSetLength);
                    sectionCurve.Transform(transform);

                    // Local frame at the curve start: the tangent is the member axis, the helper
                    // derives the y axis from it, and x is their cross product.
                    LPIVector3d zVec = GeometryConversions.rhinoVectorToLPIVector(rhinoCurve.TangentAtStart);
                    LPIVector3d yVec = BIMExport.GlobalHelpers.getYaxisFromXaxisAsMidas(zVec);
                    LPIVector3d xVec = zVec.crossProduct(yVec);

                    var yAxis = GeometryConversions.lpiVecToRhinoVec(yVec);
                    var xAxis = GeometryConversions.lpiVecToRhinoVec(xVec);

                    // A plane at the start point whose X is -y and whose Y is x; mapping WorldXY
                    // onto it stands the section across the member.
                    var plane = new Plane(rhinoCurve.PointAtStart, -yAxis, xAxis);
                    var planeTransform = Transform.PlaneToPlane(Plane.WorldXY, plane);
                    sectionCurve.Transform(planeTransform);

                    // Apply beta rotation.
                    if (lineMeshAssignment != null && lineMeshAssignment.betaAngle != 0)
                    {
                        var point = rhinoCurve.PointAtStart;
                        var axis = rhinoCurve.TangentAtStart;
                        axis *= -1;
                        // Beta is in degrees and is converted to radians, so 90 gives PI/2; it
                        // turns the section about the reversed start tangent through the start
                        // point.
                        var rotateTransform = Transform.Rotation(lineMeshAssignment.betaAngle * (Math.PI / 180), axis, point);
                        sectionCurve.Transform(rotateTransform);
                    }

                    {
                        // Sweeps the oriented section along the whole curve with the closed flag
                        // set and a tolerance of 0.1. Every returned brep is added, so one section
                        // curve can yield several breps.
                        var brep = Brep.CreateFromSweep(rhinoCurve, sectionCurve, true, 1e-1);
                        allBreps.AddRange(brep);
                    }
                }

                return allBreps;
            }
        }

        /// <summary>
        /// Draws each load assignment of a member. With an active loadcase, assignments whose scope
        /// excludes it are skipped; with none, all are drawn. Only three pairings are handled: a
        /// concentrated load on a point member, a global line load on a line member, and a global
        /// area load on a surface member. Any other pairing, including any load on a volume member,
        /// reaches the throw.
        /// </summary>
        private void previewMemberLoads(PreviewPropsManager previewManager, double modelScale, LPIMember member)
        {
            for (int lI = 0; lI < member.loadAssignments.Count; lI++)
            {
                var load = member.loadAssignments[lI];

                Func<string, bool> checkLoadIsAssignedToLoadcase = x => m_modelGoo.Value.lpiModelData.loadcaseAssignmentScopeContainsLoadcase(load.loadAssignmentScope, x);
                if (m_activeLoadcase != null && !checkLoadIsAssignedToLoadcase.Invoke(m_activeLoadcase))
                    continue;

                if (member is LPIPointMember pointMember)
                {
                    // Concentrated loads
                    if (load.load is LPIConcentratedPointLoad concLoad)
                    {
                        var rPt = GeometryConversions.lpiPtToRhinoPt(pointMember.point, false);

                        previewLoad(previewManager, rPt, concLoad.loadValues);
                        continue;
                    }
                }

                if (member is LPILineMember lineMember)
                {
                    // Line load
                    if (load.load is LPIGlobalDistributedLineLoad udlLoad)
                    {
                        // Prefers the model's Rhino curve and falls back to a direct conversion,
                        // as the section code does.
                        var rCurve = m_modelGoo.Value.getRhinoCurveFor(lineMember.curve);

                        if (rCurve == null)
                            rCurve = GeometryConversions.lpiCurveToRhinoCurve(lineMember.curve, false);

                        var curvePoints = getCurvePreviewPoints(rCurve, modelScale);

                        for (int i = 0; i < curvePoints.Count; i++)
                        {
                            var rPt = curvePoints[i];

                            previewLoad(previewManager, rPt, udlLoad.loadValues);
                        }
                        continue;
                    }
                }

                if (member is LPISurfaceMember surfaceMember)
                {
                    // Area distributed load
                    if (load.load is LPIGlobalDistributedAreaLoad areaLoad)
                    {
                        // Area loads repeat on a grid of points inside the face; a null face gives
                        // no points, so nothing is drawn.
                        var rFace = m_modelGoo.Value.getRhinoFaceFor(surfaceMember.surface);
                        foreach (var x in getSurfacePreviewPoints(rFace, modelScale))
                        {
                            previewLoad(previewManager, x, areaLoad.loadValues);
                        }
                        continue;
                    }
                }

                throw new Exception("Unsupported load type.");
            }
        }

        /// <summary>
        /// Draws the support active in the loadcase at the point, along sampled curve points, or
        /// over the face grid. Members with no active support draw nothing, and so do volume
        /// members.
        /// </summary>
        private void previewMemberSupports(PreviewPropsManager previewManager, double modelScale, LPIMember member)
        {
            var supportAssignment = member.getSupportAssignmentActiveInLoadcase(m_activeLoadcase);
            if (supportAssignment == null)
                return;

            if (member is LPIPointMember pointMember)
            {
                var rPt = GeometryConversions.lpiPtToRhinoPt(pointMember.point, false);

                previewSupport(previewManager, rPt, supportAssignment.support);

                return;
            }
            else if (member is LPILineMember lineMember)
            {
                var rCurve = m_modelGoo.Value.getRhinoCurveFor(lineMember.curve);

                if (rCurve == null)
                    rCurve = GeometryConversions.lpiCurveToRhinoCurve(lineMember.curve, false);

                var curvePoints = getCurvePreviewPoints(rCurve, modelScale);

                for (int i = 0; i < curvePoints.Count; i++)
                {
                    var rPt = curvePoints[i];

                    previewSupport(previewManager, rPt, supportAssignment.support);
                }

                return;
            }
            else if (member is LPISurfaceMember surfaceMember)
            {
                var rFace = m_modelGoo.Value.getRhinoFaceFor(surfaceMember.surface);
                foreach (var x in getSurfacePreviewPoints(rFace, modelScale))
                {
                    previewSupport(previewManager, x, supportAssignment.support);
                }

                return;
            }
        }

        /// <summary>
        /// Splits the curve into sub-curves and divides each by a count from
        /// getIntervalSegmentCount, including both ends, so each sub-curve gives count + 1 points.
        /// The target spacing is 0.4 times the model scale: scale 2 gives 0.8, and a sub-curve of
        /// length 5 then gives 7 segments and 8 points. Ends shared by adjacent sub-curves appear
        /// twice, and a null curve gives an empty list.
        /// </summary>
        private List<Point3d> getCurvePreviewPoints(Curve curve, double scale)
        {
            List<Point3d> points = new List<Point3d>();

            if (curve == null)
                return points;

            double maxSegmentLength = scale * 0.4;
            Curve[] subCurves = curve.GetSubCurves();
            foreach (Curve subCurve in subCurves)
            {
                int segmentCount = getIntervalSegmentCount(subCurve.GetLength(), maxSegmentLength);
                double[] values = subCurve.DivideByCount(segmentCount, true);
                for (int i = 0; i < values.Length; i++)
                {
                    points.Add(subCurve.PointAt(values[i]));
                }
            }

            return points;
        }

        /// <summary>
        /// Estimates a span for each parameter direction by averaging the lengths of two iso-curves
        /// taken at the domain minimum and maximum. It derives a count for each direction and
        /// samples the parameter grid from Helpers.divideInterval. Grid points that fall outside
        /// the trimmed face are dropped, so openings receive no symbols.
        /// </summary>
        List<Point3d> getSurfacePreviewPoints(BrepFace face, double scale)
        {
            List<Point3d> points = new List<Point3d>();

            if (face == null)
                return points;

            double maxSegmentLength = scale * 0.4;
            var c0_0 = face.IsoCurve(0, face.Domain(0).Min);
            var c0_1 = face.IsoCurve(0, face.Domain(0).Max);
            var l0_1 = (c0_0.GetLength() + c0_1.GetLength()) / 2;

            var c1_0 = face.IsoCurve(1, face.Domain(1).Min);
            var c1_1 = face.IsoCurve(1, face.Domain(1).Max);
            var l1_1 = (c1_0.GetLength() + c1_1.GetLength()) / 2;

            int segmentCount0 = getIntervalSegmentCount(l0_1, maxSegmentLength);
            int segmentCount1 = getIntervalSegmentCount(l1_1, maxSegmentLength);

            var values0 = Helpers.divideInterval(face.Domain(0), segmentCount0);
            var values1 = Helpers.divideInterval(face.Domain(1), segmentCount1);

            for (int i0 = 0; i0 < values0.Length; i0++)
            {
                for (int i1 = 0; i1 < values1.Length; i1++)
                {
                    double valueU = values0[i0];
                    double valueV = values1[i1];

                    if (face.IsPointOnFace(valueU, valueV) == PointFaceRelation.Exterior)
                        continue;

                    points.Add(face.PointAt(valueU, valueV));
                }
            }

            return points;
        }

        int getIntervalSegmentCount(double length, double maxSegmentLength)
        {
            // Length over maximum spacing, truncated, plus one, clamped to 3 through 10. For
            // example, 5 / 0.8 = 6.25 gives 7, a length of 0 gives 3, and 20 / 0.8 gives 10.
            return Math.Min(10, Math.Max(3, (int)(length / maxSegmentLength) + 1));
        }

        /// <summary>
        /// Reads six support states. Entries 0 to 2 draw an arrow if fixed or a spring if sprung,
        /// along world X, Y and Z. Entries 3 to 5 draw an arc with arrow or a planar spiral about
        /// the same axes, and free entries draw nothing.
        /// </summary>
        private void previewSupport(PreviewPropsManager previewManager, Point3d point, LPISupport support)
        {
            for (int i = 0; i < 3; i++)
            {
                if (support.supportStates[i] == BIMExport.Common.Enums.SupportState.Free)
                    continue;

                if (support.supportStates[i] == BIMExport.Common.Enums.SupportState.Fixed)
                {
                    previewManager.drawArrowProp(point, m_previewDirections[i], Color.DarkGreen);
                }
                else if (support.supportStates[i] == BIMExport.Common.Enums.SupportState.Spring)
                {
                    previewManager.drawSpringProp(point, m_previewDirections[i], Color.DarkGreen);
                }
            }
            for (int i = 3; i < 6; i++)
            {
                if (support.supportStates[i] == BIMExport.Common.Enums.SupportState.Free)
                    continue;

                if (support.supportStates[i] == BIMExport.Common.Enums.SupportState.Fixed)
                {
                    previewManager.drawArcWithArrow(point, m_previewDirections[i - 3], Color.DarkGreen);
                }
                else if (support.supportStates[i] == BIMExport.Common.Enums.SupportState.Spring)
                {
                    previewManager.drawPlanarSpiral(point, m_previewDirections[i - 3], Color.DarkGreen);
                }
            }
        }

        /// <summary>
        /// Values 0 to 2 become arrows along world X, Y and Z whose direction carries the sign of
        /// the value. Unitizing drops the magnitude, so every arrow has the same length: {0, 0,
        /// -10} draws one arrow pointing down Z. Values 3 to 5 draw arcs about the axes, only when
        /// the array holds at least six entries, and zero entries are skipped.
        /// </summary>
        private void previewLoad(PreviewPropsManager previewManager, Point3d point, double[] loadValues)
        {
            for (int i = 0; i < 3; i++)
            {
                if (loadValues[i] == 0)
                    continue;

                var loadVec = m_previewDirections[i] * loadValues[i];
                loadVec.Unitize();
                previewManager.drawArrowProp(point, loadVec, Color.Cyan);
            }

            if (loadValues.Length < 6)
                return;

            for (int i = 3; i < 6; i++)
            {
                if (loadValues[i] == 0)
                    continue;

                var loadVec = m_previewDirections[i - 3] * loadValues[i];
                loadVec.Unitize();
                previewManager.drawArcWithArrow(point, loadVec, Color.Cyan);
            }
        }

        /// <summary>
        /// Takes the average line member length and the average surface outer-loop perimeter, then
        /// the mean of the two. For example, lines of 4 and 6 average 5, and one surface with
        /// perimeter 12 gives (12 + 5) / 2 = 8.5. An empty category contributes 0 to the mean,
        /// while Math.Max(1, count) keeps the division defined.
        /// </summary>
        private double getModelScale(LPIModelData modelData)
        {
            double scale = 0;
            for (int i = 0; i < modelData.lineMembers.Count; i++)
            {
                scale += modelData.lineMembers[i].curve.length;
            }
            var averageMemberLength = scale / Math.Max(1, modelData.lineMembers.Count);
            scale = 0;
            for (int i = 0; i < modelData.surfaceMembers.Count; i++)
            {
                var curves = modelData.surfaceMembers[i].surface.outerLoop.getCurves();
                foreach (var curve in curves)
                {
                    scale += curve.length;
                }
            }
            averageMemberLength = (scale / Math.Max(1, modelData.surfaceMembers.Count) + averageMemberLength) / 2;

            return averageMemberLength;
        }
    }
}
