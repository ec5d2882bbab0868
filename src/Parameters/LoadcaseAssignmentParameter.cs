/*
 * Declares a single-item parameter that accepts any goo, then after incoming data is collected
 * rewrites each item in place as a loadcase or a loadcase assignment scope. Nulls, strings and
 * items already of those types are left alone; items neither cast accepts become null with a
 * warning.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class LoadcaseAssignmentParameter : GH_Param<IGH_Goo>
    {
        public static readonly string PARAMETER_LONG_NAME = "LoadcaseAssignment";

        public LoadcaseAssignmentParameter()
            : base(PARAMETER_LONG_NAME, "LC", "Loadcase for a load assignment.", "LORVILOR", "Model", GH_ParamAccess.item) { /*do nothing*/ }

        public override Guid ComponentGuid => new Guid("93bbe8a2-eda8-40d9-9571-c2f469c45717");

        protected override Bitmap Icon => Properties.Resources.loadcase;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override IGH_Goo InstantiateT() => new GH_ObjectWrapper();

        protected override void OnVolatileDataCollected()
        {
            for (int p = 0; p < m_data.PathCount; p++)
            {
                var branch = m_data.Branches[p];
                for (int i = 0; i < branch.Count; i++)
                {
                    var item = branch[i];
                    if (item is null || item is LoadcaseGoo or GH_String or LoadcaseAssignmentScopeGoo) continue;
                    else if (item.CastTo(out LoadcaseGoo loadcase)) { branch[i] = loadcase; continue; }
                    else if (item.CastTo(out LoadcaseAssignmentScopeGoo assignment)) { branch[i] = assignment; continue; }
                    // Example: if the item at index 2 fails both casts, a warning is added and
                    // index 2 becomes null while the branch keeps its length.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Data conversion failed from type {item.TypeName} to {PARAMETER_LONG_NAME}.");
                    branch[i] = null;
                }
            }
        }
    }
}
