/*
 * Hidden item-access parameter holding AssignLoadPointGoo values. Its display text and
 * "Assignments" subcategory are identical to those of the other assignment parameters, so in the
 * interface it differs from them only by icon.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Properties;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class AssignLoadPointParameter : GH_Param<AssignLoadPointGoo>
    {
        public AssignLoadPointParameter()
            : base("Assignment", "A", "Assigns a LORVILOR attribute to a member.", "LORVILOR", "Assignments", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("b565f593-690c-4432-811e-d0cebb69a723"); }
        }

        protected override Bitmap Icon => Resources.assign_point_load;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override AssignLoadPointGoo InstantiateT()
        {
            return new AssignLoadPointGoo();
        }
    }
}
