/*
 * Holds one assignment's id, its last-modified value and the set of member group ids mapped to it,
 * and compares two such records by value. Equals and GetHashCode both use all three parts, so
 * instances can serve as keys in hash-based collections; ToString shows only the id and the
 * modified value.
 */
using pelrora.Common;
using System;
using System.Collections.Generic;

namespace pelrora.LiveUpdate
{
    internal class AssignmentLinkInfo
    {
        #region CONSTRUCTORS
        public AssignmentLinkInfo(Guid assignmentId, long lastModified, HashSet<Guid> mappedMemberGroupIds)
        {
            m_assignment = assignmentId;
            m_lastModified = lastModified;
            m_mappedMemberGroupIds = mappedMemberGroupIds;
        }
        #endregion

        #region PROPERTIES
        public Guid assignmentId
        {
            get { return m_assignment; }
        }

        public long lastModified
        {
            get { return m_lastModified; }
        }

        public HashSet<Guid> mappedMemberGroupIds
        {
            get { return m_mappedMemberGroupIds; }
        }

        Guid m_assignment;
        long m_lastModified;
        HashSet<Guid> m_mappedMemberGroupIds;
        #endregion

        #region METHODS
        /// <summary>
        /// Returns false for null or any other type; otherwise all three parts must match, with the
        /// group ids compared by SetEquals, so their order does not matter.
        /// </summary>
        public override bool Equals(Object obj)
        {
            AssignmentLinkInfo aliObj = obj as AssignmentLinkInfo;
            if (aliObj == null)
            {
                return false;
            }

            bool ary = assignmentId.Equals(aliObj.assignmentId);

            bool lmy = this.lastModified.Equals(aliObj.lastModified);

            bool mmig = mappedMemberGroupIds.SetEquals(aliObj.mappedMemberGroupIds);

            return ary && lmy && mmig;
        }

        public override int GetHashCode()
        {
            // Mixes the id, the modified value and the item hash of the group ids; objects that
            // Equals treats as equal must produce the same value here for dictionary and set
            // lookups.
            return 17 + (assignmentId.GetHashCode() * 31) + (this.lastModified.GetHashCode() * 31) + Extensions.getHashCodeOfItems(this.m_mappedMemberGroupIds);
        }

        public override string ToString()
        {
            return string.Format("id:{0} modified:{1}", this.assignmentId, this.lastModified);
        }
        #endregion
    }
}
