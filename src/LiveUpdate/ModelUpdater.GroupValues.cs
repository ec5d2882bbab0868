/*
 * Writes a group's identifying and summary data onto a live group object as named values: internal
 * ID, owning model ID, last-modified text, member type, member count and, when present, its
 * dependencies. Each value is created first if the group lacks it, then set. Dependencies come
 * from the supplied graph keyed by group ID.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using pelrora.Common;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Line = Rhino.Geometry.Line;

namespace pelrora.LiveUpdate {
    public partial class ModelUpdater {

        #region Groups

        /// <summary>
        /// liveGroup is dynamic, so existsValue, createValue and setValue are bound at run time; an
        /// object without them only fails when the call is reached.
        /// </summary>
        private void storeGroupValues(dynamic liveGroup, AutomatedMemberGroup groupData, Dictionary<Guid, HashSet<Guid>> groupDependencyGraph) {
            // Store group internal ID, creating the value if it doesn't exist
            if (!liveGroup.existsValue(GROUP_INTERNAL_ID)) {
                liveGroup.createValue(GROUP_INTERNAL_ID);
            }
            liveGroup.setValue(GROUP_INTERNAL_ID, groupData.groupId.ToString());

            // Store model ID, creating the value if it doesn't exist
            if (!liveGroup.existsValue(GROUP_MODEL_ID)) {
                liveGroup.createValue(GROUP_MODEL_ID);
            }
            liveGroup.setValue(GROUP_MODEL_ID, m_rawModelData.uniqueModelId.ToString());

            // Store last updated, creating the value if it doesn't exist
            if (!liveGroup.existsValue(GROUP_MODIFIED_AT)) {
                liveGroup.createValue(GROUP_MODIFIED_AT);
            }
            liveGroup.setValue(GROUP_MODIFIED_AT, groupData.lastModified.ToString());

            // Store member type
            if (!liveGroup.existsValue(GROUP_MEMBER_TYPE)) {
                liveGroup.createValue(GROUP_MEMBER_TYPE);
            }
            // The enum is cast to int, so the stored value is its number, not its name.
            liveGroup.setValue(GROUP_MEMBER_TYPE, (int) groupData.memberType);

            // Store count
            if (!liveGroup.existsValue(GROUP_MEMBER_COUNT)) {
                liveGroup.createValue(GROUP_MEMBER_COUNT);
            }
            liveGroup.setValue(GROUP_MEMBER_COUNT, groupData.memberCount);

            // Store dependencies
            if (groupDependencyGraph.ContainsKey(groupData.groupId) && groupDependencyGraph[groupData.groupId].Any()) {
                if (!liveGroup.existsValue(GROUP_DEPENDENT_ON)) {
                    liveGroup.createValue(GROUP_DEPENDENT_ON);
                }

                // One string per dependency Guid, in the set's enumeration order.
                var dependentGroups = groupDependencyGraph[groupData.groupId]
                    .Select(g => g.toFlattenedString())
                    .ToArray();

                liveGroup.setValue(GROUP_DEPENDENT_ON, dependentGroups);
            }
        }

        #endregion
    }
}
