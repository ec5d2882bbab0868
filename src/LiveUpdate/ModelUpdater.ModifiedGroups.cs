/*
 * Finds member groups that changed since a baseline by comparing each group's modification time,
 * and builds storage names for assignment timestamps and group mappings.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using GH_IO.Serialization;


using pelrora.Common;
using pelrora.Properties;
using pelrora.DataModels;


namespace pelrora.LiveUpdate
{
    public partial class ModelUpdater
    {
        private HashSet<AutomatedMemberGroup> getModifiedGroups(HashSet<AutomatedMemberGroup> baseGroups, HashSet<AutomatedMemberGroup> laterGroups)
        {
            HashSet<AutomatedMemberGroup> modifiedGroups = new HashSet<AutomatedMemberGroup>();
            foreach (AutomatedMemberGroup group in laterGroups)
            {
                // Groups are paired by groupId, so a later copy of a group is matched to its base
                // copy even when they are different objects.
                AutomatedMemberGroup matchingBaseGroup = baseGroups.FirstOrDefault(g => g.groupId.Equals(group.groupId));

                // A group with no base match is skipped, and only a strictly later timestamp
                // counts as modified.
                if (matchingBaseGroup != null && group.lastModified > matchingBaseGroup.lastModified)
                    modifiedGroups.Add(group);
            }

            return modifiedGroups;
        }

        private string getStoredAssignmentModificationTimestampsArrayName()
        {
            // The name is per model, built from its unique id.
            return "GH_AssignmentModificationTimestamps_" + m_rawModelData.uniqueModelId.toFlattenedString();
        }

        private string getStoredAssignmentMemberGroupMappingsArrayName(Guid assignmentId)
        {
            // The name is per assignment, built from its id.
            return "GH_AssignmentMemberGroupMappings_" + assignmentId.toFlattenedString();
        }
    }
}
