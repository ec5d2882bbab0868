/*
 * Declares a single-item Grasshopper parameter for surface mesh values, kept off the toolbar, with
 * InstantiateT producing blank values whenever the base class needs one.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class SurfaceMeshParameter : GH_Param<SurfaceMeshGoo>
    {
        public SurfaceMeshParameter()
            : base("Surface mesh", "SM", "Surface mesh for a LORVILOR model.", "LORVILOR", "Attributes", GH_ParamAccess.item) { /*do nothing*/ }

        /// <summary>
        /// Keep unchanged: saved definitions look up this parameter type by it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("3ce24691-9795-4c52-90f3-93b4530e4f52");

        protected override Bitmap Icon => Properties.Resources.surface_mesh;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override SurfaceMeshGoo InstantiateT() => new SurfaceMeshGoo();
    }
}
