using BIMExport;
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using BIMExport.ModellerLink;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.Converter;
using pelrora.DataModels;
using pelrora.Goos;
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelrora.LiveUpdate
{
    /// <summary>
    /// Contains LORVILOR Modeller connection-based methods for updating an Grasshopper-based LORVILOR model in place.
    /// </summary>
    public partial class ModelUpdater
    {
        /// <summary>
        /// This function separates the current and previously-mapped member groups into the group sets that need to be cleaned and then
        /// converted. It compares the current groups against the past- mapped state ("live-stored") to identify what member groups were added,
        /// removed or modified from the past update. Additionally member groups affected by modified assignments are considered
        /// modified member groups. Lastly dependent-branching is factored in
        /// since previous operations could have created member groups that should be cleaned then possibly converted again (ex. a surface's carved
        /// out sub-surface is removed. Certain points units and lines will need to be re-mapped to LORVILOR geometry).
        /// </summary>
        /// <param name="allGroups">Case to compare only the first groups that represent analysis cases</param>
        /// <param name="currentGroups">Member groups mapped from the GUI (not yet converted to this progectes LORVILOR model)</param>
        /// <param name="liveStoredGroups">All cached member groups that represent the present state of the project's LORVILOR model.</param>
        /// <param name="groupsToConvert">Out variable for the set of groups to clean and convert.</param>
        /// <param name="groupsToClean">Out variable for the set of LORVILOR model groups representing the GUI member groups that need to be cleaned and converted.</param>
        /// <param name="groupDependencyGraph">Out variable for a map of all the children dependent groups of any MembeGroup in groupsToConvert</param>
        /// <param name="assignmentToMemberGroupDependencyGraph">Out variable for a map between modified assignments and the member group they currently map to</param>
        private void getGroupsToOperateOn(bool allGroups, HashSet<AutomatedMemberGroup> currentGroups, HashSet<AutomatedMemberGroup> liveStoredGroups, out HashSet<AutomatedMemberGroup> groupsToConvert,
            out HashSet<AutomatedMemberGroup> groupsToClean, out Dictionary<Guid, HashSet<Guid>> groupDependencyGraph,
            out Dictionary<Guid, HashSet<Guid>> assignmentToMemberGroupDependencyGraph)
        {
            // if only analysis cases are to be converted then the output is simply the set of all of this models member groups:
            // there unlikely to be any stable difference between the current and previous groups like in the general case.
            // ie All member groups in the GH model are leftovers from a previous sync so they are to be re-converted, sinc ethey were written
            // with interpolation data they need to be refreshed every time we convert analysis cases
            if (allGroups)
            {
                // Everything live is cleaned and everything current is converted. The two calls
                // below run only for their out graphs, and the set returned by getDependentGroups
                // is discarded.
                groupsToClean = liveStoredGroups;
                groupsToConvert = currentGroups;

                getDependentGroups(currentGroups, groupsToConvert, new HashSet<AutomatedMemberGroup>(), out groupDependencyGraph);
                getAssignmentModifiedGroups(currentGroups, out assignmentToMemberGroupDependencyGraph);

                return;
            }

            // specialized comparer that compares LPIModelObject objects by their generated linear ID
            ModelUpdater.AutomatedGroupGuidComparer automatedGroupGuidComparer = new ModelUpdater.AutomatedGroupGuidComparer();

            // assignments are not needed to generate the geometry model, only interpolation data. They imply that the mapped member ID's corresponding
            // to the ID's of their affected MemberGroups are no longer accurate.
            // This means that if a load assignment was edited, although the same member group may have been edited, we don't need to alter the group in any way as
            // the lingering member most likely does not have an accurate interpolation data set and it is therefore invalid.
            // the following function measures the set of MemberGroups mapped to by assignments that show up with a more recent modification time on Grasshopper
            HashSet<AutomatedMemberGroup> assignmentModifiedGroups = getAssignmentModifiedGroups(currentGroups, out assignmentToMemberGroupDependencyGraph);

            // the modified group are those groups that exist in both the live and converted state (they are in the intersect set) yet
            // their comparers (their automated ID's are made with linear identification values like midpoint, length and transformation distance)
            // are different indicating that while the member exists in both times, one was altered beetween conversions. This means it needs to be cleaned.
            // Any Groups that do not exist in any time also need to be converted (they are represented by the former's different and not simply non-existent).
            HashSet<AutomatedMemberGroup> potentiallyModifiedGroups = getModifiedGroups(liveStoredGroups, currentGroups).Union(assignmentModifiedGroups, automatedGroupGuidComparer).ToHashSet<AutomatedMemberGroup>();
            // Deleted groups are live groups with no current group of the same GUID under the
            // comparer. New groups on the next line are the reverse.
            HashSet<AutomatedMemberGroup> deletedGroups = liveStoredGroups.Except(liveStoredGroups.Intersect(currentGroups, automatedGroupGuidComparer), automatedGroupGuidComparer).ToHashSet<AutomatedMemberGroup>();
            HashSet<AutomatedMemberGroup> newGroups = currentGroups.Except(liveStoredGroups.Intersect(currentGroups, automatedGroupGuidComparer), automatedGroupGuidComparer).ToHashSet<AutomatedMemberGroup>();

            // any member group is to be re-converted if it does not exist in the past-converted set. 
            groupsToConvert = newGroups.Union(potentiallyModifiedGroups, automatedGroupGuidComparer).ToHashSet<AutomatedMemberGroup>();

            // the clean groups contain all the groups to convert plus all the group to delete.
            groupsToClean = groupsToConvert.Union(deletedGroups, automatedGroupGuidComparer).ToHashSet<AutomatedMemberGroup>();

            // Deleted groups also seed the closure, so groups linked to a removed group are
            // re-converted too.
            HashSet<AutomatedMemberGroup> dependentGroups = getDependentGroups(currentGroups, groupsToConvert, deletedGroups, out groupDependencyGraph);
            groupsToConvert = groupsToConvert.Union(dependentGroups, automatedGroupGuidComparer).ToHashSet<AutomatedMemberGroup>();
            // The intersection with liveStoredGroups limits cleaning to groups present on the
            // model from the last sync. A group that is new this time has nothing to clean.
            groupsToClean = groupsToClean.Union(dependentGroups, automatedGroupGuidComparer).Intersect(liveStoredGroups, automatedGroupGuidComparer).ToHashSet<AutomatedMemberGroup>();
        }

        /// <summary>
        /// Gathers all the modification times for every assignment that was updated since the last sync.
        /// Sort these assignments into the set of members mappings how they relate in the legacy conversion.
        /// </summary>
        /// <param name="currentGroups">All current member groups from the recently transferred model</param>
        /// <param name="assignmentToMemberGroupDependencyGraph">Out variable to maintain mapping between all assignment mappings (INCLUDES ALL MODIFIED MemberGroups</param>
        /// <returns>Modified first all mapped member groups.</returns>
        private HashSet<AutomatedMemberGroup> getAssignmentModifiedGroups(HashSet<AutomatedMemberGroup> currentGroups, out Dictionary<Guid, HashSet<Guid>> assignmentToMemberGroupDependencyGraph)
        {
            // extract live stores assignment modification times to later discern which were changed and which were not
            List<AssignmentLinkInfo> liveStoredAssignmentInfo = getLiveStoredAssignmentInfo();

            // gather all cached assignments that have a different modification time than what was live-stored. This idicates a change that must be accounted for.
            List<IGH_Goo> mismatchedAssignments = new List<IGH_Goo>();
            // Only IModificationAwareGoo assignments are compared; any other assignment never
            // counts as modified.
            foreach (var assignment in m_rawModelData.assignments)
            {
                if (assignment is IModificationAwareGoo uncGoo)
                {
                    Guid assignmentId = uncGoo.componentId;
                    var modificationTime = uncGoo.lastModified;

                    // An assignment counts as modified when its lastModified is later than the
                    // stored ticks, or when no stored record exists for it. Equal or earlier times
                    // mean unchanged. If several records share an id, the first one found wins.
                    AssignmentLinkInfo mappingInfo = liveStoredAssignmentInfo.FirstOrDefault(a => a.assignmentId.Equals(assignmentId));
                    if (mappingInfo != null)
                    {
                        if (modificationTime > mappingInfo.lastModified)
                        {
                            mismatchedAssignments.Add(assignment);
                        }
                    }
                    // if the assignment is not recorded in our map that is ala purgative
                    else
                    {
                        mismatchedAssignments.Add(assignment);
                    }
                }
            }

            // convert modified assignments to LPI assignment so that we can check the geometry they are mapped to on 
            // the modeller and will stay mapped to after the rebuild (after our purge).
            var convertedLoadAssignments = GHToLpiModelDataConverter.convertLoadAssignments(mismatchedAssignments); // List<ConvertedLoadAssignment, ModifiedAssignmentId>
            var convertedSupportAssignments = GHToLpiModelDataConverter.convertSupportAssignments(mismatchedAssignments);
            // Keys are assignment ids. Values are the componentIds of members whose geometry
            // matches that assignment.
            assignmentToMemberGroupDependencyGraph = new Dictionary<Guid, HashSet<Guid>>(); // map between assignments and their mapped member group

            // go through the member groups of the request rhino model and predict what they will be when they are mapped to the LORVILOR model.
            // the below code performs a check of the geoemtry of their model expectation aginst the modified assignment's geometry to find what member group
            // they will be mapped to.

            // a map of the member guid it is on, then a set of the mapped assignment guids affecting this model. Eventually, this will store all the modified
            // geometry affecting groups mapped to by modified assignments.
            void mapMemberIdToAssignmentIds(Dictionary<Guid, HashSet<Guid>> masterDependencyGraph, Guid memberId, IEnumerable<Guid> assignmentIds)
            {
                // Entries are created on first use, so an assignment that matches no member gets
                // no key. A member matched twice by one assignment is stored once.
                foreach (Guid asId in assignmentIds)
                {
                    if (!masterDependencyGraph.ContainsKey(asId))
                    {
                        masterDependencyGraph.Add(asId, new HashSet<Guid>());
                    }

                    masterDependencyGraph[asId].Add(memberId);
                }
            }

            // Point members match only point assignments at a coinciding point.
            foreach (var member in m_rawModelData.members.Where(m => m is PointMemberGoo))
            {
                PointMemberGoo point = (PointMemberGoo)member;

                // now find any assignments mapping loads to this point geoemtry specifically
                Func<(ConvertedLoadAssignment, Guid), bool> hasPointLoadMatchingPoint = (sa) => sa.Item1 is ConvertedLoadAssignmentPoint asPoint && asPoint.point.coincidesWith(point.Value.point);
                var assignedLoadAssignmentIds = convertedLoadAssignments.Where(hasPointLoadMatchingPoint).Select(tup => tup.Item2);
                mapMemberIdToAssignmentIds(assignmentToMemberGroupDependencyGraph, point.componentId, assignedLoadAssignmentIds);

                // Find support assignments affecting this point
                Func<(ConvertedSupportAssignment, Guid), bool> hasPointSupportMatchingPoint = (sa) => sa.Item1 is ConvertedSupportAssignmentPoint asPoint && asPoint.point.coincidesWith(point.Value.point);
                var assignedSupportAssignmentIds = convertedSupportAssignments.Where(hasPointSupportMatchingPoint).Select(tup => tup.Item2);
                mapMemberIdToAssignmentIds(assignmentToMemberGroupDependencyGraph, point.componentId, assignedSupportAssignmentIds);
            }

            // Line members match point assignments lying on the curve and line assignments
            // coinciding with the whole curve.
            foreach (var member in m_rawModelData.members.Where(m => m is LineMemberGoo))
            {
                LineMemberGoo line = (LineMemberGoo)member;

                // Find point loads affecting this line
                Func<(ConvertedLoadAssignment, Guid), bool> hasPointLoadMatchingLine = (sa) => sa.Item1 is ConvertedLoadAssignmentPoint asPoint && isPointOfCurve(line.Value.curve, asPoint.point);
                Func<(ConvertedLoadAssignment, Guid), bool> hasLineLoadMatchingLine = (sa) => sa.Item1 is ConvertedLoadAssignmentLine asLine && line.Value.curve.coincidesWith(asLine.curve);
                var assignedLoadAssignmentIds = convertedLoadAssignments.Where(hasPointLoadMatchingLine).Concat(convertedLoadAssignments.Where(hasLineLoadMatchingLine)).Select(tup => tup.Item2);
                mapMemberIdToAssignmentIds(assignmentToMemberGroupDependencyGraph, line.componentId, assignedLoadAssignmentIds);

                // Find support assignments affecting this point
                Func<(ConvertedSupportAssignment, Guid), bool> hasPointSupportMatchingLine = (sa) => sa.Item1 is ConvertedSupportAssignmentPoint asPoint && isPointOfCurve(line.Value.curve, asPoint.point);
                Func<(ConvertedSupportAssignment, Guid), bool> hasLineSupportMatchingLine = (sa) => sa.Item1 is ConvertedSupportAssignmentLine asLine && line.Value.curve.coincidesWith(asLine.curve);
                var assignedSupportAssignmentIds = convertedSupportAssignments.Where(hasPointSupportMatchingLine).Concat(convertedSupportAssignments.Where(hasLineSupportMatchingLine)).Select(tup => tup.Item2);
                mapMemberIdToAssignmentIds(assignmentToMemberGroupDependencyGraph, line.componentId, assignedSupportAssignmentIds);
            }

            // Surface members match point assignments on any of the surface's curves, line
            // assignments coinciding with an outer-loop curve only, and surface assignments
            // coinciding with the face.
            foreach (var member in m_rawModelData.members.Where(m => m is SurfaceMemberGoo))
            {
                SurfaceMemberGoo surface = (SurfaceMemberGoo)member;

                // Find point loads affecting this point (creating a boundary, carvign out hole, etc)
                Func<(ConvertedLoadAssignment, Guid), bool> hasPointLoadMatchingSurface = (la) =>
                {
                    ConvertedLoadAssignment tuple = la.Item1;
                    if (tuple is ConvertedLoadAssignmentPoint pointLoad)
                    {
                        return surface.Value.surface.allCurves().Any(c => isPointOfCurve(c, pointLoad.point));
                    }
                    else
                    {
                        return false;
                    }
                };

                // Find if line assignment targets a curve of this surface
                Func<(ConvertedLoadAssignment, Guid), bool> hasLineLoadMatchingBoundary = (la) =>
                {
                    ConvertedLoadAssignment tuple = la.Item1;
                    if (tuple is ConvertedLoadAssignmentLine lineLoad)
                    {
                        return surface.Value.surface.outerLoop.getCurves().Any(c => lineLoad.curve.coincidesWith(c));
                    }
                    else
                    {
                        return false;
                    }
                };

                // see if the assignment created a mapping to a filled holed version of this face after the fact.
                Func<(ConvertedLoadAssignment, Guid), bool> hasLineLoadMatchingFace = (la) =>
                {
                    ConvertedLoadAssignment tuple = la.Item1;
                    if (tuple is ConvertedLoadAssignmentSurface surfaceLoad)
                    {
                        return surfaceLoad.surface.coincidesWith(surface.Value.surface);
                    }
                    else
                    {
                        return false;
                    }
                };

                // Concat can repeat an assignment id; the HashSet in the map removes the
                // duplicates.
                var assignedLoadAssignmentIds = convertedLoadAssignments.Where(hasPointLoadMatchingSurface).Concat(convertedLoadAssignments.Where(hasLineLoadMatchingBoundary)).Concat(convertedLoadAssignments.Where(hasLineLoadMatchingFace)).Select(tup => tup.Item2);
                mapMemberIdToAssignmentIds(assignmentToMemberGroupDependencyGraph, surface.componentId, assignedLoadAssignmentIds);

                // Find point supports affecting this point (creating a boundary, carving out hole, etc)
                Func<(ConvertedSupportAssignment, Guid), bool> hasPointSupportMatchingSurface = (la) =>
                {
                    ConvertedSupportAssignment tuple = la.Item1;
                    if (tuple is ConvertedSupportAssignmentPoint pointLoad)
                    {
                        return surface.Value.surface.allCurves().Any(c => isPointOfCurve(c, pointLoad.point));
                    }
                    else
                    {
                        return false;
                    }
                };

                // Find if line assignment targets a curve of this surface
                Func<(ConvertedSupportAssignment, Guid), bool> hasLineSupportMatchingBoundary = (la) =>
                {
                    ConvertedSupportAssignment tuple = la.Item1;
                    if (tuple is ConvertedSupportAssignmentLine lineLoad)
                    {
                        return surface.Value.surface.outerLoop.getCurves().Any(c => lineLoad.curve.coincidesWith(c));
                    }
                    else
                    {
                        return false;
                    }
                };

                // see if the assignment created a mapping to a filled holed version of this face after the fact.
                Func<(ConvertedSupportAssignment, Guid), bool> hasLineSupportMatchingFace = (la) =>
                {
                    ConvertedSupportAssignment tuple = la.Item1;
                    if (tuple is ConvertedSupportAssignmentSurface surfaceLoad)
                    {
                        return surfaceLoad.surface.coincidesWith(surface.Value.surface);
                    }
                    else
                    {
                        return false;
                    }
                };

                var assignedSupportAssignmentIds = convertedSupportAssignments.Where(hasPointSupportMatchingSurface).Concat(convertedSupportAssignments.Where(hasLineSupportMatchingBoundary)).Concat(convertedSupportAssignments.Where(hasLineSupportMatchingFace)).Select(tup => tup.Item2);
                mapMemberIdToAssignmentIds(assignmentToMemberGroupDependencyGraph, surface.componentId, assignedSupportAssignmentIds);
            }

            // edge-cases: assignments are deleted, assignments change parents such that the late assignment map can tell between the two. We know the assignments that have been deleted, we need to populate
            // the set of members that map to them.
            IEnumerable<Guid> deletedAssignments = getDeletedAssignmentIds(liveStoredAssignmentInfo);
            HashSet<Guid> deletedAssignmentGroupIds = new HashSet<Guid>();

            foreach (Guid deletedAssignmentId in deletedAssignments)
            {
                var linkInfo = liveStoredAssignmentInfo.FirstOrDefault(info => info.assignmentId.Equals(deletedAssignmentId));
                if (linkInfo != null)
                {
                    deletedAssignmentGroupIds.UnionWith(linkInfo.mappedMemberGroupIds);
                }
            }

            // Combines member componentIds from the map with group ids from deleted assignments.
            // The combined ids are then compared against groupId.
            HashSet<Guid> affectedMemberGroupIds = assignmentToMemberGroupDependencyGraph.Values.SelectMany(v => v).Union(deletedAssignmentGroupIds).ToHashSet();
            // Only groups in currentGroups are returned, so ids of groups that no longer exist
            // drop out here.
            HashSet<AutomatedMemberGroup> toReturn = currentGroups.Where(g => affectedMemberGroupIds.Contains(g.groupId)).ToHashSet();
            return toReturn;
        }

        /// <summary>
        /// In order to compute assignment edits for differential updates, we need to compare the current assignment modification times
        /// against whatever we had previously mapped. This function finds all the assignments we had previously mapped that are no longer
        /// live on the Grasshopper GUI.
        /// </summary>
        /// <param name="liveStoredAssignmentInfo">Information recorded from our previous LORVILOR modeller assignment description (before we updated again)</param>
        /// <returns></returns>
        private IEnumerable<Guid> getDeletedAssignmentIds(List<AssignmentLinkInfo> liveStoredAssignmentInfo)
        {
            // Assignments that are not IModificationAwareGoo never appear in the current
            // timestamps, so any stored record for one is reported as deleted. The result is lazy
            // and is evaluated only when enumerated.
            Dictionary<Guid, long> currentAssignmentGroups = getCurrentAssignmentModificationTimestamps();
            return liveStoredAssignmentInfo.Select(i => i.assignmentId).Where(k => !currentAssignmentGroups.Keys.Contains(k));
        }

        /// <summary>
        /// Used to transform the recently updated Grasshopper model into a  mapping between an assignment ID and its most recent modification time.
        /// </summary>
        /// <returns>The collection of Guid-long pairs that represents assignment IDs to their most current modification time.</returns>
        private Dictionary<Guid, long> getCurrentAssignmentModificationTimestamps()
        {
            // When an assignment id occurs more than once, the latest lastModified is kept. For
            // example, times 100 and 250 for one id store 250.
            Dictionary<Guid, long> currentAssignmentGroups = new Dictionary<Guid, long>();
            foreach (var assignment in m_rawModelData.assignments)
            {
                if (assignment is IModificationAwareGoo preparable)
                {
                    Guid assignmentId = preparable.componentId;
                    var modificationTime = preparable.lastModified;

                    // update the modified time in case an assignment is modified multiple times before it needs its modification time recorded.
                    if (!currentAssignmentGroups.ContainsKey(assignmentId))
                    {
                        currentAssignmentGroups.Add(assignmentId, modificationTime);
                    }
                    else if (modificationTime > currentAssignmentGroups[assignmentId])
                    {
                        currentAssignmentGroups[assignmentId] = modificationTime;
                    }
                }
            }

            return currentAssignmentGroups;
        }
    }
}
