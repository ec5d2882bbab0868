/*
 * Upgrades the intermediate line member component id to the same target as
 * Upgrade_LineMemberComponent_1002. No inputs are restored here; only output 1 of a freshly
 * emitted new component is appended before strings are copied.
 */
using Grasshopper.Kernel;
using System;

namespace pelrora.Components.Upgraders
{
    public class Upgrade_LineMemberComponent_2003 : IGH_UpgradeObject
    {
        public DateTime Version { get { return new DateTime(2025, 5, 6, 14, 30, 0); } }

        public Guid UpgradeFrom { get { return new Guid("85d4fb0c-72a7-4e91-a923-9a2709680cc7"); } }
        public Guid UpgradeTo { get { return new Guid("e5409822-abb5-46ae-8920-8c5519632529"); } }

        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var oldComponent = target as IGH_Component;

            if (oldComponent == null) return null;

            IGH_Component newcomp = GH_UpgradeUtil.SwapComponents(oldComponent, UpgradeTo);
            IGH_DocumentObject rawupgrade = Grasshopper.Instances.ComponentServer.EmitObject(UpgradeTo);

            if (rawupgrade == null) return null;

            if (rawupgrade is IGH_Component)
            {
                // Restore Num Members parameter which is not present on original
                var output = ((IGH_Component)rawupgrade).Params.Output[1];
                // Output[1] needs the emitted component to have two or more outputs. The parameter
                // is appended after the swapped component's existing outputs.
                newcomp.Params.RegisterOutputParam(output);

                UpgradeUtils.copyStrings((IGH_Component)rawupgrade, newcomp);
                // The notification comes after the output edit, so it reflects the final layout.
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
