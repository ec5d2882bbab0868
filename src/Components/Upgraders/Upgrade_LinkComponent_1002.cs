/*
 * Upgrades the oldest link component id to the current link component, which
 * Upgrade_LinkComponent_2210 also targets. Helpers.tryGetPluginDirectory emits a proxy for this
 * same old id. After the swap, input 3 of a freshly emitted new component is appended, and the
 * first output is replaced by the emitted component's first output.
 */
using Grasshopper.Kernel;
using System;

namespace pelrora.Components.Upgraders
{
    public class Upgrade_LinkComponent_1002 : IGH_UpgradeObject
    {
        public DateTime Version { get { return new DateTime(2025, 2, 27, 13, 49, 0); } }

        public Guid UpgradeFrom { get { return new Guid("1942adfd-e0de-4fbc-9d8f-c7b602102579"); } }
        public Guid UpgradeTo { get { return new Guid("54b95c69-8270-49c9-bdb8-e3ef83088a88"); } }

        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var oldComponent = target as IGH_Component;

            if (oldComponent == null) return null;

            IGH_Component newcomp = GH_UpgradeUtil.SwapComponents(oldComponent, UpgradeTo);
            IGH_DocumentObject rawupgrade = Grasshopper.Instances.ComponentServer.EmitObject(UpgradeTo);

            if (rawupgrade == null) return null;

            if (rawupgrade is IGH_Component)
            {
                // Restore Towards parameter which will have been unregistered by SwapComponents
                var newInParam = ((IGH_Component)rawupgrade).Params.Input[3];
                // The emitted component needs at least four inputs for this index.
                newcomp.Params.RegisterInputParam(newInParam);
                // Restore new output from Towards parameter which will not have been unregistered by SwapComponents
                newcomp.Params.UnregisterOutputParameter(newcomp.Params.Output[0]);
                var newOutParam = ((IGH_Component)rawupgrade).Params.Output[0];
                newcomp.Params.RegisterOutputParam(newOutParam);

                UpgradeUtils.copyStrings((IGH_Component)rawupgrade, newcomp);
                // Strings are copied and the change is signalled only after both the input and the
                // output edits.
                newcomp.Params.OnParametersChanged();
            }
            else
            {
                return null;
            }

            return newcomp;
        }
    }
}
