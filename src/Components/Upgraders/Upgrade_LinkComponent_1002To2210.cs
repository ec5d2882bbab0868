/*
 * Replaces an outdated Grasshopper component with its newer type, identified by the two GUIDs
 * below. The old component is swapped for the new one. A separately emitted instance of the new
 * type then supplies its strings and its fourth input parameter, which is registered on the
 * swapped component.
 */
using pelrora.Components;
using Grasshopper;
using Grasshopper.Kernel;
using System;

namespace pelrora.Components.Upgraders
{
    public class Upgrade_LinkComponent_1002To2210 : IGH_UpgradeObject
    {
        public DateTime Version => new DateTime(2025, 2, 27, 13, 49, 00);
        public Guid UpgradeFrom => new Guid("1942adfd-e0de-4fbc-9d8f-c7b602102579");
        public Guid UpgradeTo => new Guid("5e928097-fb11-4792-9bfd-3fef806a4680");

        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var oldComponent = target as IGH_Component;
            if (oldComponent == null) return null;

            var newComponent = GH_UpgradeUtil.SwapComponents(oldComponent, UpgradeTo);

            // A fresh instance of the new component is built only to borrow its strings and its
            // input at index 3.
            IGH_DocumentObject comp = Instances.ComponentServer.EmitObject(UpgradeTo);
            if(comp == null)
            {
                return null;
            }

            if (comp is IGH_Component converted)
            {
                // Transfer strings to the new component
                UpgradeUtils.copyStrings(converted, newComponent);
                // Get our new param and register it
                var additionalParam = converted.Params.Input[3];
                // Index 3 requires the emitted component to declare at least four inputs.
                newComponent.Params.RegisterInputParam(additionalParam);
                // Report parameter changes
                newComponent.Params.OnParametersChanged();
            }
            else
            {
                return null;
            }

            return newComponent;
        }
    }
}
