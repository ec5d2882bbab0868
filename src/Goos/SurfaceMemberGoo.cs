/*
 * Wraps a GHSurfaceMember with its Rhino BrepFace, the producing component's id and a
 * last-modified stamp. CastTo can hand out the member itself or turn the face into a GH_Brep or
 * GH_Surface. CastFrom takes a bare GHSurfaceMember but leaves the face and the other fields as
 * they were. Duplicate rebuilds the member with new material and section lists and reuses the same
 * face, id and stamp.
 */
using Grasshopper.Kernel.Types;
using pelrora.Common;
using pelrora.DataModels;
using Rhino.Geometry;
using System;
using System.Linq;

namespace pelrora.Goos
{
    public class SurfaceMemberGoo : GH_Goo<GHSurfaceMember>, IModificationAwareGoo
    {
        private BrepFace m_rhinoFace;
        private Guid m_componentId;
        private long m_lastModified;

        public SurfaceMemberGoo()
        {
            this.Value = null;
        }

        public SurfaceMemberGoo(GHSurfaceMember surfaceMember, BrepFace rhinoFace, Guid instanceGuid, long lastModified)
        {
            this.Value = surfaceMember;
            m_rhinoFace = rhinoFace;
            m_componentId = instanceGuid;
            m_lastModified = lastModified;
        }

        public BrepFace rhinoFace => m_rhinoFace;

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
                return "Surface member";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Defines a structural surface member with all of its attributes.";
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
        /// Materials and sections are copied into new lists with ToList. The surface, mesh,
        /// attributes, group names and BrepFace are passed on as they are.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            var surfaceMemberCopy = new GHSurfaceMember(
                Value.surface,
                Value.materials.ToList(),
                Value.sections.ToList(),
                Value.surfaceMesh,
                Value.otherAttributes,
                Value.groupNames);

            return new SurfaceMemberGoo(surfaceMemberCopy, m_rhinoFace, m_componentId, m_lastModified);
        }

        public override string ToString()
        {
            return TypeName;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GHSurfaceMember)))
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
            // Q may be GH_Brep, GH_Surface or a base of either. GH_Brep is tested first, so a
            // shared base such as IGH_GeometricGoo receives a GH_Brep, and only a Q that fits
            // GH_Surface alone gets a GH_Surface. Both wrap a new Brep that Brep.CreateFromSurface
            // makes from the stored face.
            if (typeof(Q).IsAssignableFrom(typeof(GH_Brep)) || typeof(Q).IsAssignableFrom(typeof(GH_Surface)))
            {
                if (Value == null)
                {
                    target = default;
                }
                else
                {
                    // Convert the surface member to its Rhino BrepFace
                    target = typeof(Q).IsAssignableFrom(typeof(GH_Brep)) ? (Q)(object)new GH_Brep(Brep.CreateFromSurface(m_rhinoFace)) : (Q)(object)new GH_Surface(Brep.CreateFromSurface(m_rhinoFace));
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
            // Only Value changes here; m_rhinoFace, componentId and lastModified keep their
            // earlier values. Later geometry casts therefore still use the face set at
            // construction.
            if (source is GHSurfaceMember)
            {
                Value = (GHSurfaceMember)source;
                return true;
            }
            return false;
        }
    }
}
