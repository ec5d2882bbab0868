/*
 * Reads assignment link records from the live model database and works out which automated member
 * groups must be reconverted together. getDependentGroups builds a graph between auto-groups,
 * linking groups whose members touch and groups joined by rigid links, and adds dependencies
 * recorded on deleted live groups. It then expands the changed and deleted groups to everything
 * reachable. The resulting IDs are mapped back to group objects through getGroupById.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using BIMExport.LPIModelObjects;
using pelrora.Converter;
using System.Windows;

namespace pelrora.LiveUpdate {
    public partial class ModelUpdater {
        /// <summary>
        /// Each timestamp entry is a string of the form assignmentId:ticks, and entries that do not
        /// split into exactly two parts or fail to parse are skipped. For each valid entry, the
        /// member-group array stored under that assignment is read and unparsable IDs are ignored,
        /// so an assignment with no mapping gets an empty set. For example, a GUID followed by :42
        /// gives that GUID with 42 ticks.
        /// </summary>
        private List<AssignmentLinkInfo> getLiveStoredAssignmentInfo() {
            bool success = true;
            List<AssignmentLinkInfo> ret = new List<AssignmentLinkInfo>();
            var timestampsName = getStoredAssignmentModificationTimestampsArrayName();
            if (m_db.existsValue(timestampsName)) {
                foreach (var entry in (object[])m_db.getValue(timestampsName)) {
                    var components = Convert.ToString(entry).Split(':');
                    if (components.Length == 2
                        && success & Guid.TryParse(components[0], out Guid assignmentId)
                        & long.TryParse(components[1], out long ticks)) {
                        HashSet<Guid> memberGroupIds = new HashSet<Guid>();
                        var memberGroupsList = getStoredAssignmentMemberGroupMappingsArrayName(assignmentId);
                        if (m_db.existsValue(memberGroupsList)) {
                            foreach (var groupId in (object[])m_db.getValue(memberGroupsList)) {
                                if (Guid.TryParse(Convert.ToString(groupId), out Guid parsedId)) {
                                    memberGroupIds.Add(parsedId);
                                }
                            }
                        }
                        ret.Add(new AssignmentLinkInfo(assignmentId, ticks, memberGroupIds));
                    }
                }
            }
            return ret;
        }

        private HashSet<AutomatedMemberGroup> getDependentGroups(
            HashSet<AutomatedMemberGroup> currentGroups, HashSet<AutomatedMemberGroup> groupsToConvert, HashSet<AutomatedMemberGroup> deletedGroups,
            out Dictionary<Guid, HashSet<Guid>> groupDependencyGraph
        ) {
            // Every current group gets a node up front so that later steps can index it directly.
            // Any auto-group referenced by a connected member must therefore be in currentGroups,
            // or the dictionary indexer throws.
            groupDependencyGraph = new Dictionary<Guid, HashSet<Guid>>();

            foreach (var group in currentGroups) {
                groupDependencyGraph.Add(group.groupId, new HashSet<Guid>());
            }

            // Members that touch each other make all their auto-groups mutually dependent, in both
            // directions.
            foreach (var entry in getMemberConnectivity()) {
                var member = entry.Key;
                var connected = entry.Value;
                var groupIds = getMemberAutoGroupIds(member);
                if (groupIds != null && groupIds.Any()) {
                    foreach (var conn in connected) {
                        var connectedGroupIds = getMemberAutoGroupIds(conn);
                        if (connectedGroupIds != null && connectedGroupIds.Any()) {
                            setFullDependencyBetweenIds(groupDependencyGraph, groupIds, connectedGroupIds);
                        }
                    }
                }
            }

            // A rigid link ties the group taken from its primary member's first auto-group name to
            // both members' groups. Links whose members lack an auto-group, or share the same one,
            // are skipped.
            foreach (var link in m_lpiModelData.rigidLinks) {
                var linkGroupId = getLinkAutoGroupId(link);
                var primaryMemberGroupId = getMemberAutoGroupId(link.primary);
                var secondaryMemberGroupId = getMemberAutoGroupId(link.secondary);
                if (primaryMemberGroupId == Guid.Empty || secondaryMemberGroupId == Guid.Empty) {
                    continue;
                }
                if (primaryMemberGroupId == secondaryMemberGroupId) {
                    continue;
                }
                if (!groupDependencyGraph.ContainsKey(linkGroupId)
                    || !groupDependencyGraph.ContainsKey(primaryMemberGroupId)
                    || !groupDependencyGraph.ContainsKey(secondaryMemberGroupId)
                ) {
                    // A referenced auto-group that is absent from the graph means the model data
                    // and the current group pool disagree, so processing stops.
                    throw new InvalidOperationException("Automated group found in the model data is missing from the pool.");
                }
                groupDependencyGraph[linkGroupId].Add(primaryMemberGroupId);
                groupDependencyGraph[linkGroupId].Add(secondaryMemberGroupId);
                groupDependencyGraph[primaryMemberGroupId].Add(linkGroupId);
                groupDependencyGraph[secondaryMemberGroupId].Add(linkGroupId);
            }

            // Deleted groups are matched to live groups by auto-group name, and their
            // GROUP_DEPENDENT_ON list supplies edges that the current model data can no longer
            // provide.
            dynamic[] liveGroups = m_db.getObjects("Group");

            foreach (var dg in deletedGroups) {
                var groupLiveName = GHToLpiModelDataConverter.getAutoGroupName(dg.groupId);
                var liveGroup = liveGroups.FirstOrDefault(g => g.getName().Equals(groupLiveName));
                if (liveGroup != null && liveGroup.existsValue(GROUP_DEPENDENT_ON)) {
                    var dependentOnIds = ((object[])liveGroup.getValue(GROUP_DEPENDENT_ON)).Select(
                        id => new Guid(Convert.ToString(id))
                    );
                    // A deleted group may already have a node, and UnionWith keeps the edges found
                    // so far.
                    if (!groupDependencyGraph.ContainsKey(dg.groupId)) {
                        groupDependencyGraph.Add(dg.groupId, new HashSet<Guid>());
                    }
                    groupDependencyGraph[dg.groupId].UnionWith(dependentOnIds);
                }
            }

            // The seed set is the groups being converted plus the deleted groups.
            var dependentGroupIds = groupsToConvert.Union(deletedGroups).Select(g => g.groupId).ToHashSet();

            int currentCount = -1;
            int previousCount = -1;
            // Fixed-point expansion: each pass adds every graph neighbour of the current set and
            // stops when a pass adds nothing. For example, seed {A} with edges A-B and B-C grows
            // to {A,B} and then {A,B,C}, and a third pass leaves the count at 3, ending the loop.
            do {
                currentCount = dependentGroupIds.Count;

                HashSet<Guid> dependentIdsSet = new HashSet<Guid>();

                foreach (var dgi in dependentGroupIds) {
                    if (!groupDependencyGraph.ContainsKey(dgi)) {
                        // Special case for deleted groups with no dependency:
                        // no need to examine them.
                        continue;
                    }
                    dependentIdsSet.UnionWith(groupDependencyGraph[dgi]);
                }

                dependentGroupIds.UnionWith(dependentIdsSet);

                previousCount = dependentGroupIds.Count;
            } while (currentCount != previousCount);

            // IDs for which getGroupById returns null are dropped.
            return dependentGroupIds.Select(getGroupById).Where(g => g != null).ToHashSet();

            // Links every id in g1 to every id in g2 both ways and skips self-pairs. For example,
            // {A,B} and {B,C} add A-B, A-C and B-C.
            void setFullDependencyBetweenIds(Dictionary<Guid, HashSet<Guid>> dependencyGraph, Guid[] g1, Guid[] g2) {
                foreach (var id1 in g1) {
                    foreach (var id2 in g2) {
                        if (id1 == id2) {
                            continue;
                        }
                        dependencyGraph[id1].Add(id2);
                        dependencyGraph[id2].Add(id1);
                    }
                }
            }

            // Parses the text after the GH_Auto_ prefix of every matching group name as a GUID.
            // Returns null when the member has no group names and an empty array when none carry
            // the prefix. A suffix that is not a GUID throws FormatException.
            Guid[] getMemberAutoGroupIds(LPIMember member) {
                if (member.groupNames == null) {
                    return null;
                }
                return member.groupNames.Where(g => g.StartsWith("GH_Auto_"))
                    .Select(g => g.Substring("GH_Auto_".Length))
                    .Select(g => new Guid(g)).ToArray();
            }

            // Uses only the first prefixed name and returns Guid.Empty when there is none.
            Guid getMemberAutoGroupId(LPIMember member) {
                if (member.groupNames == null || !member.groupNames.Any(g => g.StartsWith("GH_Auto_"))) {
                    return Guid.Empty;
                }
                return new Guid(
                    member.groupNames.FirstOrDefault(g => g.StartsWith("GH_Auto_")).Substring(
                        "GH_Auto_".Length
                    )
                );
            }

            Guid getLinkAutoGroupId(LPIRigidLink link) {
                if (link.primary.groupNames == null || !link.primary.groupNames.Any(g => g.StartsWith("GH_Auto_"))) {
                    return Guid.Empty;
                }
                return new Guid(
                    link.primary.groupNames.First(g => g.StartsWith("GH_Auto_"))
                                    .Substring("GH_Auto_".Length)
                );
            }
        }
    }
}
