/*
 * Declares a single-item Grasshopper parameter for supports, kept off the toolbar, whose
 * InstantiateT returns a fresh blank support whenever the base class asks.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class SupportParameter : GH_Param<SupportGoo>
    {
        public SupportParameter()
            : base("Support", "S", "Support for a LORVILOR model.", "LORVILOR", "Attributes", GH_ParamAccess.item) { /*do nothing*/ }

        /// <summary>
        /// Saved files match this parameter by this GUID.
        /// </summary>
        public override Guid ComponentGuid => new Guid("70e1ec7c-0c11-4353-9379-93bf2cbbb58e");

        protected override Bitmap Icon => Properties.Resources.support;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override SupportGoo InstantiateT() => new SupportGoo();
    }
}
