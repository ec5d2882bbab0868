/*
 * Declares a single-item Grasshopper parameter carrying inspection locations used for results
 * extraction; it stays off the toolbar and returns blank inspection location values from
 * InstantiateT.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class InspectionLocationParameter : GH_Param<InspectionLocationGoo>
    {
        public InspectionLocationParameter()
            : base("Inspection location", "InspLoc", "Inspection location for results extraction.", "LORVILOR", "6.Results", GH_ParamAccess.item) { /*do nothing*/ }

        /// <summary>
        /// Fixed identity of this parameter type in saved definitions; keep it unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("c17dc789-7666-459d-9a82-b3d0c887edab");

        protected override Bitmap Icon => Properties.Resources.inspection_location;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override InspectionLocationGoo InstantiateT() => new InspectionLocationGoo();
    }
}
