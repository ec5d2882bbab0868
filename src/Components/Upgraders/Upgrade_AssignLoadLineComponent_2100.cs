/*
 * Upgrades a component saved under the old id by swapping it in place for the new component. The
 * third input is then replaced by the third input of a freshly emitted new component, and strings
 * are copied between the two. Null is returned when the old object is not a component or the
 * emitted object is not a component.
 */
using Grasshopper.Kernel;
using System;

namespace pelrora.Components.Upgraders
{
    public class Upgrade_AssignLoadLineComponent_2100 : IGH_UpgradeObject
    {
        public DateTime Version { get { return new DateTime(2025, 8, 1, 11, 32, 0); } }

        public Guid UpgradeFrom { get { return new Guid("95801c26-b96c-44a6-b786-f6eb4d524cf6"); } }
        public Guid UpgradeTo { get { return new Guid("5377a329-bd1d-4f57-99be-1d0b25c49b4a"); } }

        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var oldComponent = target as IGH_Component;

            if (oldComponent == null) return null;

            IGH_Component newcomp = GH_UpgradeUtil.SwapComponents(oldComponent, UpgradeTo);
            IGH_DocumentObject rawupgrade = Grasshopper.Instances.ComponentServer.EmitObject(UpgradeTo);

            if (rawupgrade == null) return null;

            if (rawupgrade is IGH_Component)
            {
                // Remove the parameters that we do not need or would rather trust to identical properties
                newcomp.Params.UnregisterInputParameter(newcomp.Params.Input[2]);

                // RegisterInputParam appends, so the replacement lands at index 2 only if the
                // swapped component had exactly three inputs. The emitted component needs at least
                // three inputs, or this indexer throws.
                var inParam = ((IGH_Component)rawupgrade).Params.Input[2];
                newcomp.Params.RegisterInputParam(inParam);

                UpgradeUtils.copyStrings((IGH_Component)rawupgrade, newcomp);

                // Signals the parameter change once, after all register and unregister calls are
                // done.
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
