/*
 * Synchronises the analyses and loadcases in the raw model data into the live modeller database.
 * Each incoming analysis is matched to a live analysis by the component id stored under
 * ANALYSIS_INTERNAL_ID, or adopts an untagged live analysis with the same name, or is created. It
 * then gets its base and inheritance settings, its loadcases are created or reused with gravity
 * applied, a generated VBscript of loadcase control statements is passed to the modeller, and the
 * live loadcases are reordered to follow the input order. Finally, mapped live analyses that were
 * not handled in this run lose their id tag.
 */
using BIMExport.ModellerLink;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using pelrora.Common;
using pelrora.Goos;
using pelrora.Logging;
using BIMExport.Common;

namespace pelrora.LiveUpdate
{
    public partial class ModelUpdater
    {
        private void updateAnalysesLoadcasesInLiveModel()
        {
            IReadOnlyList<AnalysisGoo> modelAnalyses = m_rawModelData.analyses;

            // For a new model with incoming analyses, every live analysis is deleted first, so the
            // array and id mapping read below reflect what is left after the deletion.
            if (m_updateSettings.newModel && modelAnalyses.Any())
            {
                m_db.deleteAllAnalyses();
            }

            string baseAnalysis = m_lpiModelData.baseAnalysis;

            // This snapshot is taken once, before the loop. Analyses created inside the loop are
            // not in it, so the name clash checks further down only see analyses that existed
            // before this run.
            object[] analysisArray = m_db.getAnalyses();
            List<(Guid, dynamic)> originalGuidAnalysisMapping = getGuidAnalysisMapping(analysisArray);

            List<Guid> analysesUpdated = new List<Guid>();

            foreach (AnalysisGoo analysis in modelAnalyses)
            {
                (Guid, dynamic) originalGuidAnalysisPair =
                    originalGuidAnalysisMapping.FirstOrDefault(a => a.Item1.Equals(analysis.componentId));

                dynamic existingAnalysis;
                // FirstOrDefault on a value tuple yields (Guid.Empty, null) when no id matches,
                // which is the case this test rules out.
                if (originalGuidAnalysisPair.Item1 != Guid.Empty || originalGuidAnalysisPair.Item2 != null)
                {
                    existingAnalysis = originalGuidAnalysisPair.Item2;
                    string existingName = existingAnalysis.getName();
                    if (!existingName.Equals(analysis.Value.name))
                    {
                        // If another live analysis already has the target name, the rename is
                        // skipped. The id is still recorded as updated, so its tag survives the
                        // cleanup, but base settings and loadcases are not processed for it
                        // because of the continue.
                        object analysisWithSameName = analysisArray.FirstOrDefault(a => analysis.Value.name.Equals(((dynamic)a).getName()));
                        if (analysisWithSameName != null)
                        {
                            m_updateMessages.Add(new(GH_RuntimeMessageLevel.Warning,
                                $"Skipped renaming analysis {existingName} to {analysis.Value.name}: live model already contains analysis with the same name."));
                            analysesUpdated.Add(analysis.componentId);
                            continue;
                        }

                        existingAnalysis.setName(analysis.Value.name);
                    }
                }
                else
                {
                    object analysisWithSameName = analysisArray.FirstOrDefault(a => analysis.Value.name.Equals(((dynamic)a).getName()));
                    if (analysisWithSameName != null)
                    {
                        // A same-named analysis that already carries a tag belongs to another
                        // component. It is left alone, and this analysis gets no loadcases in this
                        // run.
                        if (((dynamic)analysisWithSameName).existsValue(ANALYSIS_INTERNAL_ID))
                        {
                            m_updateMessages.Add(new(GH_RuntimeMessageLevel.Warning,
                                $"Skipped creating analysis {analysis.Value.name}: live model already contains analysis with the same name which was linked from another component/script."));
                            continue;
                        }

                        existingAnalysis = analysisWithSameName;
                        // Adding the adopted analysis to the mapping brings it into the cleanup
                        // loop. Because its id is recorded at the end of this iteration, its new
                        // tag is kept.
                        originalGuidAnalysisMapping.Add((analysis.componentId, existingAnalysis));
                    }
                    else
                    {
                        existingAnalysis = m_db.createAnalysisStructural(analysis.Value.name, false, "Nonlinear and transient");
                    }

                    // The tag written here is what lets the next run find this analysis by
                    // component id instead of by name.
                    existingAnalysis.createValue(ANALYSIS_INTERNAL_ID);
                    existingAnalysis.setValue(ANALYSIS_INTERNAL_ID, analysis.componentId.ToString());
                    existingAnalysis.setCoupled(false);
                }

                // Non-base analyses are set to inherit everything from the base, start from the
                // undeformed mesh and select all result and output groups. The analysis whose name
                // equals baseAnalysis is instead marked as the base.
                if (!analysis.Value.name.Equals(baseAnalysis))
                {
                    existingAnalysis.setInheritFromBase("None");
                    existingAnalysis.setInheritFromBase("All");

                    existingAnalysis.setUndeformedMeshStart();

                    existingAnalysis.setSelectedResultsGroup("all");
                    existingAnalysis.setSelectedElementOutputGroup("all");
                    existingAnalysis.setSelectedNodeOutputGroup("all");
                }
                else
                {
                    existingAnalysis.setAsBase();
                }

                // These are the loadcase names already in this analysis, read before any loadcase
                // is created. They tell a reusable loadset apart from one with the same name that
                // belongs to another analysis.
                string[] loadcasesInExistingAnalysis = ((object[])LPIHelpers.getLoadcasesInAnalysis(m_db,
                        existingAnalysis.getName()))
                    .Select(ll => (string)Convert.ToString(((dynamic)ll).getName()))
                    .ToArray();

                bool firstLoadcase = true;
                string loadcaseControlScript = string.Empty;
                foreach (LoadcaseGoo loadcase in analysis.Value.loadcases)
                {
                    dynamic existingLoadcase;
                    // A skipped loadcase does not reach the line that clears firstLoadcase, so the
                    // first loadcase actually processed is the one passed in as first.
                    if (m_db.existsLoadset(loadcase.Value.name))
                    {
                        if (!loadcasesInExistingAnalysis.Contains(loadcase.Value.name))
                        {
                            m_updateMessages.Add(new(GH_RuntimeMessageLevel.Warning,
                                $"Skipped creating loadcase {loadcase.Value.name}: live model already contains a loadcase with the same name in a different analysis."));
                            continue;
                        }

                        existingLoadcase = m_db.getLoadset(loadcase.Value.name);
                    }
                    else
                    {
                        existingLoadcase = m_db.createLoadcase(loadcase.Value.name, analysis.Value.name);
                    }

                    if (existingLoadcase != null)
                    {
                        // An explicit factor switches gravity on with that factor. Without one,
                        // gravity is only switched off when the analysis itself has no gravity;
                        // otherwise it is left to the auto gravity setting below.
                        if (loadcase.gravityFactor.HasValue)
                        {
                            existingLoadcase.addGravity(true);
                            existingLoadcase.setGravityFactor(loadcase.gravityFactor);
                        }
                        else
                        {
                            if (!analysis.Value.hasGravity)
                            {
                                existingLoadcase.addGravity(false);
                            }
                        }
                        string loadcaseControl = convertLoadcaseToLoadcaseControlStatement(loadcase, existingLoadcase, firstLoadcase, analysis.Value.name);

                        if (!string.IsNullOrEmpty(loadcaseControl))
                        {
                            // Statements are joined with CRLF, so the script body starts with a
                            // line break; that break follows the engine header line written later.
                            loadcaseControlScript += "\r\n" + loadcaseControl;
                        }
                    }

                    firstLoadcase = false;
                }

                if (existingAnalysis != null && analysis.Value.hasGravity)
                {
                    m_db.setAutoGravity(analysis.Value.hasGravity, analysis.Value.name);
                }

                if (!string.IsNullOrEmpty(loadcaseControlScript))
                {
                    runLoadcaseControlScript(loadcaseControlScript, analysis.Value.name);
                }

                correctLoadcaseOrder(analysis);

                analysesUpdated.Add(analysis.componentId);
            }

            // Any live analysis in the mapping that was not handled in this run loses its tag. It
            // is then no longer linked, and a later run may adopt it by name.
            foreach ((Guid, dynamic) liveAnalysisTuple in originalGuidAnalysisMapping)
            {
                bool liveAnalysisUpdated = analysesUpdated.Any(g => g.Equals(liveAnalysisTuple.Item1));
                if (liveAnalysisUpdated) continue;

                dynamic liveAnalysis = liveAnalysisTuple.Item2;
                if (liveAnalysis.existsValue(ANALYSIS_INTERNAL_ID))
                {
                    liveAnalysis.removeValue(ANALYSIS_INTERNAL_ID);
                }
            }

            void runLoadcaseControlScript(string content, string analysisName)
            {
                // The file name joins the flattened model id with the random base name of a new
                // temporary file and uses the lvb extension.
                string filepath = TempFileManager.getTempFilename($"{m_rawModelData.uniqueModelId.toFlattenedString()}_{Path.GetFileNameWithoutExtension(Path.GetTempFileName())}", "lvb");

                try
                {
                    // The engine header line is prepended before the file is passed to the
                    // modeller's fileOpen. Failures are logged and turned into a warning without
                    // rethrowing, so the remaining analyses are still processed.
                    File.WriteAllText(filepath, $"$ENGINE=VBscript\r\n{content}");
                    m_modeller.fileOpen(filepath);
                }
                catch (Exception ex)
                {
                    GhLogger.appendLineWithTimestamp($"Failed to run loadcase controls script from location: {filepath}");
                    GhLogger.appendLine($"Exception: {ex.Message}");
                    GhLogger.appendLine($"Stacktrace: {ex.StackTrace}");
                    m_updateMessages.Add(new(GH_RuntimeMessageLevel.Warning,
                        $"Could not set up loadcase controls for loadcases in analysis {analysisName}."));
                }
            }

            void correctLoadcaseOrder(AnalysisGoo analysis)
            {
                if (!((object[])m_db.getLoadsets("loadcase", "all", analysis.Value.name)).Any())
                {
                    return;
                }

                string[] loadcasesInExistingAnalysis = ((object[])m_db.getLoadsets("loadcase", "all", analysis.Value.name))
                    .Select(ll => (string)((dynamic)ll).getName()).ToArray();

                // iOffset is the input index of the first loadcase that exists in the live
                // analysis. For example, with input [A, B, C] and live [C, B] because A was
                // skipped, iOffset is 1, pointing at B.
                int iOffset = analysis.Value.loadcases.ToList().FindIndex(l => loadcasesInExistingAnalysis.Contains(l.Value.name));
                if (iOffset < 0)
                {
                    return;
                }
                string firstLoadcaseName = analysis.Value.loadcases[iOffset].Value.name;

                // If the live order does not already start with that loadcase, the current first
                // one is moved after it, so it becomes first. Continuing the example, C is moved
                // after B, giving [B, C].
                dynamic firstLoadcase = m_db.getLoadsets("loadcase", "all", analysis.Value.name)[0];
                dynamic firstInLiveModel = m_db.getLoadset(firstLoadcaseName);
                if (!string.Equals(firstLoadcase.getName(), firstLoadcaseName))
                {
                    firstLoadcase.moveAfter(firstInLiveModel, false);
                }

                // Each later input loadcase that exists live is moved directly after the previous
                // one that exists, with iOffset tracking that predecessor. In the example, C is
                // moved after B again, which leaves [B, C].
                for (int i = iOffset + 1; i < analysis.Value.loadcases.Count; i++)
                {
                    // Loadcases missing from the live analysis are skipped without changing the
                    // predecessor.
                    if (!loadcasesInExistingAnalysis.Contains(analysis.Value.loadcases[i].Value.name)) continue;
                    {
                        string previousLoadcaseName = analysis.Value.loadcases[iOffset].Value.name;
                        string loadcaseName = analysis.Value.loadcases[i].Value.name;

                        dynamic predecessorLoadcase = m_db.getLoadset(previousLoadcaseName);
                        dynamic loadcase = m_db.getLoadset(loadcaseName);
                        loadcase.moveAfter(predecessorLoadcase, false);
                        iOffset = i;
                    }
                }
            }
        }
    }
}
