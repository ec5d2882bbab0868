/*
 * Declares a single-item Grasshopper parameter for rigid links, kept off the toolbar, whose
 * InstantiateT creates a blank rigid link when the base class needs one.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class RigidLinkParameter : GH_Param<RigidLinkGoo>
    {
        public RigidLinkParameter()
            : base("Rigid link", "RL", "Rigid link.", "LORVILOR", "Members", GH_ParamAccess.item) { /*do nothing*/ }

        /// <summary>
        /// Stable identity for saved files.
        /// </summary>
        public override Guid ComponentGuid => new Guid("2f634887-79d8-4733-8a80-aafdec5e488b");

        protected override Bitmap Icon => Properties.Resources.rigid_link;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override RigidLinkGoo InstantiateT() => new RigidLinkGoo();
    }
}
