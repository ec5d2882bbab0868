/*
 * Hidden item-access parameter holding AssignSupportPointGoo values. Its display text matches
 * AssignmentParameter and the other Assign*Parameter classes, and it sits in the same
 * "Assignments" subcategory, so in the interface only the icon tells them apart.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Properties;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class AssignSupportPointParameter : GH_Param<AssignSupportPointGoo>
    {
        public AssignSupportPointParameter()
            : base("Assignment", "A", "Assigns a LORVILOR attribute to a member.", "LORVILOR", "Assignments", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("381d9807-48a8-414e-a453-29b0f0619c16"); }
        }

        protected override Bitmap Icon => Resources.assign_point_support;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override AssignSupportPointGoo InstantiateT()
        {
            return new AssignSupportPointGoo();
        }
    }
}
