using System.Collections.Generic;

namespace pelrora.Results
{
    /// <summary>
    /// A simple class to hold a set of results belonging to a single PlMesh element
    /// </summary>
    public class InternalResults : IResults
    {
        private string m_loadcase;
        private long m_elementId;
        private Dictionary<string, double[]> m_resultsPerComponent;

        /// <summary>
        /// The dictionary is kept by reference, not copied, so later changes the caller makes to it
        /// or to its arrays show through resultsPerComponent.
        /// </summary>
        public InternalResults(string loadcase, long elementId, Dictionary<string, double[]> resultsPerComponent)
        {
            m_loadcase = loadcase;
            m_elementId = elementId;
            m_resultsPerComponent = resultsPerComponent;
        }

        /// <summary>
        /// The loadcase of the results.
        /// </summary>
        public string loadcase { get { return m_loadcase; } }
        /// <summary>
        /// The id of the element that these results are for.
        /// </summary>

        public long elementId { get { return m_elementId; } }
        /// <summary>
        /// A dictionary of all the results for the element. Key: Component e.g. Fxx. Values: IP values for that Component.
        /// </summary>
        public Dictionary<string, double[]> resultsPerComponent { get { return m_resultsPerComponent; } }
    }
}
