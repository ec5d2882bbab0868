/*
 * Wraps a GHPointMember with its Rhino point, the id of the producing component instance and a
 * last-modified stamp. The stored Point3d is the member's geometry as Rhino sees it: CastTo
 * returns it as a GH_Point and CastFrom recomputes it from the member's own point. Duplicate
 * rebuilds the member from its point, attributes and group names, and passes the id and stamp on
 * unchanged.
 */
using Grasshopper.Kernel.Types;
using pelrora.Common;
using pelrora.Converter;
using pelrora.DataModels;
using Rhino.Geometry;
using System;

namespace pelrora.Goos
{
    public class PointMemberGoo : GH_Goo<GHPointMember>, IModificationAwareGoo
    {
        /// <summary>
        /// Point3d is a value type, so Duplicate and CastTo each get their own copy of the
        /// coordinates. After the empty constructor it holds the default point (0,0,0).
        /// </summary>
        private Point3d m_rhinoPoint;
        private Guid m_componentId;
        private long m_lastModified;

        public PointMemberGoo()
        {
            this.Value = null;
        }

        public PointMemberGoo(GHPointMember pointMember, Point3d rhinoPoint, Guid instanceGuid, long lastModified)
        {
            this.Value = pointMember;
            m_rhinoPoint = rhinoPoint;
            m_componentId = instanceGuid;
            m_lastModified = lastModified;
        }

        public Point3d rhinoPoint => m_rhinoPoint;

        public Guid componentId => m_componentId;

        public long lastModified => m_lastModified;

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
                return "Point member";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Defines a point member with all of its attributes.";
            }
        }

        public BoundingBox ClippingBox
        {
            get
            {
                return BoundingBox.Empty;
            }
        }

        public override IGH_Goo Duplicate()
        {
            var pointMemberCopy = new GHPointMember(Value.point, Value.otherAttributes, Value.groupNames);

            return new PointMemberGoo(pointMemberCopy, m_rhinoPoint, m_componentId, m_lastModified);
        }

        public override string ToString()
        {
            return TypeName;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GHPointMember)))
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
            // The GH_Point is built from the cached point rather than from Value.point. It
            // therefore reflects the conversion made when the goo was constructed or last cast
            // into.
            if (typeof(Q).IsAssignableFrom(typeof(GH_Point)))
            {
                if (Value == null)
                {
                    target = default;
                }
                else
                {
                    // Convert the point member to its Rhino point
                    target = (Q)(object)new GH_Point(m_rhinoPoint);
                }
                return true;
            }
            target = default;
            return false;
        }

        public override bool CastFrom(object source)
        {
            if (source == null)
            {
                return false;
            }
            // Accepting a GHPointMember also refreshes m_rhinoPoint through lpiPtToRhinoPt with
            // false. componentId and lastModified stay as they were, which for a goo made by the
            // empty constructor means Guid.Empty and 0.
            if (source is GHPointMember)
            {
                Value = (GHPointMember)source;
                m_rhinoPoint = GeometryConversions.lpiPtToRhinoPt(Value.point, false);
                return true;
            }
            return false;
        }
    }
}
