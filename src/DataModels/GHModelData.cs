/*
 * Holds one model's analyses, members, assignments and utilities, along with its unit set,
 * analysis category and id, and exposes the lists only as read-only views. getMemberGroups scans
 * the members and then the utilities and keeps those that implement IModificationAwareGoo. It
 * condenses them into one group per source component and member type, recording the newest
 * modification stamp and the item count for each group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel.Types;
using pelrora.Goos;
using Rhino.Geometry;
using pelrora.LiveUpdate;

namespace pelrora.DataModels {
    public class GHModelData {
        private List<AnalysisGoo> m_analyses;
        private List<IGH_Goo> m_members;
        private List<IGH_Goo> m_assignments;
        private List<IGH_Goo> m_utilities;
        private string m_unitSet;
        private LPIAnalysisCategory m_analysisCategory;
        private Guid m_uniqueModelId;

        /// <summary>
        /// The lists are stored by reference, not copied, so later changes the caller makes to them
        /// show through the read-only properties.
        /// </summary>
        public GHModelData(List<AnalysisGoo> analyses, List<IGH_Goo> members, List<IGH_Goo> assignments, List<IGH_Goo> utilities, string unitSet, LPIAnalysisCategory analysisCategory, Guid uniqueModelId) {
            m_analyses = analyses;
            m_members = members;
            m_assignments = assignments;
            m_utilities = utilities;
            m_unitSet = unitSet;
            m_uniqueModelId = uniqueModelId;
            m_analysisCategory = analysisCategory;
        }

        /// <summary>
        /// AsReadOnly builds a new wrapper on each read. The wrapper blocks edits through itself
        /// but still reflects changes to the stored list.
        /// </summary>
        public IReadOnlyList<AnalysisGoo> analyses => m_analyses.AsReadOnly();
        public IReadOnlyList<IGH_Goo> members => m_members.AsReadOnly();
        public IReadOnlyList<IGH_Goo> assignments => m_assignments.AsReadOnly();
        public IReadOnlyList<IGH_Goo> utilities => m_utilities.AsReadOnly();
        public string unitSet => m_unitSet;
        public LPIAnalysisCategory analysisCategory => m_analysisCategory;
        public Guid uniqueModelId => m_uniqueModelId;

        /// <summary>
        /// Groups members and utilities by their Grasshopper component ID and member type. Members with modification awareness
        /// (those with a lastModified value) are considered and grouped accordingly.
        /// </summary>
        internal HashSet<AutomatedMemberGroup> getMemberGroups() {
            // Key is (component id, member type) and value is (newest lastModified, item count).
            // With no modification-aware items, an empty set is returned.
            Dictionary<(Guid, MemberType), (long, int)> groups = new Dictionary<(Guid, MemberType), (long, int)> ();

            //Get members and utilities that are aware of modification
            IEnumerable<IModificationAwareGoo> awareMembers = members.Where((m) => m is IModificationAwareGoo).Cast<IModificationAwareGoo>()
                .Concat(utilities.Where((u) => u is IModificationAwareGoo).Cast<IModificationAwareGoo>());

            //Sort into a dictionary of automated member groups
            foreach (IModificationAwareGoo member in awareMembers) {
                //Determine member type
                MemberType type = getMemberType(member);

                //Group key
                (Guid, MemberType) groupKey = (member.componentId, type);
                // The first item for a key seeds its group with that item's own stamp and a count
                // of 1.
                if (!groups.ContainsKey(groupKey)) {
                    groups.Add(groupKey, (member.lastModified, 1));
                }
                else {
                    // Later items raise the count and keep the larger stamp, so stamps 5, 9, 7
                    // from one component's points give (9, 3).
                    long lastModified = groups[groupKey].Item1;
                    int count = groups[groupKey].Item2 + 1;
                    if (member.lastModified > groups[groupKey].Item1) lastModified = member.lastModified;
                    groups[groupKey] = (lastModified, count);
                }
            }

            //Return grouped members
            return groups.Select(g => new AutomatedMemberGroup(g.Key.Item1, g.Value.Item1, g.Key.Item2, g.Value.Item2)).ToHashSet();

            //Helper
            MemberType getMemberType (IModificationAwareGoo _member) {
                // The type checks run in order and the first match wins.
                // BeamShellSliceResultantsGoo items are grouped under Volume.
                if (_member is PointMemberGoo) {
                    return MemberType.Point;
                }
                else if (_member is LineMemberGoo) {
                    return MemberType.Line;
                }
                else if (_member is SurfaceMemberGoo) {
                    return MemberType.Surface;
                }
                else if (_member is VolumeMemberGoo) {
                    return MemberType.Volume;
                }
                else if (_member is RigidLinkGoo) {
                    return MemberType.RigidLink;
                }
                else if (_member is BeamShellSliceResultantsGoo) {
                    return MemberType.Volume;
                }
                else {
                    // Any other modification-aware type ends the whole grouping: the exception
                    // leaves getMemberGroups and no set is returned.
                    throw new NotSupportedException("Unexpected member type.");
                }
            }
        }
    }
}
