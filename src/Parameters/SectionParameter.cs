/*
 * Declares a single-item Grasshopper parameter for section values, kept off the toolbar, with
 * InstantiateT building blank sections for the base class to fill.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class SectionParameter : GH_Param<SectionGoo>
    {
        public SectionParameter()
            : base("Section", "S", "Section compatible with other LORVILOR components.", "LORVILOR", "Attributes", GH_ParamAccess.item) { /*do nothing*/ }

        public override Guid ComponentGuid => new Guid("7d49361c-9ea7-479e-befa-e98cc138b386");

        /// <summary>
        /// Shares its icon with the surface section parameter.
        /// </summary>
        protected override Bitmap Icon => Properties.Resources.parametric_section;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override SectionGoo InstantiateT() => new SectionGoo();
    }
}
