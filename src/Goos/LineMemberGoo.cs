/*
 * Wraps a GHLineMember together with its Rhino curve, the id of the component instance that
 * produced it and a last-modified stamp. The curve is the member's Rhino geometry: CastTo hands it
 * out as a GH_Curve, Duplicate copies it, and CastFrom rebuilds it from the member's own curve.
 * The id and stamp are set only by the full constructor and pass through Duplicate unchanged.
 */
using Grasshopper.Kernel.Types;
using pelrora.Common;
using pelrora.Converter;
using pelrora.DataModels;
using Rhino.Geometry;
using System;

namespace pelrora.Goos
{
    public class LineMemberGoo : GH_Goo<GHLineMember>, IModificationAwareGoo
    {
        /// <summary>
        /// Rhino form of the member's curve. It is set by the four-argument constructor or rebuilt
        /// by CastFrom, and stays null after the empty constructor.
        /// </summary>
        private Curve m_rhinoCurve;
        private Guid m_componentId;
        private long m_lastModified;

        public LineMemberGoo()
        {
            this.Value = null;
        }

        public LineMemberGoo(GHLineMember lineMember, Curve rhinoCurve, Guid instanceGuid, long lastModified)
        {
            this.Value = lineMember;
            m_rhinoCurve = rhinoCurve;
            m_componentId = instanceGuid;
            m_lastModified = lastModified;
        }

        public Curve rhinoCurve => m_rhinoCurve;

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
                return "Line member";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Defines a structural line member with all of its attributes.";
            }
        }

        public BoundingBox ClippingBox
        {
            get
            {
                return BoundingBox.Empty;
            }
        }

        /// <summary>
        /// Builds a new GHLineMember from the current member's curve, materials, sections, mesh,
        /// attributes and group names. It pairs that member with a separate copy of the Rhino curve
        /// made by DuplicateCurve.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            var lineMemberCopy = new GHLineMember(
                Value.curve, Value.materials, Value.sections, Value.mesh, Value.otherAttributes, Value.groupNames);

            return new LineMemberGoo(lineMemberCopy, m_rhinoCurve.DuplicateCurve(), m_componentId, m_lastModified);
        }

        public override string ToString()
        {
            return TypeName;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GHLineMember)))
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
            // Reached only when Q is GH_Curve or a base of it that GHLineMember does not fit,
            // since targets like object were already handled above. The GH_Curve wraps the stored
            // curve rather than one converted from Value.
            if (typeof(Q).IsAssignableFrom(typeof(GH_Curve)))
            {
                if (Value == null)
                {
                    target = default;
                }
                else
                {
                    // Convert the line member to its Rhino curve
                    target = (Q)(object)new GH_Curve(m_rhinoCurve);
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
            // Only a raw GHLineMember is accepted. The Rhino curve is regenerated from its curve
            // with lpiCurveToRhinoCurve and false, while componentId and lastModified keep
            // whatever this goo held before.
            if (source is GHLineMember)
            {
                Value = (GHLineMember)source;
                m_rhinoCurve = GeometryConversions.lpiCurveToRhinoCurve(Value.curve, false);
                return true;
            }
            return false;
        }
    }
}
