/*
 * Declares a list-access Grasshopper parameter for surface members, kept off the toolbar; it does
 * not override InstantiateT and leaves creating blank values to the base class.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Properties;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class SurfaceMemberParameter : GH_Param<SurfaceMemberGoo>
    {
        public SurfaceMemberParameter()
            : base("Surface member", "SM", "Surface member.", "LORVILOR", "Members", GH_ParamAccess.list) { /*do nothing*/ }

        public override Guid ComponentGuid => new Guid("cc57f6cf-c72b-4c82-9ff7-b3176f9c99f9");

        protected override Bitmap Icon => Resources.surface_member;

        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
