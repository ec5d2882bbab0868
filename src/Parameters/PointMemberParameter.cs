/*
 * Declares a list-access Grasshopper parameter for point members that can preview its data in the
 * Rhino viewport; Hidden stores the preview toggle and the mesh and wire draw calls are passed
 * straight to the base class helpers.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.Goos;
using pelrora.Properties;
using Rhino.Geometry;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class PointMemberParameter : GH_Param<PointMemberGoo>, IGH_PreviewObject
    {
        private bool m_hidden;

        public PointMemberParameter()
            : base("Point member", "PM", "Point member.", "LORVILOR", "Members", GH_ParamAccess.list) { /*do nothing*/ }

        public override Guid ComponentGuid => new Guid("7f820af6-dfc1-49a9-a632-2b9481e4afa2");

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override Bitmap Icon => Resources.point_member;

        public bool Hidden
        {
            get => m_hidden;
            set { m_hidden = value; }
        }

        public bool IsPreviewCapable => true;

        /// <summary>
        /// An empty box means these previews never widen the viewport clipping bounds.
        /// </summary>
        public BoundingBox ClippingBox => BoundingBox.Empty;

        public void DrawViewportMeshes(IGH_PreviewArgs args) => Preview_DrawMeshes(args);

        public void DrawViewportWires(IGH_PreviewArgs args) => Preview_DrawWires(args);
    }
}
