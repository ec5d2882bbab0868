/*
 * Hidden item-access parameter for AssignLoadLineGoo values. It shares its displayed name,
 * nickname, description and "Assignments" subcategory with the other assignment parameters, so its
 * icon is the only visible distinction in the interface.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Properties;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class AssignLoadLineParameter : GH_Param<AssignLoadLineGoo>
    {
        public AssignLoadLineParameter()
            : base("Assignment", "A", "Assigns a LORVILOR attribute to a member.", "LORVILOR", "Assignments", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("530f466c-9498-4554-8290-ea32dc18412a"); }
        }

        protected override Bitmap Icon => Resources.assign_line_load;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override AssignLoadLineGoo InstantiateT()
        {
            return new AssignLoadLineGoo();
        }
    }
}
