/*
 * Hidden item-access parameter for LineMeshGoo values in the LORVILOR "Attributes" subcategory. It
 * adds no conversion logic of its own, so the GH_Param base class handles all incoming data.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Properties;
using System;

namespace pelrora.Parameters
{
    public class LineMeshParameter : GH_Param<LineMeshGoo>
    {
        public LineMeshParameter()
            : base("Line mesh", "LM", "Line mesh for a LORVILOR model.", "LORVILOR", "Attributes", GH_ParamAccess.item)
        {
        }

        /// <summary>
        /// Saved documents reference this Guid, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("7f023cda-9e25-4f78-83e0-c6d4a25b6625"); }
        }

        protected override System.Drawing.Bitmap Icon => Resources.line_mesh;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override LineMeshGoo InstantiateT()
        {
            return new LineMeshGoo();
        }
    }
}
