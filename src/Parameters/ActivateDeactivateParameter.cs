/*
 * Grasshopper parameter that carries ActivateDeactivateGoo values with item access, filed under
 * the LORVILOR "Attributes" subcategory and hidden from the toolbar.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Properties;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class ActivateDeactivateParameter : GH_Param<ActivateDeactivateGoo>
    {
        /// <summary>
        /// Public and static so other code can show the same display name that the constructor
        /// passes to the base class.
        /// </summary>
        public static readonly string PARAMETER_LONG_NAME = "Activate/deactivate";

        public ActivateDeactivateParameter()
            : base(PARAMETER_LONG_NAME, "Act/deact", "Activate/deactivate attribute.", "LORVILOR", "Attributes", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("1e97662b-0449-4462-befa-22a2c002e403"); }
        }

        protected override Bitmap Icon => Resources.actdeact;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override ActivateDeactivateGoo InstantiateT()
        {
            return new ActivateDeactivateGoo();
        }
    }
}
