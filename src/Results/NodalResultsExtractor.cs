/*
 * Extracts nodal results for one loadcase from the modeller's COM results interface into a
 * NodalResultsStorage. The constructor fixes the result mode, forcing Continuous for
 * displacement-like entities, and requires element and node id arrays to pair up in every other
 * mode. getResultsInternal resolves each requested node, and outside Continuous mode its element
 * and the node's position within that element, then adds them to a show-results set. It then
 * activates a loadset, fetches one result set per component and fills a node-by-component matrix.
 * All of this runs between startUsingScriptedResults and stopUsingScriptedResults on the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using BIMExport.Logging;
using BIMExport.ModellerLink;

namespace pelrora.Results {

    internal class NodalResultsExtractor : ResultsExtractor<NodalResultsStorage> {
        /// <summary>
        /// Paired with m_nodeIds by index in the Averaged and element-nodal modes; it is never read
        /// in Continuous mode.
        /// </summary>
        private int[] m_elementIds;
        private int[] m_nodeIds;
        private string m_entity;
        private string[] m_components;
        private NodalResultsType m_resultsType;

        /// <summary>
        /// Entities named here, matched ignoring case, always switch the extractor to Continuous
        /// mode whatever type the caller asked for.
        /// </summary>
        private readonly string[] m_continuousResultEntities = new string[] { "Displacement", "Reaction", "Reaction stress", "Loading" };

        /// <summary>
        /// Passed to setActiveLoadset to choose the active loadset and copied into the returned
        /// storage; both may be null.
        /// </summary>
        private string m_primaryEntity;
        private string m_primaryComponent;

        public NodalResultsExtractor(object modeller, int[] elementIds, int[] nodeIds, string loadcase, string entity, string[] components, NodalResultsType resultsType, string primaryEntity = null, string primaryComponent = null) : base(modeller, loadcase) {
            m_elementIds = elementIds;
            m_nodeIds = nodeIds;
            m_entity = entity;
            m_components = components;
            m_resultsType = resultsType;

            m_primaryEntity = primaryEntity;
            m_primaryComponent = primaryComponent;

            if (m_continuousResultEntities.Contains(entity, StringComparer.InvariantCultureIgnoreCase)) {
                m_resultsType = NodalResultsType.Continuous;
            }

            // Continuous mode walks node ids only, so a length mismatch matters only in the other
            // modes.
            if (m_resultsType != NodalResultsType.Continuous && elementIds.Length != nodeIds.Length) {
                throw new ArgumentException("Array length for element ids must match node ids.");
            }
        }

        protected override NodalResultsStorage getResultsInternal() {
            dynamic db = modeller.db();

            // Checked before startUsingScriptedResults, so this early return needs no matching
            // stop call.
            if (!verifyLoadcase())
                return null;

            reportOperation("Gathering nodes/elements");

            db.startUsingScriptedResults();

            // The finally block runs stopUsingScriptedResults on every exit from here, including
            // cancellation and the null returns inside the loop.
            try {
                using (var resultsContext = new DisposableCom(modeller.newResultsContext(null))) {
                    dynamic resultsContextObj = resultsContext.comObject;
                    using (var showResults = new DisposableCom(resultsContextObj.getShowResultsSet())) {
                        dynamic showResultsSet = showResults.comObject;
                        // These five lists grow together, so index j names the same node, element
                        // and node position in each; in Continuous mode elements, realElementIds
                        // and elementNodeIndices stay empty.
                        var nodes = new List<object>();
                        var elements = new List<object>();
                        var realElementIds = new List<long>();
                        var realNodeIds = new List<long>();
                        var elementNodeIndices = new List<int>();
                        for (int i = 0; i < m_nodeIds.Length; i++) {
                            // Null dispatch placeholders so the variables hold something when a
                            // lookup throws.
                            dynamic elementObj = new DispatchWrapper(null);
                            dynamic nodeObj = new DispatchWrapper(null);

                            bool gotElementObj = false;
                            bool gotNodeObj = false;

                            if (m_resultsType != NodalResultsType.Continuous) {
                                try {
                                    elementObj = db.getObject("Element", m_elementIds[i]);
                                    gotElementObj = true;
                                }
                                catch {
                                    addMessage(MessageSeverity.Warning, $"Element {m_elementIds[i]} was not found in the model.");
                                }
                            }

                            try {
                                nodeObj = db.getObject("Node", m_nodeIds[i]);
                                gotNodeObj = true;
                            }
                            catch {
                                addMessage(MessageSeverity.Warning, $"Node {m_nodeIds[i]} was not found in the model.");
                            }

                            // A pair with a missing node, or a missing element outside Continuous
                            // mode, is dropped after its warning.
                            if (!gotNodeObj || (m_resultsType != NodalResultsType.Continuous && !gotElementObj))
                                continue;

                            // gotElementObj can only be true outside Continuous mode, so this
                            // block never runs for continuous results.
                            if (gotElementObj && gotNodeObj) {
                                dynamic[] elementNodes = elementObj.getNodes();
                                int nodeIndex = -1;
                                // Finds the node's position in the element's own node list; for
                                // element 10 with nodes 3, 5, 8 and node 5, nodeIndex becomes 1,
                                // which the averaged and element-nodal calls need later.
                                for (int k = 0; k < elementNodes.Length; k++) {
                                    if (elementNodes[k].getID() == m_nodeIds[i]) {
                                        nodeIndex = k;
                                        break;
                                    }
                                }

                                if (nodeIndex < 0) {
                                    addMessage(MessageSeverity.Warning, $"Element {m_elementIds[i]} does not own node {m_nodeIds[i]}.");
                                    continue;
                                }

                                elementNodeIndices.Add(nodeIndex);

                                showResultsSet.add(elementObj);
                                elements.Add(elementObj);
                                realElementIds.Add(m_elementIds[i]);
                            }

                            showResultsSet.add(nodeObj);
                            nodes.Add(nodeObj);
                            realNodeIds.Add(m_nodeIds[i]);

                            // Returning null here still disposes both COM wrappers and stops
                            // scripted results through the using blocks and finally.
                            if (cancelOperations)
                                return null;
                        }
                        // The loadset is activated before the empty check, so it is set even when
                        // no node survived.
                        if (!setActiveLoadset(resultsContextObj, this.m_primaryEntity, this.m_primaryComponent))
                            return null;
                        if (!nodes.Any()) {
                            addMessage(MessageSeverity.Warning, "No valid elements/nodes to get results for.");
                            return null;
                        }
                        // Only Averaged requests nodal sets; Continuous and element-nodal both
                        // request elementNodal sets.
                        string extractType = m_resultsType == NodalResultsType.Averaged ? "nodal" : "elementNodal";
                        Dictionary<string, DisposableCom> ResultSets;
                        try {
                            ResultSets = Common.getResultsComponentSets(db, m_entity, m_components, extractType, resultsContextObj);
                        }
                        catch (COMException) {
                            addMessage(MessageSeverity.Warning, $"Could not get {m_entity} results for the specified elements/nodes in loadcase {resultsContextObj.getActiveLoadset().getName()}");
                            return null;
                        }

                        int componentIndex = 0;
                        reportOperation("Extracting results");

                        // One row per kept node and one column per requested component; a column
                        // no result set fills stays 0.
                        double[,] results = new double[nodes.Count, m_components.Length];
                        // Columns are filled in the order the dictionary enumerates its keys, with
                        // the component number looked up from each set.
                        foreach (string component in ResultSets.Keys) {
                            var ResultSet = ResultSets[component].comObject;
                            int componentNumber = ResultSet.getComponentNumber(component);
                            for (int j = 0; j < nodes.Count; j++) {
                                double res;
                                if (m_resultsType == NodalResultsType.Continuous) {
                                    res = ResultSet.getContinuousResults(componentNumber, nodes[j], new DispatchWrapper(null), new DispatchWrapper(null));
                                }
                                else if (m_resultsType == NodalResultsType.Averaged) {
                                    res = ResultSet.getAveragedResults(componentNumber, elements[j], elementNodeIndices[j], new DispatchWrapper(null), new DispatchWrapper(null));
                                }
                                else {
                                    res = ResultSet.getElementNodalResults(componentNumber, elements[j], elementNodeIndices[j], new DispatchWrapper(null), new DispatchWrapper(null));
                                }
                                results[j, componentIndex] = res;
                                // Cancelling leaves the inner and outer loops, and the method then
                                // returns null after the sets are released.
                                if (cancelOperations)
                                    break;
                            }
                            if (cancelOperations)
                                break;
                            componentIndex++;
                        }

                        // The result sets are disposed here, before either the null or the storage
                        // is returned.
                        foreach (var resultSet in ResultSets.Values) {
                            resultSet.Dispose();
                        }
                        if (cancelOperations)
                            return null;
                        // Only the ids that passed the lookups go into the storage, so its rows
                        // match the matrix; with element ids 10 and 11, node ids 5 and 7 and
                        // element 11 missing, it holds element 10, node 5 and one row.
                        return new NodalResultsStorage(resultsContextObj.getActiveLoadset().getIDAndNameAndDescription(), realElementIds.ToArray(), realNodeIds.ToArray(), m_entity, m_components, results,
                            m_resultsType, m_primaryEntity, m_primaryComponent);
                    }
                }
            }
            finally {
                db.stopUsingScriptedResults();
            }
        }
    }
}
