using System;
using System.Linq;

namespace pelrora.LiveUpdate
{
    public partial class ModelUpdater
    {
        // GHModelData to LPIModelData ===============================
        private void updateNonAutomatedGroups()
        {
            // Names starting with "GH_Auto_" are excluded, so only custom groups get stamped with
            // the model id below.
            var customGroups = m_lpiModelData.groups.Where(g => !g.StartsWith("GH_Auto_")).ToList();
            object[] groupEntities = m_db.getObjects("Group");

            // update or create group entities with their respective g model id
            foreach (dynamic group in groupEntities)
            {
                if (customGroups.Contains(group.getName()))
                {
                    if (!group.existsValue(GROUP_NON_AUTO_MODEL_ID))
                    {
                        group.createValue(GROUP_NON_AUTO_MODEL_ID); // LORVILOR crashes if the value exists and we overwrite it
                    }

                    group.setValue(GROUP_NON_AUTO_MODEL_ID, m_rawModelData.uniqueModelId.ToString());
                }
            }

            // ungroup any empty group that has the corresponding model id value
            foreach (dynamic group in groupEntities.Where(g => ((dynamic)g).existsValue(GROUP_NON_AUTO_MODEL_ID)))
            {
                // Stamping runs first, so empty custom groups of this model are caught here too;
                // groups carrying another model's id are left alone.
                if (!string.Equals(group.getValue(GROUP_NON_AUTO_MODEL_ID), m_rawModelData.uniqueModelId.ToString()))
                {
                    continue;
                }

                // Only groups with no members are ungrouped.
                if (group.count("All") <= 0)
                {
                    group.ungroup();
                }
            }
        }

        private void setOperation(string description)
        {
            OperationChanged?.Invoke(this, new ModelUpdaterOperationEventArgs { description = description });
        }
    }
}
