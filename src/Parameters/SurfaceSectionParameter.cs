/*
 * Declares a single-item Grasshopper parameter for surface sections, kept off the toolbar,
 * creating blank surface sections through InstantiateT when the base class needs one.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class SurfaceSectionParameter : GH_Param<SurfaceSectionGoo>
    {
        public SurfaceSectionParameter()
            : base("Surface section", "S", "Surface section compatible with other LORVILOR components.", "LORVILOR", "Attributes", GH_ParamAccess.item) { /*do nothing*/ }

        public override Guid ComponentGuid => new Guid("900ca5cc-0f35-4f96-887b-59bc70137e73");

        /// <summary>
        /// Reuses the section parameter's icon, so the two look alike on the canvas.
        /// </summary>
        protected override Bitmap Icon => Properties.Resources.parametric_section;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override SurfaceSectionGoo InstantiateT() => new SurfaceSectionGoo();
    }
}
