/*
 * Declares a single-item Grasshopper parameter for gravity data, kept off the toolbar, that builds
 * blank gravity values through InstantiateT when the base class needs one.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class GravityParameter : GH_Param<GravityGoo>
    {
        public GravityParameter()
            : base("Gravity", "Grav", "Gravity for an analysis or loadcase.", "LORVILOR", "Gravity", GH_ParamAccess.item) { /*do nothing*/ }

        public override Guid ComponentGuid => new Guid("be9c255e-3991-406d-b88e-7964d7c22096");

        protected override Bitmap Icon => Properties.Resources.load_gravity;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// Called by the base class whenever it needs a blank value to fill.
        /// </summary>
        protected override GravityGoo InstantiateT() => new GravityGoo();
    }
}
