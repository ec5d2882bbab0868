/*
 * Declares a parameter that takes any goo and, after incoming data is collected, converts each
 * item in place to a beam/shell slice resultants value. Nulls and values already of that type pass
 * through; an item whose cast fails is replaced by null and a warning names its type.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class UtilityParameter : GH_Param<IGH_Goo>
    {
        public static readonly string PARAMETER_LONG_NAME = "Utility";

        public UtilityParameter()
            : base(PARAMETER_LONG_NAME, "Util", "Utility.", "LORVILOR", "Utilities", GH_ParamAccess.item) { /*do nothing*/ }

        public override Guid ComponentGuid => new Guid("86c23057-afd1-4a1e-b46c-5099b22bf086");

        protected override Bitmap Icon => Properties.Resources.utility;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// The generic wrapper lets any source connect; typing happens during conversion.
        /// </summary>
        protected override IGH_Goo InstantiateT() => new GH_ObjectWrapper();

        protected override void OnVolatileDataCollected()
        {
            for (int p = 0; p < m_data.PathCount; p++)
            {
                var branch = m_data.Branches[p];
                for (int i = 0; i < branch.Count; i++)
                {
                    var item = branch[i];
                    if (item is null || item is BeamShellSliceResultantsGoo) continue;
                    else if (item.CastTo(out BeamShellSliceResultantsGoo beamShellSliceResultants)) { branch[i] = beamShellSliceResultants; continue; }
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Data conversion failed from type {item.TypeName} to {PARAMETER_LONG_NAME}.");
                    // Keeping a null slot instead of removing it leaves every other item at its
                    // original index.
                    branch[i] = null;
                }
            }
        }
    }
}
