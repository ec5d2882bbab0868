/*
 * Declares a single-item parameter that takes any goo and, after incoming data is collected, turns
 * each item into a loadcase where possible. Strings and existing loadcases stay as they are;
 * anything that fails the cast is replaced by null and reported as a warning.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class LoadcaseInputParameter : GH_Param<IGH_Goo>
    {
        public static readonly string PARAMETER_LONG_NAME = "Loadcase";

        public LoadcaseInputParameter()
            : base(PARAMETER_LONG_NAME, "LC", "Loadcase for a LORVILOR model.", "LORVILOR", "Model", GH_ParamAccess.item) { /*do nothing*/ }

        public override Guid ComponentGuid => new Guid("091cb9e2-46a3-4842-9ef6-9e2e9e14309f");

        protected override Bitmap Icon => Properties.Resources.loadcase;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override IGH_Goo InstantiateT() => new GH_ObjectWrapper();

        protected override void OnVolatileDataCollected()
        {
            for (int a = 0; a < m_data.PathCount; a++)
            {
                var branch = m_data.Branches[a];
                for (int i = 0; i < branch.Count; i++)
                {
                    var item = branch[i];
                    if (item is null || item is LoadcaseGoo or GH_String) continue;
                    else if (item.CastTo(out LoadcaseGoo lc)) { branch[i] = lc; continue; }
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Data conversion failed from type {item.TypeName} to {PARAMETER_LONG_NAME}.");
                    // Nulling rather than removing keeps every later item at its original index.
                    branch[i] = null;
                }
            }
        }
    }
}
