/*
 * Declares a single-item Grasshopper parameter for model preview data that draws itself in the
 * Rhino viewport: Hidden records whether preview is off, IsPreviewCapable always reports true, and
 * each mesh or wire pass is delegated to the base class preview helpers.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using Rhino.Geometry;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class ModelPreviewParameter : GH_Param<ModelPreviewGoo>, IGH_PreviewObject
    {
        private bool m_hidden;

        public ModelPreviewParameter()
            : base("Model preview", "MdlPrvw", "Preview the sections, loads and supports for a LORVILOR model in Rhino's viewport.", "LORVILOR", "Model", GH_ParamAccess.item) { /*do nothing*/ }

        public override Guid ComponentGuid => new Guid("92c93f1e-d159-4bf6-976f-b0d6e257ca71");

        protected override Bitmap Icon => Properties.Resources.model;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public bool Hidden
        {
            get => m_hidden;
            set { m_hidden = value; }
        }

        public bool IsPreviewCapable => true;

        /// <summary>
        /// Returning an empty box leaves the viewport clipping bounds unaffected by this parameter.
        /// </summary>
        public BoundingBox ClippingBox => BoundingBox.Empty;

        protected override ModelPreviewGoo InstantiateT() => new ModelPreviewGoo();

        public void DrawViewportMeshes(IGH_PreviewArgs args) => Preview_DrawMeshes(args);

        public void DrawViewportWires(IGH_PreviewArgs args) => Preview_DrawWires(args);
    }
}
