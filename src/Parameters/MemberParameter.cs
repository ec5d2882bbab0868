/*
 * Declares a parameter that accepts any goo and, once incoming data is collected, normalizes each
 * item into one of six member kinds: line, point, surface or volume member, rigid link or tendon
 * profile. Items already of those kinds and nulls pass untouched, the rest are cast in a fixed
 * order and unconvertible ones become null with a warning. Finally the whole tree is flattened
 * into one branch.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class MemberParameter : GH_Param<IGH_Goo>
    {
        public static readonly string PARAMETER_LONG_NAME = "Member";

        public MemberParameter()
            : base(PARAMETER_LONG_NAME, "M", "Create a structural member.", "LORVILOR", "Members", GH_ParamAccess.item) { /*do nothing*/ }

        public override Guid ComponentGuid => new Guid("b90f24f5-b1ad-40bd-aea0-87398cc89735");

        protected override Bitmap Icon => Properties.Resources.line_member;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override IGH_Goo InstantiateT() => new GH_ObjectWrapper();

        protected override void OnVolatileDataCollected()
        {
            for (int a = 0; a < m_data.PathCount; a++)
            {
                var branch = m_data.Branches[a];
                for (int i = 0; i < branch.Count; i++)
                {
                    var item = branch[i];
                    if (item is null || item is LineMemberGoo or PointMemberGoo or RigidLinkGoo or SurfaceMemberGoo or TendonProfileGoo or VolumeMemberGoo) continue;
                    else if (item.CastTo(out LineMemberGoo lineMember)) { branch[i] = lineMember; continue; }
                    else if (item.CastTo(out PointMemberGoo pointMember)) { branch[i] = pointMember; continue; }
                    else if (item.CastTo(out SurfaceMemberGoo surfaceMember)) { branch[i] = surfaceMember; continue; }
                    else if (item.CastTo(out VolumeMemberGoo volumeMember)) { branch[i] = volumeMember; continue; }
                    else if (item.CastTo(out RigidLinkGoo rigidLink)) { branch[i] = rigidLink; continue; }
                    else if (item.CastTo(out TendonProfileGoo tendonProfileConnection)) { branch[i] = tendonProfileConnection; continue; }
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Data conversion failed from type {item.TypeName} to {PARAMETER_LONG_NAME}.");
                    branch[i] = null;
                }
            }
            // Example: branches holding 2 and 3 items become one branch of 5, in path order.
            m_data.Flatten(null);
        }
    }
}
