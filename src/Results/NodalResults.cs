using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Text;

namespace pelrora.Results
{
    public class NodalResults : IResults
    {
        string m_loadcase;
        long m_elementId;
        long m_nodeId;
        Dictionary<string, double> m_resultPerComponent;

        public NodalResults(string loadcase, long elementId, long nodeId, Dictionary<string, double> resultPerComponent)
        {
            m_loadcase = loadcase;
            m_elementId = elementId;
            m_nodeId = nodeId;
            // The dictionary is kept by reference, not copied.
            m_resultPerComponent = resultPerComponent;
        }

        public string loadcase
        {
            get { return m_loadcase; }
        }

        public long elementId
        {
            get { return m_elementId; }
        }

        public long nodeId
        {
            get { return m_nodeId; }
        }

        public Dictionary<string, double> resultPerComponent
        {
            get { return m_resultPerComponent; }
        }
    }


    class NodalResultsStorage : IResultsStorage<NodalResults>
    {
        string m_loadcase;
        long[] m_elementIds;
        long[] m_nodeIds;
        string m_entity;
        string[] m_components;
        double[,] m_results;
        NodalResultsType m_resultsType;
        string m_primaryEntity;
        string m_primaryComponent;

        internal NodalResultsStorage(string loadcase, long[] elementIds, long[] nodeIds, string entity, string[] components, double[,] results, 
            NodalResultsType resultsType, string primaryEntity = null, string primaryComponent = null)
        {

            // Elements are checked only for non-continuous results. Because && short-circuits,
            // elementIds is never read here for Continuous and may then have any length or even be
            // null.
            if (resultsType != NodalResultsType.Continuous && elementIds.Length != nodeIds.Length)
            {
                throw new System.ArgumentException("Array length of element and node ids must match.");
            }

            // Row i of results belongs to nodeIds[i] (and elementIds[i]), so the row count must
            // equal the node count.
            if (results.GetLength(0) != nodeIds.Length)
            {
                throw new System.ArgumentException("First dimension of the results array must match element/node ids in length");
            }

            if (results.GetLength(1) != components.Length)
            {
                throw new System.ArgumentException("Second dimension of the results array must match components in length");
            }

            m_loadcase = loadcase;
            m_elementIds = elementIds;
            m_nodeIds = nodeIds;
            m_entity = entity;
            m_components = components;
            m_results = results;
            m_resultsType = resultsType;
            m_primaryEntity = primaryEntity;
            m_primaryComponent = primaryComponent;
        }

        public string loadcase
        {
            get { return m_loadcase; }
        }

        public string entity
        {
            get { return m_entity; }
        }

        public string[] components
        {
            get { return m_components; }
        }

        public int count
        {
            get { return m_nodeIds.Length; }
        }

        public NodalResultsType resultsType
        {
            get { return m_resultsType; }
        }

        /// <summary>
        /// Results are yielded lazily, and each one gets its own dictionary.
        /// </summary>
        public IEnumerable<NodalResults> getAllResults()
        {
            for (int i = 0; i < count; i++)
            {
                Dictionary<string, double> resultPerComponent = createResultPerComponent(i);

                // Continuous results are not tied to an element, so -1 stands in for the element
                // id.
                long elementId = (m_resultsType == NodalResultsType.Continuous) ? -1 : m_elementIds[i];

                yield return new NodalResults(m_loadcase, elementId, m_nodeIds[i], resultPerComponent);
            }
        }

        /// <summary>
        /// For Continuous storage callers must pass -1 as elementId to get a match. The first
        /// matching row wins, and null is returned when nothing matches.
        /// </summary>
        public NodalResults getResultsForNode(long elementId, long nodeId)
        {
            for (int i = 0; i < count; i++)
            {
                long storedElementId = (m_resultsType == NodalResultsType.Continuous) ? -1 : m_elementIds[i];
                if (storedElementId == elementId && m_nodeIds[i] == nodeId)
                {
                    Dictionary<string, double> resultPerComponent = createResultPerComponent(i);
                    return new NodalResults(m_loadcase, storedElementId, m_nodeIds[i], resultPerComponent);
                }
            }

            return null;
        }

        /// <summary>
        /// A new dictionary is built on every call, so callers cannot change the stored array
        /// through it. A duplicate component name makes Add throw ArgumentException.
        /// </summary>
        private Dictionary<string, double> createResultPerComponent(int itemIndex)
        {
            Dictionary<string, double> resultPerComponent = new Dictionary<string, double>();
            for (int j = 0; j < components.Length; j++)
            {
                resultPerComponent.Add(components[j], m_results[itemIndex, j]);
            }
            return resultPerComponent;
        }

        public string getTabularResults()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(entity + " - Loadcase " + m_loadcase);
            if (resultsType == NodalResultsType.Continuous)
            {
                sb.Append(String.Format("{0,-7}", "Node"));
            }
            else
            {
                // Header widths match the row format below, e.g. "Elem" padded to 7, a space, then
                // "Node" padded to 7.
                sb.Append(String.Format("{0,-7} {1,-7}", "Elem", "Node"));
            }
            foreach (string comp in m_components)
            {
                // The leading space mirrors the " " written before each value in the rows.
                sb.Append(String.Format(" {0,-12}", comp));
            }
            sb.Append(Environment.NewLine);

            for (int i = 0; i < m_results.GetLength(0); i++)
            {
                if (resultsType == NodalResultsType.Continuous)
                {
                    sb.Append(String.Format("{0,-7}", m_nodeIds[i]));
                }
                else
                {
                    sb.Append(String.Format("{0,-7} {1,-7}", m_elementIds[i], m_nodeIds[i]));
                }

                for (int j = 0; j < m_results.GetLength(1); j++)
                {
                    sb.Append(" " + Common.formatDouble(m_results[i, j]));
                }

                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }
    }
}
