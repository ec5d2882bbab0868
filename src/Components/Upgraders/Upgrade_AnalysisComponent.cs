using System;
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters;
using Grasshopper;
using Grasshopper.Kernel.Types;
using pelrora.Goos;

namespace pelrora.Components.Upgraders
{
    /// <summary>
    /// Helpers shared by the upgraders, which replace old components with a newer signature.
    /// </summary>
    internal static class UpgradeUtils
    {
        /// <summary>
        /// Strings are copied by position, and only up to the shorter of the two lists. Parameters
        /// beyond that keep their own strings.
        /// </summary>
        internal static void copyStrings(IGH_Component source, IGH_Component target)
        {
            for (int i = 0; i < source.Params.Input.Count && i < target.Params.Input.Count; ++i)
            {
                copyParamStrings(source.Params.Input[i], target.Params.Input[i]);
            }
            for (int i = 0; i < source.Params.Output.Count && i < target.Params.Output.Count; ++i)
            {
                copyParamStrings(source.Params.Output[i], target.Params.Output[i]);
            }

            // The component's own labels are taken from the source too, so the upgraded component
            // shows the template's current naming.
            target.Name = source.Name;
            target.Description = source.Description;
            target.NickName = source.NickName;
        }

        private static void copyParamStrings(IGH_Param source, IGH_Param target)
        {
            target.Name = source.Name;
            target.Description = source.Description;
            target.NickName = source.NickName;
            // Optional is copied with the strings, so optionality follows the source rather than
            // the swapped component.
            target.Optional = source.Optional;
        }
    }

    /// <summary>
    /// Moves the old analysis component to the current id and inserts the template's second input
    /// at index 1.
    /// </summary>
    public class Upgrade_AnalysisComponent_1002 : IGH_UpgradeObject
    {
        // The stored date/time the upgrade is available.
        public DateTime Version { get; } = new DateTime(2025, 2, 27, 13, 49, 0);

        // The Id of the object to upgrade.
        public Guid UpgradeFrom { get; } = new Guid("22832F04-C384-49fe-A262-D2CCACDF9661");

        // The new object Id.
        public Guid UpgradeTo { get; } = new Guid("618D3DB2-2B88-48be-8665-0E9C3EFDE553");

        /// <summary>
        /// Converts a delivered object into the latest version.
        /// </summary>
        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Anything that is not a component cannot be swapped, so null is returned instead.
            if (!(target is IGH_Component oldComponent))
            {
                return null;
            }

            // Swap the old component with a new template using the latest input signature
            var newComponent = GH_UpgradeUtil.SwapComponents(oldComponent, UpgradeTo);

            // A fresh template instance supplies the new parameter and the current strings. It is
            // null when no component with that id is loaded.
            var proxy = Instances.ComponentServer.EmitObject(UpgradeTo);
            if (proxy == null)
            {
                return null;
            }
            // The defaulted input at index 1 is removed before the template's input is inserted
            // there. This leaves one parameter at that slot and keeps the ids of the remaining
            // inputs intact.
            if (proxy is IGH_Component newTemplateComponent)
            {
                // Unregister the new defaulted parameter to avoid conflicts
                newComponent.Params.UnregisterInputParameter(newComponent.Params.Input[1]);

                // NB: It's important to fetch the new parameter later. Inserting the parameter in the old component triggers
                // an update that changes the output of Params.Inputs[1]. The output is only correct after this update,
                // but the second upgrade parameter should be prepended before this update in order to avoid invalidating ids.
                var newParam = newTemplateComponent.Params.Input[1];

                // Prepend new second parameter
                newComponent.Params.RegisterInputParam(newParam, 1);

                // Update strings for new and old parameters
                UpgradeUtils.copyStrings(newTemplateComponent, newComponent);

                // Call for precaution, the only thing which really matters is that the second parameter can be registered without conflict
                newComponent.Params.OnParametersChanged();
            }
            else
            {
                return null;
            }

            return newComponent;
        }
    }

    /// <summary>
    /// Shares its target id with the other analysis upgrader, so documents of either older version
    /// end on the same component. This older one gets two defaulted inputs removed instead of one.
    /// </summary>
    public class Upgrade_AnalysisComponent_1100 : IGH_UpgradeObject
    {
        // The stored date/time the upgrade is available.
        public DateTime Version { get; } = new DateTime(2025, 7, 12, 10, 29, 0);

        // The Id of the object to upgrade.
        public Guid UpgradeFrom { get; } = new Guid("2600f01d-b196-4967-83f1-414c7f7cf82f");

        // The new object Id.
        public Guid UpgradeTo { get; } = new Guid("618D3DB2-2B88-48be-8665-0E9C3EFDE553");

        /// <summary>
        /// Converts a delivered object into the latest version.
        /// </summary>
        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            if (!(target is IGH_Component oldComponent))
            {
                return null;
            }

            // Swap the old component with a new template using the latest input signature
            var newComponent = GH_UpgradeUtil.SwapComponents(oldComponent, UpgradeTo);

            var proxy = Instances.ComponentServer.EmitObject(UpgradeTo);
            if (proxy == null)
            {
                return null;
            }
            if (proxy is IGH_Component newTemplateComponent)
            {
                // Unregister all new defaulted parameters to avoid conflicts
                newComponent.Params.UnregisterInputParameter(newComponent.Params.Input[2]);
                // Index 2 is removed before index 1, because removing index 1 first would shift
                // the other defaulted input down to index 1.
                newComponent.Params.UnregisterInputParameter(newComponent.Params.Input[1]);

                // NB: It's important to fetch the new parameter later. Inserting the parameter in the old component triggers
                // an update that changes the output of Params.Inputs[1]. The output is only correct after this update,
                // but the second upgrade parameter should be prepended before this update in order to avoid invalidating ids.
                var newParam = newTemplateComponent.Params.Input[1];

                // Prepend new second parameter
                newComponent.Params.RegisterInputParam(newParam, 1);

                // Update strings for new and old parameters
                UpgradeUtils.copyStrings(newTemplateComponent, newComponent);

                // Call for precaution, the only thing which really matters is that the second parameter can be registered without conflict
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
