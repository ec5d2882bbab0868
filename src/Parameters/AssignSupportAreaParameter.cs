/*
 * Hidden item-access parameter for AssignSupportAreaGoo values. Its name, nickname and description
 * are the same as those of AssignmentParameter and its sibling assignment parameters, so in the
 * interface only the icon sets it apart.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Properties;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class AssignSupportAreaParameter : GH_Param<AssignSupportAreaGoo>
    {

        public AssignSupportAreaParameter()
            : base("Assignment", "A", "Assigns a LORVILOR attribute to a member.", "LORVILOR", "Assignments", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("f93968c1-1e40-477f-bfd2-7dee37196871"); }
        }

        protected override Bitmap Icon => Resources.assign_area_support;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override AssignSupportAreaGoo InstantiateT()
        {
            return new AssignSupportAreaGoo();
        }
    }
}
