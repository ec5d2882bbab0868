/*
 * Holds the state of a model updater: fixed key strings for group, analysis and assignment data,
 * the modeller link and its database handle, the raw and converted model data, writer and update
 * settings, and a list of runtime messages. The constructor stores its inputs and fetches the
 * database handle once, and hasErrors summarises the message list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GH = Grasshopper.Kernel;
using rh = Rhino.Geometry;
using ld = pelrora.DataModels;
using Grasshopper.Kernel;
using Rhino.Geometry;
using BIMExport.LPIModelObjects;

namespace pelrora.LiveUpdate
{
    public partial class ModelUpdater
    {
        const string GROUP_INTERNAL_ID = "GH_Auto_Group_InternalId";
        const string GROUP_MODEL_ID = "GH_Auto_Group_ModelId";
        const string GROUP_MODIFIED_AT = "GH_Auto_Group_ModifiedAt";
        const string GROUP_MEMBER_TYPE = "GH_Auto_Group_MemberType";
        const string GROUP_MEMBER_COUNT = "GH_Auto_Group_MemberCount";
        const string GROUP_DEPENDENT_ON = "GH_Auto_Group_DependentOn";
        const string GROUP_NON_AUTO_MODEL_ID = "GH_Group_ModelId";

        const string ANALYSIS_INTERNAL_ID = "GH_Analysis_InternalId";
        const string ANALYSIS_MODEL_ID = "GH_Analysis_ModelId";

        const string GROUP_PARENT_AUTO = "GH_Auto";

        const string ASSIGNMENT_MODIFICATION_PREFIX = "GH_AssignmentModificationTimestamps";
        const string ASSIGNMENT_MEMBER_GROUP_PREFIX = "GH_AssignmentMemberGroupMappings";

        // Variables
        dynamic m_modeller;
        /// <summary>
        /// Late-bound through dynamic, so calls on it are checked only at runtime.
        /// </summary>
        dynamic m_db;
        BIMExport.ModellerLink.ModellerInstance m_modellerInstance;
        pelrora.DataModels.GHModelData m_rawModelData;
        BIMExport.LPIModelObjects.LPIModelData m_lpiModelData;
        BIMExport.LPIWrite.LPIWriterSettings m_writerSettings;
        ModelUpdateSettings m_updateSettings;
        List<(GH_RuntimeMessageLevel type, string message)> m_updateMessages;
        public List<(GH_RuntimeMessageLevel type, string message)> updateMessages { get => m_updateMessages; }
        /// <summary>
        /// True when at least one collected message has Error level; warnings alone, or an empty
        /// list, give false.
        /// </summary>
        public bool hasErrors { get => m_updateMessages.Any(m => m.type == GH_RuntimeMessageLevel.Error); }
        public event EventHandler<ModelUpdaterOperationEventArgs> OperationChanged;

        public ModelUpdater(BIMExport.ModellerLink.ModellerInstance modellerInstance, ld.GHModelData rawModelData, BIMExport.LPIModelObjects.LPIModelData convertedModelData, BIMExport.LPIWrite.LPIWriterSettings writerSettings, ModelUpdateSettings updateSettings)
        {
            m_modellerInstance = modellerInstance;
            // The modeller must be set before the next step, because the database handle is read
            // from it; db() is resolved at runtime, so a missing member throws here.
            m_modeller = modellerInstance.modeller;
            m_db = m_modeller.db();
            m_rawModelData = rawModelData;
            m_lpiModelData = convertedModelData;
            m_writerSettings = writerSettings;
            m_updateSettings = updateSettings;
            // Each instance starts with an empty list, so hasErrors is false until a message is
            // added.
            m_updateMessages = new List<(GH_RuntimeMessageLevel type, string message)>();
        }
    }
}
