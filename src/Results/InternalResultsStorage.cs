using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace pelrora.Results
{
    /// <summary>
    /// This is class which stores all the results that have been extracted from LORVILOR. 
    /// This will have a reference to each element which these results belong to. Hence,
    /// any data manipulation that happened to an element will not matter.
    /// 
    /// This class is immutable. Thread-safe.
    /// After the constructor has been called to create a ResultsStorage object,
    /// then there will not be a public interface that allows the user to
    /// set-up the state of the object. 
    /// </summary>
    internal class InternalResultsStorage : IResultsStorage<InternalResults>
    {
        private string m_loadcase;
        private int[] m_elementIds;
        private string m_entity;
        private string[] m_components;
        private Dictionary<InternalResultsKey, double[]> m_results;
        private InternalResultsType m_resultsType;

        private string m_primaryEntity;
        private string m_primaryComponent;

        /// <param name="loadcase">The loadcase of all the results in this object.</param>
        /// <param name="elementIds">The element Ids that have results in this object.</param>
        /// <param name="entity">The entity of the results belonging to this object.</param>
        /// <param name="components">The components that are available for each of the element Id.</param>
        /// <param name="results">The data structure containing all the results.</param>
        /// <param name="resultsType">Discrete extrapolation or continuous extrapolation.</param>
        /// <param name="primaryEntity">The equivalent entity when results type is set to be continuous.</param>
        /// <param name="primaryComponent">The equivalent component when results type is set to be continuous.</param>
        internal InternalResultsStorage(string loadcase, int[] elementIds, string entity, string[] components, Dictionary<InternalResultsKey, double[]> results, InternalResultsType resultsType,
            string primaryEntity = null, string primaryComponent = null)
        {
            m_loadcase = loadcase;
            m_elementIds = elementIds;
            m_entity = entity;
            m_components = components;
            // The arrays and the dictionary are kept as passed in, not copied.
            m_results = results;
            m_resultsType = resultsType;

            m_primaryEntity = primaryEntity;
            m_primaryComponent = primaryComponent;
        }

        /// <summary>
        /// The loadcase of all the results in this object.
        /// </summary>
        public string loadcase
        {
            get { return m_loadcase; }
        }

        /// <summary>
        /// The entity of the results belonging to this object.
        /// </summary>
        public string entity
        {
            get { return m_entity; }
        }

        /// <summary>
        /// The components that are available for each of the element Id. 
        /// </summary>
        public string[] components 
        {
            get { return m_components; }
        }

        /// <summary>
        /// Number of element Ids that have results assigned to them.
        /// </summary>
        public int count
        {
            get { return m_elementIds.Length; }
        }

        /// <summary>
        /// Discrete extrapolation or continuous extrapolation.
        /// </summary>
        public InternalResultsType resultsType
        {
            get { return m_resultsType; }
        }
        
        /// <summary>
        /// Create a new set of results using the information available in this object.
        /// </summary>
        public IEnumerable<InternalResults> getAllResults()
        {
            // Runs lazily: nothing is built until the caller enumerates, and each enumeration
            // creates new InternalResults objects and dictionaries.
            for (int i = 0; i < count; i++)
            {
                Dictionary<string, double[]> resultsPerComponent = createResultsPerComponent(i);  
                yield return new InternalResults(m_loadcase, m_elementIds[i], resultsPerComponent);
            }
        }

        /// <summary>
        /// Get results from storage for a specific element id and create a new IResults object.
        /// </summary>
        public InternalResults getResultsForElement(long elementId)
        {
            // Linear search where the first matching id wins; null is returned when the id has no
            // results here.
            for (int i = 0; i < count; i++)
            {
                if (m_elementIds[i] == elementId)
                {
                    Dictionary<string, double[]> resultsPerComponent = createResultsPerComponent(i);
                    return new InternalResults(m_loadcase, m_elementIds[i], resultsPerComponent);
                }
            }

            return null;
        }

        private Dictionary<string, double[]> createResultsPerComponent(int itemIndex)
        {
            Dictionary<string, double[]> resultsPerComponent = new Dictionary<string, double[]>();

            for (int j = 0; j < m_components.Length; j++)
            {
                InternalResultsKey resultsKey = new InternalResultsKey(m_elementIds[itemIndex], m_components[j]);
                // The indexer throws KeyNotFoundException if results lacks an (element, component)
                // pair, so every element id needs an entry for every component. A repeated
                // component name makes Add throw.
                resultsPerComponent.Add(m_components[j], m_results[resultsKey]);
            }

            return resultsPerComponent;
        }

        public string getTabularResults()
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.AppendLine(entity + " - Loadcase " + m_loadcase);
            // Left-aligned padded columns: element id 7 wide, integration point 6 wide, then one
            // space and 12 characters per component. For example, id 42 gives "42     ".
            stringBuilder.Append(String.Format("{0,-7} {1,-6}", "Elem", "IntPt"));

            foreach (string comp in m_components)
            {
                stringBuilder.Append(String.Format(" {0,-12}", comp));
            }

            stringBuilder.Append(Environment.NewLine);

            for (int i = 0; i < count; i++)
            {
                // Never null here, since the id comes from m_elementIds. The lookup rescans from
                // the start, so with a repeated id the first match is printed each time.
                InternalResults results = getResultsForElement(m_elementIds[i]);
                // Count is zero only when there are no components, and then the element gets no
                // rows.
                if (results.resultsPerComponent.Count != 0)
                {
                    // The row count comes from the first component's array. Every other component
                    // for this element needs at least that many values, or the indexing below
                    // throws.
                    int intPoList = results.resultsPerComponent.Values.First().Length;

                    for (int j = 0; j < intPoList; j++)
                    {
                        // Integration points are printed 1-based.
                        stringBuilder.Append(String.Format("{0,-7} {1,-6}", m_elementIds[i], j + 1));

                        foreach (string key in results.resultsPerComponent.Keys)
                        {
                            stringBuilder.Append(String.Format(" {0,-12}", Common.formatDouble(results.resultsPerComponent[key][j])));
                        }

                        stringBuilder.Append(Environment.NewLine);
                    }
                }
            }

            return stringBuilder.ToString();
        }
    }

    /// <summary>
    /// A simple class to hold an element id together with a 
    /// component.
    /// </summary>
    internal class InternalResultsKey
    {
        private long m_elementId;
        private string m_component;

        public InternalResultsKey(long elementId, string component)
        {
            m_elementId = elementId;
            m_component = component;
        }

        /// <summary>
        /// Value equality lets a freshly built key find the entry stored under an equal key.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as InternalResultsKey;
            if (other == null) return false;
            return m_elementId == other.m_elementId && String.Equals(m_component, other.m_component);
        }

        public override int GetHashCode()
        {
            int startValue = 17;
            int multiplier = 31;

            int hashCode = startValue;
            hashCode = hashCode * multiplier + m_elementId.GetHashCode();
            // In the default unchecked context the arithmetic wraps on overflow, starting from 17
            // * 31 = 527 plus the id hash. A null component throws here, though Equals accepts it.
            hashCode = hashCode * multiplier + m_component.GetHashCode();

            return hashCode;
        }
    }
}
