// Replacement of LORVILOR's BIMExport library (small working replacement): maps rigid-link point pairs onto the model's members.
using System;
using System.Collections.Generic;
using System.Linq;
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;

namespace BIMExport.Converter
{
    public class LPIRigidLinkConverter
    {
        public class CouldNotCreateLinksWithUniquePrimaryPoints : Exception
        {
            public CouldNotCreateLinksWithUniquePrimaryPoints(string message) : base(message)
            {
            }
        }

        readonly LPIModelData m_model;

        public LPIRigidLinkConverter(LPIModelData model)
        {
            m_model = model;
        }

        // A link between the point members at a and b, or null when a point is not a vertex of the model.
        public LPIRigidLink getConvertedRigidLink(LPIPoint a, LPIPoint b)
        {
            LPIPointMember primary = pointMemberAt(a);
            LPIPointMember secondary = primary == null ? null : pointMemberAt(b);
            return secondary == null ? null : new LPIRigidLink(primary, secondary);
        }

        // The point member at p; one is created when p is an end point of a member's curve.
        LPIPointMember pointMemberAt(LPIPoint p)
        {
            LPIPointMember member = m_model.getPointMemberAt(p);
            if (member != null)
            {
                return member;
            }
            IEnumerable<LPICurve> curves = m_model.lineMembers.Select(m => m.curve)
                .Concat(m_model.surfaceMembers.SelectMany(m => m.surface.allCurves()))
                .Concat(m_model.volumeMembers.SelectMany(m => m.volume.surfaces.SelectMany(s => s.allCurves())));
            if (curves.Any(c => c.startPoint.coincidesWith(p) || c.endPoint.coincidesWith(p)))
            {
                return m_model.createPointMember(p);
            }
            return null;
        }

        // No two links may share a primary point: a link whose primary is taken is turned round;
        // throws when its secondary is taken as well.
        public void setUniquePrimaryJointPointsForRigidLinks()
        {
            var primaries = new HashSet<LPIPointMember>();
            foreach (LPIRigidLink link in m_model.rigidLinks)
            {
                if (primaries.Contains(link.primary))
                {
                    if (primaries.Contains(link.secondary))
                    {
                        throw new CouldNotCreateLinksWithUniquePrimaryPoints($"Rigid links at {link.primary.point} and {link.secondary.point} cannot have unique primary points.");
                    }
                    (link.primary, link.secondary) = (link.secondary, link.primary);
                }
                primaries.Add(link.primary);
            }
        }
    }
}
