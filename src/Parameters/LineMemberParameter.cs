/*
 * Declares a list-access Grasshopper parameter for line members that can also draw its data in the
 * Rhino viewport: the Hidden flag records whether preview is switched off, and the two draw
 * methods hand each preview pass to the base class helpers.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.Goos;
using Rhino.Geometry;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class LineMemberParameter : GH_Param<LineMemberGoo>, IGH_PreviewObject
    {
        private bool m_hidden;

        public LineMemberParameter()
            : base("Line members", "LM", "Line members.", "LORVILOR", "Members", GH_ParamAccess.list) { /*do nothing*/ }

        public override Guid ComponentGuid => new Guid("508ef6b7-2513-416e-b8f0-4598d4930250");

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override Bitmap Icon => Properties.Resources.line_member;

        public bool Hidden
        {
            get => m_hidden;
            set { m_hidden = value; }
        }

        public bool IsPreviewCapable => true;

        /// <summary>
        /// An empty box adds nothing when the viewport unions clipping bounds.
        /// </summary>
        public BoundingBox ClippingBox => BoundingBox.Empty;

        public void DrawViewportMeshes(IGH_PreviewArgs args) => Preview_DrawMeshes(args);

        public void DrawViewportWires(IGH_PreviewArgs args) => Preview_DrawWires(args);
    }
}
