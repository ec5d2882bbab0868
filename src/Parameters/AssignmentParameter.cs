/*
 * Parameter that accepts any goo and, after data collection, converts each item in place to one of
 * six assignment goo types, then merges all branches into one list. Items already of one of those
 * types pass through unchanged. Other items are tried against each type in a fixed order, and an
 * item that matches none becomes null and raises an error.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using pelrora.Goos;
using pelrora.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace pelrora.Parameters
{
    public class AssignmentParameter : GH_Param<IGH_Goo>
    {
        public static readonly string PARAMETER_LONG_NAME = "Assignment";

        public AssignmentParameter()
            : base(PARAMETER_LONG_NAME, "A", "Assigns a LORVILOR attribute to a member.", "LORVILOR", "Assignments", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("6b745ee4-7e23-4b26-a60b-37d222056066"); }
        }

        protected override Bitmap Icon => Resources.assignment_generic;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// A general wrapper serves as the blank instance because the parameter type is IGH_Goo,
        /// not a single assignment goo type.
        /// </summary>
        protected override IGH_Goo InstantiateT()
        {
            return new GH_ObjectWrapper();
        }

        protected override void OnVolatileDataCollected()
        {
            for (int i = 0; i < m_data.PathCount; i++)
            {
                List<IGH_Goo> branch = m_data.Branches[i];
                for (int j = 0; j < branch.Count; j++)
                {
                    IGH_Goo goo = branch[j];

                    if (goo == null)
                        continue;

                    if (goo is AssignLoadPointGoo)
                        continue;

                    if (goo is AssignLoadLineGoo)
                        continue;

                    if (goo is AssignLoadAreaGoo)
                        continue;

                    if (goo is AssignSupportPointGoo)
                        continue;

                    if (goo is AssignSupportLineGoo)
                        continue;

                    if (goo is AssignSupportAreaGoo)
                        continue;

                    // The first CastTo that succeeds wins. An item that could cast to several
                    // types therefore becomes the earliest one in this chain: loads before
                    // supports, and point before line before area.
                    if (goo.CastTo(out AssignLoadPointGoo gooLoadPoint))
                        branch[j] = gooLoadPoint;

                    else if (goo.CastTo(out AssignLoadLineGoo gooLoadLine))
                        branch[j] = gooLoadLine;

                    else if (goo.CastTo(out AssignLoadAreaGoo gooLoadArea))
                        branch[j] = gooLoadArea;

                    else if (goo.CastTo(out AssignSupportPointGoo gooSupportPoint))
                        branch[j] = gooSupportPoint;

                    else if (goo.CastTo(out AssignSupportLineGoo gooSupportLine))
                        branch[j] = gooSupportLine;

                    else if (goo.CastTo(out AssignSupportAreaGoo gooSupportArea))
                        branch[j] = gooSupportArea;

                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from type " + goo.TypeName + " to " + PARAMETER_LONG_NAME + ".");
                        // Setting null instead of removing the item keeps later indices in the
                        // branch valid while the loop is still running.
                        branch[j] = null;
                    }
                }
            }

            // Flattening merges every branch into a single branch, so downstream components
            // receive one list whatever tree structure arrived. Nulls left by failed conversions
            // stay in that list in their original positions.
            m_data.Flatten();
        }
    }
}
