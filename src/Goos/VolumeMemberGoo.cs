/*
 * Wraps a GHVolumeMember with its Rhino Brep, a list of LPISurface and BrepFace pairs, the id of
 * the producing component and a last-modified stamp. CastTo can return the member or its Brep
 * wrapped in a GH_Brep. CastFrom takes a bare GHVolumeMember and leaves the Brep, map, id and
 * stamp untouched. Duplicate rebuilds the member with a new materials list but passes on the same
 * Brep and face-map objects.
 */
using BIMExport.LPIGeometry;
using Grasshopper.Kernel.Types;
using pelrora.Common;
using pelrora.DataModels;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelrora.Goos
{
    public class VolumeMemberGoo : GH_Goo<GHVolumeMember>, IModificationAwareGoo
    {
        private Brep m_rhinoBrep;
        /// <summary>
        /// Exposed through rhinoBrepFaceMap without copying, so callers receive the list this goo
        /// holds. It is null after the empty constructor.
        /// </summary>
        private List<(LPISurface, BrepFace)> m_rhinoBrepFaceMap;
        private Guid m_componentId;
        private long m_lastModified;

        public VolumeMemberGoo()
        {
            this.Value = null;
        }

        public VolumeMemberGoo(
            GHVolumeMember volumeMember,
            Brep rhinoBrep,
            List<(LPISurface, BrepFace)> rhinoBrepFaceMap,
            Guid instanceGuid,
            long lastModified)
        {
            this.Value = volumeMember;
            m_rhinoBrepFaceMap = rhinoBrepFaceMap;
            m_rhinoBrep = rhinoBrep;
            m_componentId = instanceGuid;
            m_lastModified = lastModified;
        }

        public List<(LPISurface, BrepFace)> rhinoBrepFaceMap => m_rhinoBrepFaceMap;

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
                return "Volume member";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Defines a structural volume member with all of its attributes.";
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
        /// Only materials is copied with ToList; volume, volume mesh, attributes and group names go
        /// in as they are. The original and the duplicate hold the same Brep and face-map list, so
        /// a change to that list shows in both.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            var volumeMemberCopy = new GHVolumeMember(
                Value.volume,
                Value.materials.ToList(),
                Value.volumeMesh,
                Value.otherAttributes,
                Value.groupNames);

            return new VolumeMemberGoo(volumeMemberCopy, m_rhinoBrep, m_rhinoBrepFaceMap, m_componentId, m_lastModified);
        }

        public override string ToString()
        {
            return TypeName;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GHVolumeMember)))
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
            // A GH_Brep target wraps the stored m_rhinoBrep itself. Q types that fit both
            // GHVolumeMember and GH_Brep, such as object, were already handled above and receive
            // the member.
            if (typeof(Q).IsAssignableFrom(typeof(GH_Brep)))
            {
                if (Value == null)
                {
                    target = default;
                }
                else
                {
                    // Convert the volume member to its Rhino Brep
                    target = (Q)(object)new GH_Brep(m_rhinoBrep);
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
            // Value is replaced while m_rhinoBrep keeps its old value. A goo filled this way after
            // the empty constructor therefore has no Brep for the GH_Brep cast.
            if (source is GHVolumeMember)
            {
                Value = (GHVolumeMember)source;
                return true;
            }
            return false;
        }
    }
}
