/*
 * Declares a single-item Grasshopper parameter for whole models, kept off the toolbar, with
 * InstantiateT returning a blank model value when the base class needs one.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class ModelParameter : GH_Param<ModelGoo>
    {
        public ModelParameter()
            : base("Model", "M", "LORVILOR model.", "LORVILOR", "Model", GH_ParamAccess.item) { /*do nothing*/ }

        public override Guid ComponentGuid => new Guid("05459e75-f032-4954-8cc5-72b16925f4d7");

        protected override Bitmap Icon => Properties.Resources.model;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override ModelGoo InstantiateT() => new ModelGoo();
    }
}
