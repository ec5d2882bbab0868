/*
 * Hidden item-access parameter for AssignSupportLineGoo values. It reuses the "Assignment" name,
 * the "A" nickname and the shared description, so in the interface the icon is the only thing that
 * separates it from the other assignment parameters.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Properties;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class AssignSupportLineParameter : GH_Param<AssignSupportLineGoo>
    {

        public AssignSupportLineParameter()
            : base("Assignment", "A", "Assigns a LORVILOR attribute to a member.", "LORVILOR", "Assignments", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("db2c464e-f7df-4848-a2da-151a555e01f9"); }
        }

        protected override Bitmap Icon => Resources.assign_line_support;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override AssignSupportLineGoo InstantiateT()
        {
            return new AssignSupportLineGoo();
        }
    }
}
