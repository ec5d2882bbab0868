/*
 * Hidden item-access parameter for LineMeshReleasesGoo values under LORVILOR "Attributes". It
 * overrides only identity, icon, exposure and the blank instance, and leaves every other behaviour
 * to GH_Param.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Properties;
using System;

namespace pelrora.Parameters
{
    public class LineMeshReleasesParameter : GH_Param<LineMeshReleasesGoo>
    {
        public LineMeshReleasesParameter()
            : base("Releases ", "R", "Releases for line meshes.", "LORVILOR", "Attributes", GH_ParamAccess.item)
        {
        }

        /// <summary>
        /// Grasshopper matches saved objects by this Guid, so it must never change.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("9f1db22b-5ed3-49ad-b28d-68f2c4449968"); }
        }

        protected override System.Drawing.Bitmap Icon => Resources.line_mesh_release;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override LineMeshReleasesGoo InstantiateT()
        {
            return new LineMeshReleasesGoo();
        }
    }
}
