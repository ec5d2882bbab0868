/*
 * Hidden item-access parameter for AssignLoadAreaGoo values. Its name, nickname, description and
 * subcategory match AssignmentParameter and the other Assign*Parameter classes, so users see the
 * same text on all of them and only the icon differs.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Properties;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class AssignLoadAreaParameter : GH_Param<AssignLoadAreaGoo>
    {

        public AssignLoadAreaParameter()
            : base("Assignment", "A", "Assigns a LORVILOR attribute to a member.", "LORVILOR", "Assignments", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("16ddf5c0-67b3-48b3-8196-546c23c67f75"); }
        }

        protected override Bitmap Icon => Resources.assign_area_load;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override AssignLoadAreaGoo InstantiateT()
        {
            return new AssignLoadAreaGoo();
        }
    }
}
