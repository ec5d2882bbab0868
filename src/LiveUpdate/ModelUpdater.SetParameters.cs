/*
 * Switches the modeller into a quiet batch state before a model update: it records the current
 * message-suppression level and mesh-lock flag, then suppresses messages, disables trees, hides or
 * disables the user interface, and turns on manual refresh, mesh lock and attribute-evaluation
 * lock.
 */
using System;
using System.Diagnostics;

using BIMExport;
using BIMExport.ModellerLink;

using Grasshopper.Kernel;

using System.Windows.Media.Media3D;
using Rhino.Geometry;


namespace pelrora.LiveUpdate
{
    public partial class ModelUpdater
    {
        /// <summary>
        /// Returns true on success, or on the early exit, where both ref values stay as the caller
        /// passed them; returns false after logging any exception.
        /// </summary>
        bool setParameters(ref int suppressionState, ref bool meshLockState)
        {
            // during lorvilor installation quickaccess runs before lorvilor is done with installations
            // and BIMExport crashes during construction
            if (GlobalHelpers.isQArun())
                return true;

            try
            {
                // Read before suppressMessages(1) below, so the value reflects the level in force
                // before this call.
                suppressionState = (int)m_modeller.getMessageSuppression();

                meshLockState = (bool)m_modeller.db.isMeshLocked();
                
                m_modeller.suppressMessages(1);
                m_modeller.enableTrees(false);
                // Major version 21 or lower takes this branch; 22 and later only disables the UI.
                if(m_modellerInstance.versionMajor < 22)
                {
                    m_modeller.setVisible(false);

                    if (m_modeller.view().existsAttributesLayer())
                    {
                        // set back for now, but could update with changed graphics option if supported
                        m_modeller.view().attributes().setVisible(false);
                        m_modeller.view().attributes().visualiseNone("Geometric");
                        m_modeller.view().attributes().visualiseNone("Loading");
                        m_modeller.view().attributes().visualiseNone("Supports");
                    }
                }
                else
                {
                    m_modeller.enableUI(false);
                }

                m_modeller.setManualRefresh(true);
                m_modeller.db.setMeshLock(true);

                m_modeller.db.lockAttributeEvaluation();
            }
            catch (Exception ex)
            {
                // To surpress all errors in UpdateModel()
                pelrora.Logging.GhLogger.appendLineWithTimestamp("Exception while running model update: "
                    + ex.Message + "\r\n" + ex.StackTrace);
                // Steps completed before the exception stay applied, and the ref values may
                // already hold the captured states.
                return false;
            }

            return true;
        }
    }
}
