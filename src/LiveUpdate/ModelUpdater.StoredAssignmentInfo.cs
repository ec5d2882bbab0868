/*
 * Brings stored assignment data in the database up to date with the live model, working through
 * m_db value operations. It first removes the member group mapping arrays of assignments that
 * getDeletedAssignmentIds reports, then rebuilds the modification timestamp array from current
 * values. Finally it rewrites the mapping array of each assignment that has member groups in the
 * given dependency graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelrora.LiveUpdate
{
	public partial class ModelUpdater
	{
		private void updateStoredAssignmentInfo(Dictionary<Guid, HashSet<Guid>> assignmentToMemberGroupDependencyGraph)
		{
		    List<AssignmentLinkInfo> liveStoredAssignmentInfo = getLiveStoredAssignmentInfo();
		    Guid[] deletedAssignmentIds = getDeletedAssignmentIds(liveStoredAssignmentInfo).ToArray();
		    foreach (Guid deletedAssignmentId in deletedAssignmentIds)
		    {
		        string strMappingArrayName = getStoredAssignmentMemberGroupMappingsArrayName(deletedAssignmentId);
		        if (m_db.existsValue(strMappingArrayName))
		        { m_db.removeValue(strMappingArrayName); }
		    }
		    // The timestamp array is dropped and rebuilt each run, so it holds only current
		    // entries and is absent when there are none.
		    string strModificationTimestampArrayName = getStoredAssignmentModificationTimestampsArrayName();
		    if (m_db.existsValue(strModificationTimestampArrayName))
		    { m_db.removeValue(strModificationTimestampArrayName); }
		    var currentAssignmentModificationTimestamps = getCurrentAssignmentModificationTimestamps();
		    // Each entry joins key and value with a colon, as "key:value".
		    string[] strModificationTimestamps = currentAssignmentModificationTimestamps.Select(amt => amt.Key.ToString() + ":" + amt.Value.ToString()).ToArray();
		    if (strModificationTimestamps.Length > 0)
		    {
		        m_db.createValue(strModificationTimestampArrayName);
		        m_db.setValue(strModificationTimestampArrayName, strModificationTimestamps);
		    }
		    // Assignments whose set is empty are skipped, so any mapping array already stored for
		    // them stays unchanged.
		    foreach (Guid assignmentid in assignmentToMemberGroupDependencyGraph.Keys)
		    {
		        HashSet<Guid> available = assignmentToMemberGroupDependencyGraph[assignmentid];
		        if (available.Any())
		        {
		            string[] strMemberGroupIdsRegistered = available.Select(g => g.ToString()).ToArray();
		            string strMappingArrayName = getStoredAssignmentMemberGroupMappingsArrayName(assignmentid);
		            // Removing before creating replaces the whole array rather than merging with
		            // old group ids.
		            if (m_db.existsValue(strMappingArrayName))
		            { m_db.removeValue(strMappingArrayName); }
		            m_db.createValue(strMappingArrayName);
		            m_db.setValue(strMappingArrayName, strMemberGroupIdsRegistered);
		        }
		    }
		}
	}
}
