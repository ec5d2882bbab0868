/*
 * Declares a single-item Grasshopper parameter for volume mesh values, kept off the toolbar, with
 * InstantiateT producing blank values whenever the base class needs one.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class VolumeMeshParameter : GH_Param<VolumeMeshGoo>
    {
        public VolumeMeshParameter()
            : base("Volume mesh", "VM", "Volume mesh for a LORVILOR model.", "LORVILOR", "Attributes", GH_ParamAccess.item) { /*do nothing*/ }

        /// <summary>
        /// Saved definitions find this parameter type by this GUID.
        /// </summary>
        public override Guid ComponentGuid => new Guid("8f995410-7cfc-4954-91d0-8ccc796eaa59");

        protected override Bitmap Icon => Properties.Resources.volume_mesh;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override VolumeMeshGoo InstantiateT() => new VolumeMeshGoo();
    }
}
