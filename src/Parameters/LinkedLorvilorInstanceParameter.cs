/*
 * Declares a single-item Grasshopper parameter for a model reached through a live link to the
 * script, kept off the toolbar, whose InstantiateT supplies blank linked-instance values.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class LinkedLorvilorInstanceParameter : GH_Param<LinkedLorvilorInstanceGoo>
    {
        public LinkedLorvilorInstanceParameter()
            : base("Linked model", "LnkMdl", "LORVILOR model connected with live link to this script.", "LORVILOR", "Model", GH_ParamAccess.item) { /*do nothing*/ }

        public override Guid ComponentGuid => new Guid("ea9c6077-08d0-465a-b320-cc5098aa5a07");

        protected override Bitmap Icon => Properties.Resources.live_link;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// Returns a fresh instance on each call, so no two items share one.
        /// </summary>
        protected override LinkedLorvilorInstanceGoo InstantiateT() => new LinkedLorvilorInstanceGoo();
    }
}
