using System;
using System.Linq;

namespace pelrora.LiveUpdate
{
    /*
     * AutomatedMemberGroup is used to detect changes to model geometry in LORVILOR.
     * It stores some basic info (id, count, type, last modified) of all the members
     * in a LORVILOR model for easy comparison against itself. 
     * If an AutomatedMemberGroup differs from the previous time it was computed, we can
     * deduce that the model geometry has changed.
     */
    class AutomatedMemberGroup
    {

        private Guid m_groupId;
        private long m_lastModified;
        private MemberType m_memberType;
        private int m_memberCount;

        public AutomatedMemberGroup(Guid groupId, long lastModified, MemberType memberType, int memberCount)
        {
            m_groupId = groupId;
            m_lastModified = lastModified;
            m_memberType = memberType;
            m_memberCount = memberCount;
        }

        public Guid groupId { get { return m_groupId; } }
        public long lastModified { get { return m_lastModified; } }
        public MemberType memberType { get { return m_memberType; } }
        public int memberCount { get { return m_memberCount; } }

        /// <summary>
        /// Two snapshots are equal only if all four fields match, so a change to any one of them,
        /// such as a newer lastModified or a different member count, counts as a geometry change.
        /// Any object that is not an AutomatedMemberGroup, including null, compares unequal.
        /// </summary>
        override public bool Equals(Object obj)
        {
            var other = obj as AutomatedMemberGroup;
            if(other == null)
            {
                return false;
            }
            return
                this.groupId.Equals(other.groupId) &&
                this.lastModified == other.lastModified &&
                this.memberType.Equals(other.memberType) &&
                this.memberCount == other.memberCount;  
        }

        /// <summary>
        /// Hashes the same four fields that Equals compares, so groups that are equal always get
        /// the same hash code.
        /// </summary>
        override public int GetHashCode()
        {
            // Unchecked makes the multiplications and sums wrap on overflow instead of throwing.
            unchecked
            {
                // 17 and 31 are prime
                return 17 + this.groupId.GetHashCode() * 31 +
                                this.lastModified.GetHashCode() * 31 +
                                this.memberType.GetHashCode() * 31 +
                                this.memberCount.GetHashCode() * 31;
            }
        }

        override public string ToString()
        {
            return String.Format("id:{0} modified:{1} type:{2} n:{3}", groupId, lastModified, memberType, memberCount);
        }
    }
}
