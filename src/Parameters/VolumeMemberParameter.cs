/*
 * Declares a list-access Grasshopper parameter for volume members, kept off the toolbar; it does
 * not override InstantiateT and leaves creating blank values to the base class.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class VolumeMemberParameter : GH_Param<VolumeMemberGoo>
    {
        public VolumeMemberParameter()
            : base("Volume member", "VM", "Volume member.", "LORVILOR", "Members", GH_ParamAccess.list) { /*do nothing*/ }

        public override Guid ComponentGuid => new Guid("29b4a108-1b63-4a0e-b183-18bd10e74db4");

        protected override Bitmap Icon => Properties.Resources.volume_member;

        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
