/*
 * Declares a single-item Grasshopper parameter for tendon profiles, kept off the toolbar, whose
 * InstantiateT returns blank tendon profiles for the base class.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class TendonProfileParameter : GH_Param<TendonProfileGoo>
    {
        public TendonProfileParameter()
            : base("Tendon profile", "PTPrf", "Tendon profile for a LORVILOR model.", "LORVILOR", "Prestress", GH_ParamAccess.item) { /*do nothing*/ }

        /// <summary>
        /// Stable identity that saved definitions use to find this parameter type.
        /// </summary>
        public override Guid ComponentGuid => new Guid("c3b2481c-88de-4b55-9934-74df6452729b");

        protected override Bitmap Icon => null;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override TendonProfileGoo InstantiateT() => new TendonProfileGoo();
    }
}
