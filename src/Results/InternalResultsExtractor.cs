/*
 * Pulls per-element internal or Gauss point results for one result entity and its components out
 * of a scripted results model and packs them into an InternalResultsStorage. The constructor only
 * stores the request. getResultsInternal checks the loadcase, and then opens the database's
 * scripted-results mode for the whole extraction, closing it in a finally block. Inside that mode
 * it builds a results set from the requested elements and activates the loadset. It then reads one
 * double array per element and component. Cancellation, missing elements or an empty outcome make
 * it return null after logging a message.
 */
using BIMExport.Logging;
using Microsoft.CSharp.RuntimeBinder;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace pelrora.Results
{
    /// <summary>
    /// Class to extract internal results from a LORVILOR scripted results model.
    /// </summary>
    class InternalResultsExtractor : ResultsExtractor<InternalResultsStorage>
    {
        private const int DEFAULT_INTERNAL_POINT_DIVISIONS = 1;

        /// <summary>
        /// Requested element ids as given by the caller. They may repeat or name elements absent
        /// from the model, and extraction tolerates both.
        /// </summary>
        private int[] m_elementIds;
        private string m_entity;
        private string[] m_components;
        /// <summary>
        /// Selects Internal arrays when equal to InternalResultsType.Internal, and Gauss point
        /// arrays for any other value.
        /// </summary>
        private InternalResultsType m_resultsType;
        /// <summary>
        /// This and m_primaryComponent are only forwarded to setActiveLoadset and may be null.
        /// </summary>
        private string m_primaryEntity;
        private string m_primaryComponent;
        
        /// <summary>
        /// Constructor which specifies the entity and components to request internal results 
        /// for from the current model.
        /// </summary>
        /// <param name="modeller">Scripted results model.</param>
        /// <param name="elementIds">Native IDs of elements in the LORVILOR model to get results for.</param>
        /// <param name="loadcase">ID or name of the loadcase to get results for.</param>
        /// <param name="entity">The LORVILOR result entity (e.g. "Bending").</param>
        /// <param name="components">The LORVILOR result components to get (e.g. ["My", "Mz", "Mxy"]).</param>
        /// <param name="resultsType">The type of results to get (Internal vs Gauss point results).</param>
        /// <param name="primaryEntity">The primary results entity to associate to each element for internal/Gauss results.</param>
        /// <param name="primaryComponent">The primary results component to associate to each element for internal/Gauss results.</param>
        public InternalResultsExtractor(object modeller, int[] elementIds, string loadcase, string entity, string[] components, InternalResultsType resultsType, 
            string primaryEntity = null, string primaryComponent = null) : base(modeller, loadcase)
        {
            // Stores the arrays by reference with no checks; a null elementIds would fail later
            // when its Length is read.
            m_elementIds = elementIds;
            m_entity = entity;
            m_components = components;
            m_resultsType = resultsType;
            m_primaryEntity = primaryEntity;
            m_primaryComponent = primaryComponent;
        }

        /// <summary>
        /// Internal implementation of results getting.
        /// </summary>
        /// <returns></returns>
        protected override InternalResultsStorage getResultsInternal()
        {
            dynamic db = modeller.db;

            // Bails out before entering scripted-results mode, so no matching stop call is needed
            // on this path.
            if (!verifyLoadcase())
            {
                return null;
            }

            // Get Elements and live in "Using Scripted Results" context.
            reportOperation("Gathering nodes/elements");

            // Must come before the try so that the finally only stops a mode that was actually
            // started.
            db.startUsingScriptedResults();
            try
            {
                using (var contextDisp = new DisposableCom(modeller.newResultsContext(null)))
                {
                    dynamic context = contextDisp.comObject;
                    using (var resultsSetDisp = new DisposableCom(context.getShowResultsSet()))
                    {
                        dynamic resultsSet = resultsSetDisp.comObject;
                        List<object> elements = new List<object>();
                        List<int> foundElementIds = new List<int>();
                        // Example: ids [5, 7, 5, 9] with 9 absent yield elements for 5 and 7, one
                        // skipped duplicate and one warning for 9.
                        for (int i = 0; i < m_elementIds.Length; i++)
                        {
                            try
                            {
                                // Skipping repeats keeps each element out of the results set twice
                                // and prevents duplicate keys, which would make
                                // resultsDictionary.Add throw later.
                                if (foundElementIds.Contains(m_elementIds[i]))
                                {
                                    continue;
                                }
                                dynamic element = db.getObject("Element", m_elementIds[i]);
                                resultsSet.add(element);
                                elements.Add(element);
                                // Appended only after getObject and add succeed, so
                                // foundElementIds[i] stays the id of elements[i]; the result loop
                                // relies on this parallel indexing.
                                foundElementIds.Add(m_elementIds[i]);
                            }
                            catch
                            {
                                addMessage(MessageSeverity.Warning, String.Format("Element {0} was not found in the model.", m_elementIds[i]));
                            }

                            if (cancelOperations)
                            {
                                return null;
                            }
                        }

                        if (!elements.Any())
                        {
                            addMessage(MessageSeverity.Warning, "No valid elements to get results for.");
                            return null;
                        }

                        // The primary entity and component are passed here, before the component
                        // sets are requested, so the active loadset is in place when those sets
                        // are fetched.
                        if (!setActiveLoadset(context, m_primaryEntity, m_primaryComponent))
                        {
                            return null;
                        }

                        // This string is the location argument for getResultsComponentSets and
                        // must match the branch taken at the per-element array calls.
                        string resultsType = m_resultsType == InternalResultsType.Internal ? "Internal" : "Gauss";

                        // Check the specified entity and components exist in the loadcase.
                        Dictionary<string, DisposableCom> results;
                        try
                        {
                            // Returns one disposable COM wrapper per component name; every wrapper
                            // is disposed once the extraction loop ends.
                            results = Common.getResultsComponentSets(db, m_entity, m_components, resultsType, context);
                        }
                        catch (COMException)
                        {
                            addMessage(MessageSeverity.Warning, String.Format("Could not get {0} results for the specified elements/nodes in loadcase {1}", m_entity, context.getActiveLoadset().getName()));
                            return null;
                        }

                        int currentTasks = 0;

                        reportOperation("Extracting results");

                        Dictionary<InternalResultsKey, double[]> resultsDictionary = new Dictionary<InternalResultsKey, double[]>();
                        List<int> elementIdsWithResults = new List<int>();
                        List<int> elementIdsWithoutResults = new List<int>();

                        foreach (string result in results.Keys)
                        {
                            dynamic resultComponent = results[result].comObject;
                            // The component index is looked up by name on its own set and then
                            // used for every element's array call.
                            int compNumber = resultComponent.getComponentNumber(result);

                            for (int i = 0; i < elements.Count; i++)
                            {
                                dynamic element = elements[i];
                                dynamic resultsArray;
                                if (m_resultsType != InternalResultsType.Internal)
                                {
                                    // The DispatchWrapper passes a null as an IDispatch-typed COM
                                    // argument rather than an untyped null.
                                    resultsArray = resultComponent.getGaussResultsArray(compNumber, element,
                                        new DispatchWrapper(null));

                                }
                                else
                                {
                                    resultsArray = resultComponent.getInternalResultsArray(compNumber, element,
                                        new DispatchWrapper(null));
                                }

                                // The returned COM array is treated as object[], and its entries
                                // must unbox as double for the Cast below.
                                object[] resultObjects = resultsArray;

                                // Check there are any results
                                if (resultObjects.Any())
                                {
                                    // An element can end up in both the with and without lists if
                                    // only some components returned values.
                                    if (!elementIdsWithResults.Contains(foundElementIds[i])) elementIdsWithResults.Add(foundElementIds[i]); // once per element, not per component

                                    // Add results to the results
                                    InternalResultsKey key = new InternalResultsKey(foundElementIds[i], result);

                                    // Key is (element id, component name), which is unique because
                                    // each element and component pair is visited once.
                                    resultsDictionary.Add(key, resultObjects.Cast<double>().ToArray());
                                }
                                else
                                {
                                    if (!elementIdsWithoutResults.Contains(foundElementIds[i])) elementIdsWithoutResults.Add(foundElementIds[i]);
                                }

                                if (cancelOperations)
                                {
                                    // The inner break only leaves the element loop; the check
                                    // after it also leaves the component loop so the disposal
                                    // below still runs.
                                    break;
                                }
                            }
                            if (cancelOperations)
                            {
                                break;
                            }
                            currentTasks++;
                        }
                        // Dispose of all disposables.
                        foreach (DisposableCom disposable in results.Values)
                        {
                            // Releases the component-set COM objects while the context and results
                            // set are still open.
                            disposable.Dispose();
                        }

                        // Gives the empty outcome an Info message rather than a Warning, and
                        // returns no storage.
                        if (!resultsDictionary.Any())
                        {
                            addMessage(MessageSeverity.Info, "Specified elements and entity/component/location configuration yielded no results.");
                            return null;
                        }

                        if (elementIdsWithoutResults.Any())
                        {
                            // Partial results are still returned; this only records which elements
                            // lacked values for at least one component.
                            addMessage(MessageSeverity.Warning, "Element(s) " + String.Join(",", elementIdsWithoutResults) + " do not have results for this configuration.");
                        }

                        // Checked after disposal and messages so that a cancelled run still
                        // releases COM objects before returning null.
                        if (cancelOperations)
                        {
                            return null;
                        }

                        // Only elements with at least one non-empty component array are listed,
                        // but the full requested component list is passed on.
                        return new InternalResultsStorage(context.getActiveLoadset().getIDAndNameAndDescription(),
                            elementIdsWithResults.ToArray(), m_entity, m_components, resultsDictionary, m_resultsType);
                    }
                }
            }
            finally
            {
                // Runs on every exit from the try, including early returns and exceptions, so the
                // database always leaves scripted-results mode.
                db.stopUsingScriptedResults();
            }
        }
    }
}
