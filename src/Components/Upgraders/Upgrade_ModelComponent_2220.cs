/*
 * Upgrades the old model component id to the new one by an in-place swap. It then appends the
 * fourth input of a freshly emitted new component before copying strings and signalling the
 * parameter change.
 */
using Grasshopper.Kernel;
using System;

namespace pelrora.Components.Upgraders
{
    public class Upgrade_ModelComponent_2220 : IGH_UpgradeObject
    {
        public DateTime Version { get { return new DateTime(2025, 11, 5, 12, 21, 0); } }

        public Guid UpgradeFrom { get { return new Guid("d66c671f-29f9-40db-a2da-a10b83d20f69"); } }
        public Guid UpgradeTo { get { return new Guid("90d87a33-2a6f-43ef-924e-7a80938e2e33"); } }

        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var oldComponent = target as IGH_Component;

            if (oldComponent == null) return null;

            IGH_Component newcomp = GH_UpgradeUtil.SwapComponents(oldComponent, UpgradeTo);
            IGH_DocumentObject rawupgrade = Grasshopper.Instances.ComponentServer.EmitObject(UpgradeTo);

            if (rawupgrade == null) return null;

            if (rawupgrade is IGH_Component)
            {
                // Input[3] needs at least four inputs on the emitted component. Nothing is
                // unregistered first, so every input the swap kept stays ahead of the appended
                // one.
                var inParam = ((IGH_Component)rawupgrade).Params.Input[3];
                newcomp.Params.RegisterInputParam(inParam);

                UpgradeUtils.copyStrings((IGH_Component)rawupgrade, newcomp);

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
