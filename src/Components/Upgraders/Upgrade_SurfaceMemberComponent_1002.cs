/*
 * Upgrades the oldest surface member component id to the same target that
 * Upgrade_SurfaceMemberComponent_2003 uses. After the in-place swap, it appends inputs 4 and 5 and
 * output 1, all taken from a freshly emitted new component. It then copies strings and signals the
 * parameter change once.
 */
using Grasshopper.Kernel;
using System;

namespace pelrora.Components.Upgraders
{
    public class Upgrade_SurfaceMemberComponent_1002 : IGH_UpgradeObject
    {
        public DateTime Version { get { return new DateTime(2025, 2, 27, 13, 49, 0); } }

        public Guid UpgradeFrom { get { return new Guid("ae77d4e8-9676-4ded-b014-7a95fd489775"); } }
        public Guid UpgradeTo { get { return new Guid("3e477c54-46e2-4034-9ff3-0e998d6e9410"); } }

        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var oldComponent = target as IGH_Component;

            if (oldComponent == null) return null;

            IGH_Component newcomp = GH_UpgradeUtil.SwapComponents(oldComponent, UpgradeTo);
            IGH_DocumentObject rawupgrade = Grasshopper.Instances.ComponentServer.EmitObject(UpgradeTo);

            if (rawupgrade == null) return null;

            if (rawupgrade is IGH_Component)
            {
                // Restore Merge Duplicates parameter which will have been unregistered by SwapComponents
                var newInParam = ((IGH_Component)rawupgrade).Params.Input[4];
                // Each registration appends, so input 4 must go in before input 5 to keep their
                // relative order. The emitted component needs at least six inputs for these
                // indexers.
                newcomp.Params.RegisterInputParam(newInParam);
                // Restore split at Intersections parameter which will have been unregistered by SwapComponents
                newInParam = ((IGH_Component)rawupgrade).Params.Input[5];
                // Both appended inputs end up after every input the swap kept.
                newcomp.Params.RegisterInputParam(newInParam);
                // Restore Num Members parameter which is not present on original
                var output = ((IGH_Component)rawupgrade).Params.Output[1];
                // The emitted component must have at least two outputs.
                newcomp.Params.RegisterOutputParam(output);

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
