/*
 * Wraps a GHRigidLink along with the id of the component instance that made it and a last-modified
 * stamp. Duplicate deep-copies the link through getDeepCopy and keeps the id and stamp. CastTo
 * returns the link as GHRigidLink or one of its base types, and CastFrom rejects everything.
 */
using Grasshopper.Kernel.Types;
using pelrora.Common;
using pelrora.DataModels;
using System;

namespace pelrora.Goos
{
    public class RigidLinkGoo : GH_Goo<GHRigidLink>, IModificationAwareGoo
    {
        /// <summary>
        /// Both stay at Guid.Empty and 0 when the empty constructor is used, since nothing else
        /// assigns them.
        /// </summary>
        private Guid m_componentId;
        private long m_lastModified;

        public RigidLinkGoo()
        {
            this.Value = null;
        }

        public RigidLinkGoo(GHRigidLink rigidLink, Guid instanceGuid, long lastModified)
        {
            this.Value = rigidLink;
            m_componentId = instanceGuid;
            m_lastModified = lastModified;
        }

        public override bool IsValid
        {
            get
            {
                return this.Value != null;
            }
        }

        public override string TypeName
        {
            get
            {
                return "Rigid link";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Defines a rigid link.";
            }
        }

        public Guid componentId => m_componentId;

        public long lastModified => m_lastModified;

        /// <summary>
        /// The copy carries the same componentId and lastModified as the source, so both report the
        /// same producing component and stamp.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            return new RigidLinkGoo(Value.getDeepCopy(), m_componentId, m_lastModified);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Returns true even for an empty goo, with target left at default; other target types get
        /// default and false.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GHRigidLink)))
            {
                if (Value == null)
                {
                    target = default;
                }
                else
                {
                    target = (Q)(object)Value;
                }
                return true;
            }
            target = default;
            return false;
        }

        public override bool CastFrom(object source)
        {
            return false;
        }
    }
}
