/*
 * Holds beam/shell slice resultants for one loadcase and presents them either as per-component
 * arrays or as a text table. The storage class keeps a two-dimensional array with one row per
 * location. Its columns are indexed by position in Common.beamShellSliceComponentNames, and column
 * 6 holds the location value. getAllResults yields a single BeamShellSliceResults that pairs the
 * location column with one column array for each requested component. Component names resolve to
 * columns by a case-insensitive match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace pelrora.Results {
    public class BeamShellSliceResults : IResults {
        private string m_loadcase;
        private double[] m_locations;
        private Dictionary<string, double[]> m_locationResultsPerComponent;

        public BeamShellSliceResults(string loadcase, double[] locations, Dictionary<string, double[]> locationResultsPerComponent) {
            this.m_loadcase = loadcase;
            this.m_locations = locations;
            this.m_locationResultsPerComponent = locationResultsPerComponent;
        }

        public string loadcase => this.m_loadcase;
        /// <summary>
        /// Reading elementId on this type always throws, so generic code working through IResults
        /// must not touch it for slice results.
        /// </summary>
        public long elementId => throw new Exception("Beam/shell slice results do not have an element id");
        public double[] locations => this.m_locations;
        public Dictionary<string, double[]> locationResultsPerComponent => this.m_locationResultsPerComponent;
    }

    internal class BeamShellSliceResultsStorage : IResultsStorage<BeamShellSliceResults> {
        private string m_sliceName;
        private string m_loadcase;
        private string[] m_components;
        private string m_primaryComponent;
        /// <summary>
        /// Rows are locations. The column index is a component's position in the shared
        /// component-name list.
        /// </summary>
        private double[,] m_results;

        internal BeamShellSliceResultsStorage(string sliceUtilityName, string loadcase, string[] components, double[,] results, string primaryComponent = null) {
            this.m_sliceName = sliceUtilityName;
            this.m_loadcase = loadcase;
            this.m_components = components;
            this.m_results = results;
            this.m_primaryComponent = primaryComponent;
        }

        public string sliceUtilityName => this.m_sliceName;
        public string loadcase => this.m_loadcase;
        public string[] components => this.m_components;
        public string entity => "Beam/Shell Slice Resultants";
        /// <summary>
        /// Counts rows, that is locations, even though getAllResults yields only one object.
        /// </summary>
        public int count => this.m_results.GetLength(0);

        public IEnumerable<BeamShellSliceResults> getAllResults() {
            // Column 6 supplies the location of each row. For example, a 3-row table gives a
            // 3-element locations array.
            double[] locations = this.getResultsArray(6);
            Dictionary<string, double[]> locationResultsPerComponent = this.createResultsPerComponent();
            yield return new BeamShellSliceResults(this.m_loadcase, locations, locationResultsPerComponent);
        }

        /// <summary>
        /// Adds one entry per requested component, keyed by the name exactly as given. A repeated
        /// name makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, double[]> createResultsPerComponent() {
            Dictionary<string, double[]> results = new Dictionary<string, double[]>();
            foreach (String componentName in this.m_components) {
                int itemIndex = this.getIndexOfComponentName(componentName);
                if (itemIndex < 0) {
                    throw new InvalidOperationException($"Component name {componentName} not found in the results.");
                }
                results.Add(componentName, this.getResultsArray(itemIndex));
            }
            return results;
        }

        /// <summary>
        /// Copies a single column into a new array, so row i becomes element i. The array length
        /// equals the row count, and it is empty when there are no rows.
        /// </summary>
        private double[] getResultsArray(int itemIndex) {
            int numTotalResults = this.m_results.GetLength(0);
            double[] values = new double[numTotalResults];
            for (int i = 0; i < numTotalResults; i++) {
                values[i] = this.m_results[i, itemIndex];
            }
            return values;
        }

        /// <summary>
        /// Returns the first matching position, ignoring case, or -1. That position is used
        /// directly as the column index into m_results.
        /// </summary>
        private int getIndexOfComponentName(String name) {
            for (int i = 0; i < Common.beamShellSliceComponentNames.Length; i++) {
                if (String.Equals(Common.beamShellSliceComponentNames[i], name, StringComparison.InvariantCultureIgnoreCase)) {
                    return i;
                }
            }
            return -1;
        }

        public string getTabularResults() {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"{this.entity} - Loadcase {m_loadcase} - Slice {m_sliceName}");
            // The location column is left-aligned in 7 characters, and each component name is
            // left-aligned in 12 characters after one space.
            sb.Append(string.Format("{0,-7}", "Loc"));
            foreach (String componentName in this.m_components) {
                sb.Append(string.Format(" {0,-12}", componentName));
            }
            sb.Append(Environment.NewLine);
            for (int i = 0; i < this.m_results.GetLength(0); i++) {
                sb.Append(string.Format("{0,-7}", Common.formatDoubleShort(this.m_results[i, 6])));
                // Indexes are resolved again for every row with no -1 check, so an unmatched name
                // makes the array access throw.
                foreach (int componentIndex in this.m_components.Select((String c) => getIndexOfComponentName(c)).ToArray()) {
                    sb.Append(" " + Common.formatDouble(this.m_results[i, componentIndex]));
                }
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }
    }
}
