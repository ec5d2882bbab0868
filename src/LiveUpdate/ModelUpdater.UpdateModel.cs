/*
 * Pushes the Grasshopper project's member groups into the live model in one `updateModel` pass,
 * returning true only if every stage and the final parameter reset succeed. Unless `isQArun`
 * reports a QA run, it first confirms units and analysis category with the user.
 * `getGroupsToOperateOn` then splits the groups into ones to clean and ones to convert, along with
 * two dependency graphs. Inside the try it refreshes analyses and loadcases and strips rigid-link
 * mesh attributes. It removes the geometry of groups being cleaned, converts and writes the rest
 * as a temp LVB script, and opens that script in the modeller. Afterwards it stores per-group
 * values and assignment info, and the finally block always restores the suppression and mesh-lock
 * state.
 */
using BIMExport;
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using static pelrora.Logging.GhLogger;
using System.Drawing;
using System.Runtime.InteropServices;
using pelrora.Converter;
using pelrora.DataModels;
using BIMExport.Common;
using BIMExport.LPIWrite;

namespace pelrora.LiveUpdate
{
    public partial class ModelUpdater
    {
        /// <summary>
        /// Remote model update. Method will update model.
        /// </summary>
        public bool updateModel(string prependedScript, string appendedScript, bool updateAllGroups, string sessionId = null)
        {
            // Starts false so an early exit before setParameters reports failure; later stages can
            // only lower it, and the finally block ANDs in the reset result.
            bool overallSuccess = false;

            if (!BIMExport.GlobalHelpers.isQArun())
            {
                // A false result means the user declined, so the method returns before any model
                // state is changed or saved.
                if (!checkUnitsAndAnalysisCategoryWithLiveModel())
                {
                    m_updateMessages.Add((GH_RuntimeMessageLevel.Error, "Live link cancelled by user."));
                    return false;
                }
            }

            HashSet<AutomatedMemberGroup> projectGroups = m_rawModelData.getMemberGroups();
            HashSet<AutomatedMemberGroup> liveStoredGroups = getLiveStoredGroups();

            Dictionary<Guid, HashSet<Guid>> assignmentToMemberGroupDependencyGraph;
            Dictionary<Guid, HashSet<Guid>> groupDependencyGraph;
            HashSet<AutomatedMemberGroup> groupsToClean;
            HashSet<AutomatedMemberGroup> groupsToConvert;
            // The dependency graphs from this call are only read later, when group values and face
            // assignments are stored after the script has run.
            getGroupsToOperateOn(updateAllGroups, projectGroups, liveStoredGroups, out groupsToConvert, out groupsToClean, out groupDependencyGraph, out assignmentToMemberGroupDependencyGraph);

            // These defaults are what resetParameters receives if setParameters throws before it
            // can fill them through its ref arguments.
            int prevSuppressionState = 0;
            bool prevMeshLockState = false;

            try
            {
                // A false result here does not stop the update; it only makes the final return
                // value false.
                overallSuccess = setParameters(ref prevSuppressionState, ref prevMeshLockState);

                m_db.closeAllResults();
                m_modeller.textWin.writeLine("Begin updating model from Grasshopper script", "information");
                m_modeller.beginCommandBatch(m_db, "GH model update", "undoable");

                m_modeller.textWin.writeLine("Updating analyses and their loadcases...", "information");
                setOperation("Updating analyses and loadcases");
                updateAnalysesLoadcasesInLiveModel();

                // This checks whether updateAnalysesLoadcasesInLiveModel raised errors; if so,
                // parameters are restored and nothing in groups or geometry is touched.
                if (hasErrors)
                {
                    resetParameters(prevSuppressionState, prevMeshLockState);
                    return false;
                }

                object[] liveModelGroups = m_db.getObjects("Group");
                dynamic liveModelGroupCollection = m_modeller.newObjectSet();
                // Only rigid-link groups that are being cleaned have their ghost link meshes
                // removed; groups that are only converted keep theirs.
                HashSet<AutomatedMemberGroup> nodeGroups = groupsToClean.Where((AutomatedMemberGroup g) => g.memberType == MemberType.RigidLink).ToHashSet();
                foreach (dynamic group in liveModelGroups)
                {
                    if (group.existsValue(GROUP_INTERNAL_ID))
                    {
                        string guid = group.getValue(GROUP_INTERNAL_ID);
                        // The match compares against Guid.ToString(), which is lowercase and
                        // hyphenated, so the stored GROUP_INTERNAL_ID text must be in that exact
                        // form to match.
                        if (nodeGroups.FirstOrDefault(g => g.groupId.ToString().Equals(guid)) != null)
                        {
                            liveModelGroupCollection.add("Group", group.getName()); //add the group to the runscript group collection
                        }
                    }
                }

                //Remove and reset ghost link meshes
                string[] entitiesToClear = new string[] { "Point mesh" , "Joint" , "Joint material"};
                m_modeller.assignment.setAllDefaults();
                // With "Attribute only", the deassign loop below removes just the rigid-link mesh
                // attribute from the collected groups and leaves the features themselves in place.
                m_modeller.assignment.setDeassignMatch("Attribute only");
                foreach (string entityToClear in entitiesToClear)
                {
                    // The existence check skips entity types that never received the rigid-link
                    // mesh attribute, so getAttribute is only called on names that exist.
                    if (m_db.existsAttribute(entityToClear, BIMExport.LPIWrite.AttributeNames.rigidLinkMeshAttributeName()))
                    {
                        dynamic entityCollection = m_db.getAttribute(entityToClear, BIMExport.LPIWrite.AttributeNames.rigidLinkMeshAttributeName());
                        entityCollection.deassignFrom("Group", liveModelGroupCollection, m_modeller.assignment);
                    }
                }
                if (Marshal.IsComObject(liveModelGroupCollection)) Marshal.FinalReleaseComObject(liveModelGroupCollection); // the in-process Modeller stand-in is no COM object

                m_modeller.textWin.writeLine("Cleaning up old features...", "information");
                setOperation("Cleaning up old features");
                if (groupsToClean.Any())
                {
                    // This reuses the group snapshot taken before the deassign step and keeps only
                    // groups that carry an internal id, so groups created by hand are never
                    // considered.
                    object[] liveModelGroupsToRemove = liveModelGroups.Where(g => ((dynamic)g).existsValue(GROUP_INTERNAL_ID)).ToArray();

                    dynamic liveModelGroupCollection2 = m_modeller.newObjectSet();
                    foreach (dynamic group in liveModelGroupsToRemove)
                    {
                        string groupId = group.getValue(GROUP_INTERNAL_ID);
                        if (groupsToClean.Any(g => g.groupId.ToString().Equals(groupId)))
                        {
                            liveModelGroupCollection2.add("Group", group.getName());
                            // Ungrouping happens before the Delete calls below, which then act on
                            // the collected object set rather than on the group objects.
                            group.ungroup(); //remove the model groups from the static member groups that we are going to remove
                        }
                    }

                    m_modeller.addLOF(liveModelGroupCollection2);
                    try
                    {
                        // Entity types are deleted from highest dimension to lowest: volumes, then
                        // surfaces, lines and points.
                        m_modeller.Delete(liveModelGroupCollection2, "Volume", "All");
                        m_modeller.Delete(liveModelGroupCollection2, "Surface", "All");
                        m_modeller.Delete(liveModelGroupCollection2, "Line", "All");
                        m_modeller.Delete(liveModelGroupCollection2, "Point", "All");
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (Marshal.IsComObject(liveModelGroupCollection2)) Marshal.FinalReleaseComObject(liveModelGroupCollection2); // the in-process Modeller stand-in is no COM object
                    }
                }

                //Write contents of LPIModelData to LORVILOR to create/update features and attributes
                GHToLpiModelDataConverter ghToLpiConverter = new GHToLpiModelDataConverter();
                // Only groupsToConvert are converted, so groups that are unchanged when
                // updateAllGroups is false are left as they are in the model.
                LPIModelDataEx lpiModelDataEx = ghToLpiConverter.convertLPIModelData(m_rawModelData, groupsToConvert);
                if (ghToLpiConverter.hasErrors)
                {
                    resetParameters(prevSuppressionState, prevMeshLockState);
                    return false;
                }

                m_modeller.textWin.writeLine("Creating features and attributes...", "information");
                setOperation("Creating features and attributes");
                // The temp file name is keyed on sessionId, which may be null because the
                // parameter defaults to null.
                string path = BIMExport.Common.TempFileManager.getTempFilename(sessionId, "lvb");
                LPIWriter writer = new LPIWriter(m_writerSettings);
                // Script generation wraps the converted model data between prependedScript and
                // appendedScript; a failed write skips fileOpen but still runs the group
                // bookkeeping below.
                if (writer.writeLPIToFile(writer.getLPIForModel(lpiModelDataEx.lpiModelData, prependedScript, appendedScript), path))
                {
                    try
                    {
                        // Opening the written LVB file is what runs the script in the modeller and
                        // creates or updates the features and attributes.
                        m_modeller.fileOpen(path);
                    }
                    catch (Exception ex2)
                    {
                        appendLineWithTimestamp("Error occured while executing script for model update from location: " + path);
                        appendLine("Exception: " + ex2.Message);
                        appendLine("Stacktrace: " + ex2.StackTrace);
                        m_modeller.textWin.writeLine("Error updating model from Grasshopper", "error");
                        m_updateMessages.Add((GH_RuntimeMessageLevel.Error, "LORVILOR encountered an error during model update."));
                        overallSuccess = false;
                    }
                }
                else
                {
                    appendLineWithTimestamp("Could not write LVB script for model update to location: " + path);
                    m_updateMessages.Add((GH_RuntimeMessageLevel.Error, "Could not write LVB script for model update."));
                    overallSuccess = false;
                }
                // Store information about how the groups are assigned
                foreach (dynamic group in (object[])m_db.getObjects("Group"))
                {
                    string groupName = group.getName();
                    AutomatedMemberGroup automatedMemberGroup = groupsToConvert.FirstOrDefault(g =>
                        GHToLpiModelDataConverter.getAutoGroupName(g.groupId).Equals(groupName));
                    if (automatedMemberGroup != null)
                    {
                        storeGroupValues(group, automatedMemberGroup, groupDependencyGraph);
                    }
                }

                // Update stored assignments of faces
                updateStoredAssignmentInfo(assignmentToMemberGroupDependencyGraph);
                // Update stored cards
                updateNonAutomatedGroups();
                m_modeller.textWin.writeLine("Finished updating model from Grasshopper script", "information");
            }
            catch (Exception ex)
            {
                // The exception is only logged; the finally block still restores parameters before
                // false is returned.
                appendLineWithTimestamp("Exception while running model update: " + ex.Message + "\r\n" + ex.StackTrace);
                return false;
            }
            finally
            {
                overallSuccess &= resetParameters(prevSuppressionState, prevMeshLockState);
            }

            return overallSuccess;
        }
    }
}
