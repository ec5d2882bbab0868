/*
 * Declares a single-item Grasshopper parameter for loadcase values, kept off the toolbar, that
 * creates blank loadcases through InstantiateT.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class LoadcaseParameter : GH_Param<LoadcaseGoo>
    {
        public LoadcaseParameter()
            : base("Loadcase", "LC", "Loadcase.", "LORVILOR", "Model", GH_ParamAccess.item) { /*do nothing*/ }

        /// <summary>
        /// Saved files locate this parameter type by this GUID.
        /// </summary>
        public override Guid ComponentGuid => new Guid("100c1ba3-c84c-4c36-8cd4-df03fa4ccda7");

        protected override Bitmap Icon => Properties.Resources.loadcase;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override LoadcaseGoo InstantiateT() => new LoadcaseGoo();
    }
}
