/*
 * Upgrades the intermediate link component id to the same target as Upgrade_LinkComponent_1002.
 * Only the first output is replaced, using the first output of a freshly emitted new component;
 * inputs stay as the swap left them.
 */
using Grasshopper.Kernel;
using System;

namespace pelrora.Components.Upgraders
{
    public class Upgrade_LinkComponent_2210 : IGH_UpgradeObject
    {
        public DateTime Version { get { return new DateTime(2025, 9, 11, 15, 5, 0); } }

        public Guid UpgradeFrom { get { return new Guid("5e928097-fb11-4792-9bfd-3fef806a4680"); } }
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
                // Restore new output from Towards parameter which will not have been unregistered by SwapComponents
                newcomp.Params.UnregisterOutputParameter(newcomp.Params.Output[0]);
                // Because output 0 is unregistered before this parameter is appended, the
                // replacement ends up last rather than at index 0 when there are several outputs.
                // The emitted component must have at least one output.
                var newOutParam = ((IGH_Component)rawupgrade).Params.Output[0];
                newcomp.Params.RegisterOutputParam(newOutParam);

                UpgradeUtils.copyStrings((IGH_Component)rawupgrade, newcomp);
                // Signalled once, after the output swap and the string copy.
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
