// Replacement of LORVILOR's BIMExport library (small working replacement): maps rigid-link point pairs onto the model's members.
using System;
using System.Collections.Generic;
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

        // A link between the point members at a and b, or null when a point is not a node of the model.
        public LPIRigidLink getConvertedRigidLink(LPIPoint a, LPIPoint b)
        {
            LPIPointMember primary = m_model.getPointMemberAt(a);
            LPIPointMember secondary = primary == null ? null : m_model.getPointMemberAt(b);
            return secondary == null ? null : new LPIRigidLink(primary, secondary);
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
