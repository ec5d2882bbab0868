/*
 * Declares a parameter that accepts any goo and, after incoming data is collected, converts each
 * item in place into a referred attribute, custom attribute or activate/deactivate value. Nulls
 * and items already of those types are left alone; others are tried against each type in that
 * order and replaced by null with a warning if none fits.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class OtherAttributeParameter : GH_Param<IGH_Goo>
    {
        public static readonly string PARAMETER_LONG_NAME = "Other attr";

        public OtherAttributeParameter()
            : base(PARAMETER_LONG_NAME, "OtherAttr", "Other attribute.", "LORVILOR", "Attributes", GH_ParamAccess.item) { /*do nothing*/ }

        public override Guid ComponentGuid => new Guid("7a961f9e-88ae-4bf2-a372-e835a06a5c7a");
        protected override Bitmap Icon => Properties.Resources.attribute;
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
                    // Types carry the Goos prefix because this file does not import that
                    // namespace.
                    if (item is null || item is Goos.ReferredAttributeGoo or Goos.CustomAttributeGoo or Goos.ActivateDeactivateGoo) continue;
                    else if (item.CastTo(out Goos.ReferredAttributeGoo referredAttr)) { branch[i] = referredAttr; continue; }
                    else if (item.CastTo(out Goos.CustomAttributeGoo customAttr)) { branch[i] = customAttr; continue; }
                    else if (item.CastTo(out Goos.ActivateDeactivateGoo activateDeactivate)) { branch[i] = activateDeactivate; continue; }
                    // Example: if the item at index 1 of a branch fails all three casts, one
                    // warning is added and index 1 becomes null.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Data conversion failed from type {item.TypeName} to {PARAMETER_LONG_NAME}.");
                    branch[i] = null;
                }
            }
        }
    }
}
