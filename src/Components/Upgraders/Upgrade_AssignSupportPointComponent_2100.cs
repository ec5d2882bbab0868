/*
 * Upgrades a component saved under the old id by swapping it in place for the new component and
 * then appending the fourth input of a freshly emitted new component. Unlike the load upgraders,
 * no input is removed first, and copyStrings runs before the parameter is added rather than after.
 */
using Grasshopper.Kernel;
using System;

namespace pelrora.Components.Upgraders
{
    public class Upgrade_AssignSupportPointComponent_2100 : IGH_UpgradeObject
    {
        public DateTime Version { get { return new DateTime(2025, 8, 1, 11, 32, 0); } }

        public Guid UpgradeFrom { get { return new Guid("ccfa1704-4475-43d6-8d21-9c3819dab2ca"); } }
        public Guid UpgradeTo { get { return new Guid("eaf36844-865c-4d7f-87c6-11f859f3ad50"); } }

        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var oldComponent = target as IGH_Component;

            if (oldComponent == null) return null;

            IGH_Component newcomp = GH_UpgradeUtil.SwapComponents(oldComponent, UpgradeTo);
            IGH_DocumentObject rawupgrade = Grasshopper.Instances.ComponentServer.EmitObject(UpgradeTo);

            if (rawupgrade == null) return null;

            if (rawupgrade is IGH_Component)
            {
                UpgradeUtils.copyStrings((IGH_Component)rawupgrade, newcomp);
                // Input[3] requires the emitted component to have at least four inputs. The
                // parameter is appended after every input the swap left in place.
                var inParam = ((IGH_Component)rawupgrade).Params.Input[3];
                newcomp.Params.RegisterInputParam(inParam);

                // Called last so that the notification covers the appended input.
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
