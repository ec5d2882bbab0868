/*
 * Hidden item-access parameter for LoadGoo values in the LORVILOR "Attributes" subcategory. Data
 * casting and storage are inherited unchanged from GH_Param.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Properties;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class LoadParameter : GH_Param<LoadGoo>
    {
        public LoadParameter()
            : base("Load", "L", "Load for a LORVILOR model.", "LORVILOR", "Attributes", GH_ParamAccess.item)
        {
        }

        /// <summary>
        /// Saved documents locate this parameter by this Guid.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("6853481e-1125-41f7-b9c8-840d425831b2"); }
        }

        protected override Bitmap Icon => Resources.load;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override LoadGoo InstantiateT()
        {
            return new LoadGoo();
        }
    }
}
