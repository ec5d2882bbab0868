/*
 * Hidden item-access parameter holding MaterialGoo values in the LORVILOR "Attributes"
 * subcategory. Its icon is the isotropic material bitmap, and all data handling comes from the
 * GH_Param base class.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Properties;
using System;

namespace pelrora.Parameters
{
    public class MaterialParameter : GH_Param<MaterialGoo>
    {
        public MaterialParameter()
            : base("Material", "M", "Material compatible with other LORVILOR components.", "LORVILOR", "Attributes", GH_ParamAccess.item)
        {
        }

        /// <summary>
        /// Grasshopper writes this Guid into saved files, so keep it constant.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("0fc0337b-e84f-4132-b02e-eab666d51761"); }
        }

        protected override System.Drawing.Bitmap Icon => Resources.isotropic_material;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override MaterialGoo InstantiateT()
        {
            return new MaterialGoo();
        }
    }
}
