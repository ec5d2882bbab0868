/*
 * Rebuilds the automated member groups stored earlier in the model database for the current model.
 * It reads every "Group" object, keeps those that carry all five group values and whose model id
 * matches this model's unique id, then parses each one into an AutomatedMemberGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BIMExport;
using BIMExport.ModellerLink;

using Rhino.Geometry;

namespace pelrora.LiveUpdate
{
    public partial class ModelUpdater
    {
        HashSet<AutomatedMemberGroup> getLiveStoredGroups()
        {
            var groupObjs = m_db.getObjects("Group");

            var liveGroups = new List<dynamic>();

            foreach (var gObj in groupObjs)
            {
                // ignore objects if they are not a prior AutomatedMemberGroup instance
                if (gObj.existsValue(GROUP_INTERNAL_ID) && gObj.existsValue(GROUP_MEMBER_COUNT) && gObj.existsValue(GROUP_MEMBER_TYPE)
                    && gObj.existsValue(GROUP_MODEL_ID) && gObj.existsValue(GROUP_MODIFIED_AT))
                {
                    // ...or are from a different model
                    if (((string)gObj.getValue(GROUP_MODEL_ID)).Equals(m_rawModelData.uniqueModelId.ToString()))
                        liveGroups.Add(gObj);
                }
            }

            var prevGroups = new List<AutomatedMemberGroup>();
            // convert to object to hashset
            foreach (var grpObj in liveGroups)
            {
                // Internal id and modified time are stored as strings and parsed here, while type
                // and count are cast directly; one malformed string makes Guid.Parse or long.Parse
                // throw and aborts the whole read.
                prevGroups.Add(new AutomatedMemberGroup(Guid.Parse((string)grpObj.getValue(GROUP_INTERNAL_ID)),
                                                                        long.Parse((string)grpObj.getValue(GROUP_MODIFIED_AT)),
                                                                        (MemberType)(int)grpObj.getValue(GROUP_MEMBER_TYPE),
                                                                        (int)grpObj.getValue(GROUP_MEMBER_COUNT)));
            }

            // Entries that AutomatedMemberGroup's equality treats as equal collapse into one.
            return prevGroups.ToHashSet();
        }
    }
}
