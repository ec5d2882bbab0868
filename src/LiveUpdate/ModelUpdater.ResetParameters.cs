using System;
using BIMExport;
using pelrora.Logging;

namespace pelrora.LiveUpdate
{
    /// <summary>
    /// Facade class to modifying a model in Lorvilor Modeller.
    /// Wraps all API calls necessary to update LORVILOR Modeller when Grasshopper has updated the model.
    /// </summary>
    public partial class ModelUpdater
    {
        /// <summary>
        /// Restores the state saved by setParameters. Every exit after setParameters should reach
        /// this.
        /// </summary>
        private bool resetParameters(int suppressionState, bool meshLockState)
        {
            SuppressionObject a = new SuppressionObject { suppressionState = suppressionState, meshLockState = meshLockState };
            return updateModellerAPI(ref a);
        }

        /// <summary>
        /// Returns false if any modeller call throws. The restore steps after the failing call are
        /// then not run.
        /// </summary>
        private bool updateModellerAPI(ref SuppressionObject a)
        {
            if (GlobalHelpers.isQArun())
            {
                //  don't throw an error if we are doing a unit test.
                //  The API dll is not available when doing tests.
                //  We therefore need to return early here.
                return true;
            }
            try
            {
                // Closes the command batch that updateModel opened before restoring UI, trees and
                // refresh.
                m_db.closeCommandBatch();

                // This version split must mirror setParameters: 22 and later re-enable the UI,
                // older versions show the window and attribute layers again.
                if (m_modellerInstance.versionMajor >= 22)
                {
                    //after 21.1 things are a little different as there is no longer a top level LORVILOR window
                    m_modeller.enableUI(true);
                }
                if (m_modellerInstance.versionMajor < 22)
                {
                    m_modeller.setVisible(true);
                    //show the attributes layer again, if the view has one
                    if (m_modeller.view().existsAttributesLayer())
                    {
                        m_modeller.view().attributes().setVisible(true);
                        m_modeller.view().attributes().visualiseAll("Geometric");
                        m_modeller.view().attributes().visualiseAll("Loading");
                        m_modeller.view().attributes().visualiseAll("Supports");
                    }
                }

                //Restore lorvilor modeller warning messages dialog suppression (same option as User Interface ribbon)
                m_modeller.suppressMessages(a.suppressionState);

                //Turn tree view and derived tree sorting in LORVILOR Modeller back on
                m_modeller.enableTrees(true);

                //Let LORVILOR Modeller update the views again
                m_modeller.setManualRefresh(false);

                //Unlock mesh attribute evaluation and restore the mesh lock state
                m_modeller.db.unlockAttributeEvaluation();

                // Set after unlocking attribute evaluation, the reverse of the order used in
                // setParameters.
                m_modeller.db.setMeshLock(a.meshLockState);

            }
            catch (Exception ex)
            {
                //the api has changed - so this is not going to work
                GhLogger.appendLineWithTimestamp("Exception while running model update: "+ex.Message+"\r\n"+ ex.StackTrace);
                return false;
            }
            return true;
        }
    }
}
