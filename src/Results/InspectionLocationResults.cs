/*
 * Holds results read at the points of one inspection location for a set of features under one load
 * case. The storage keeps the values in one flat dictionary keyed by a feature and component pair.
 * It rebuilds a per-component dictionary for a feature each time results are requested, then wraps
 * it in a results object. getTabularResults builds those per-feature dictionaries again to write a
 * fixed-width text table, with one row per feature and location point.
 * InspectionLocationResultsKey makes the pair usable as a dictionary key through value equality on
 * both parts.
 */
using pelrora.DataModels;
using System;
using System.Collections.Generic;
using System.Text;

namespace pelrora.Results
{
    /// <summary>
    /// Results of one feature, mapping each component name to its array of values, one value per
    /// location point.
    /// </summary>
    public class InspectionLocationResults : IResults
    {
        string m_loadcase;
        FeatureKey m_feature;
        Dictionary<string, double[]> m_resultsPerComponent;

        public InspectionLocationResults(string loadcase, FeatureKey feature, Dictionary<string, double[]> resultsPerComponent)
        {
            m_loadcase = loadcase;
            m_feature = feature;
            m_resultsPerComponent = resultsPerComponent;
        }

        public string loadcase
        {
            get { return m_loadcase; }
        }

        /// <summary>
        /// Part of IResults but meaningless for features, so reading it always throws.
        /// </summary>
        public Int64 elementId
        {
            get { throw new Exception("Inspection location results do not have an element id"); }
        }

        public FeatureKey feature
        {
            get { return m_feature; }
        }
        public Dictionary<string, double[]> resultsPerComponent
        {
            get { return m_resultsPerComponent; }
        }
    }

    /// <summary>
    /// Nothing is cached: each request builds a new dictionary, though its double arrays are the
    /// same instances held in m_results.
    /// </summary>
    class InspectionLocationResultsStorage : IResultsStorage<InspectionLocationResults>
    {
        string m_loadcase;
        FeatureKey[] m_features;
        string m_entity;
        string[] m_components;
        /// <summary>
        /// Each array is read at index j for every location point j below
        /// m_inspectionLocation.locationCount.
        /// </summary>
        Dictionary<InspectionLocationResultsKey, double[]> m_results;
        GHInspectionLocation m_inspectionLocation;
        string m_primaryEntity;
        string m_primaryComponent;

        internal InspectionLocationResultsStorage(string loadcase, GHInspectionLocation inspectionLocation, FeatureKey[] features, string entity, string[] components,
            Dictionary<InspectionLocationResultsKey, double[]> results,
            string primaryEntity = null, string primaryComponent = null)
        {
            m_loadcase = loadcase;
            m_inspectionLocation = inspectionLocation;
            m_features = features;
            m_entity = entity;
            m_components = components;
            m_results = results;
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

        /// <summary>
        /// Counts features, not values.
        /// </summary>
        public int count
        {
            get
            {
                return m_features.Length;
            }
        }

        /// <summary>
        /// Lazy iterator: the dictionaries are built only as the sequence is enumerated, one per
        /// feature in array order.
        /// </summary>
        public IEnumerable<InspectionLocationResults> getAllResults()
        {
            for (int i = 0; i < count; i++)
            {
                Dictionary<string, double[]> resultsPerComponent = createResultsPerComponent(i);
                yield return new InspectionLocationResults(m_loadcase, m_features[i], resultsPerComponent);
            }
        }

        /// <summary>
        /// Linear search using FeatureKey value equality; returns the first match, or null when the
        /// feature is not stored.
        /// </summary>
        public InspectionLocationResults getResultsForFeature(FeatureKey feature)
        {
            for (int i = 0; i < count; i++)
            {
                if (Equals(m_features[i], feature))
                {
                    Dictionary<string, double[]> resultsPerComponent = createResultsPerComponent(i);

                    return new InspectionLocationResults(m_loadcase, m_features[i], resultsPerComponent);
                }
            }
            return null;
        }

        /// <summary>
        /// Fills the dictionary in m_components order. The indexer throws KeyNotFoundException if
        /// any feature and component pair is absent from m_results, and Add throws on a repeated
        /// component name.
        /// </summary>
        private Dictionary<string, double[]> createResultsPerComponent(int itemIndex)
        {
            Dictionary<string, double[]> resultsPerComponent = new Dictionary<string, double[]>();
            for (int i = 0; i < m_components.Length; i++)
            {
                InspectionLocationResultsKey key = new InspectionLocationResultsKey(m_features[itemIndex], m_components[i]);
                resultsPerComponent.Add(m_components[i], m_results[key]);
            }

            return resultsPerComponent;
        }

        public string getTabularResults()
        {
            // Builds the Member label from a type prefix and the id, for example "S12" for surface
            // 12. Any other type code throws, which ends the whole table.
            string featureShortName(FeatureKey feature)
            {
                if (feature.featureTypeCode == (int)Common.GeometryLPITypeCode.Line)
                {
                    return String.Format("L{0}", feature.featureId);
                }
                else if (feature.featureTypeCode == (int)Common.GeometryLPITypeCode.Surface)
                {
                    return String.Format("S{0}", feature.featureId);
                }
                else if (feature.featureTypeCode == (int)Common.GeometryLPITypeCode.Volume)
                {
                    return String.Format("V{0}", feature.featureId);
                }
                else
                {
                    throw new Exception("Unexpected feature type.");
                }
            }


            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(String.Format("{0} - Loadcase {1} - Inspection location {2}", entity, m_loadcase, m_inspectionLocation));
            // Columns are left-aligned: 7 wide for Member, 6 for each coordinate, 12 for each
            // component.
            stringBuilder.Append(String.Format("{0,-7}", "Member"));
            // Parametric locations use u, v, w headings; others use x, y, z.
            if (m_inspectionLocation.isParametric())
            {
                stringBuilder.Append(String.Format(" {0,-6}", "u"));
            }
            else
            {
                stringBuilder.Append(String.Format(" {0,-6}", "x"));
            }
            // Relies on the order of GeometryType values, so a volume target passes both this test
            // and the next, giving three coordinate columns.
            if (m_inspectionLocation.target >= Common.GeometryType.Surface)
            {
                if (m_inspectionLocation.isParametric())
                {
                    stringBuilder.Append(String.Format(" {0,-6}", "v"));
                }
                else
                {
                    stringBuilder.Append(String.Format(" {0,-6}", "y"));
                }
            }
            if (m_inspectionLocation.target >= Common.GeometryType.Volume)
            {
                if (m_inspectionLocation.isParametric())
                {
                    stringBuilder.Append(String.Format(" {0,-6}", "w"));
                }
                else
                {
                    stringBuilder.Append(String.Format(" {0,-6}", "z"));
                }
            }
            foreach (string component in m_components)
            {
                stringBuilder.Append(String.Format(" {0,-12}", component));
            }
            stringBuilder.Append(Environment.NewLine);

            // Each lookup scans the features from the start, so building the table takes time that
            // grows with the square of the feature count.
            for (int i = 0; i < count; i++)
            {
                InspectionLocationResults thisItemResults = getResultsForFeature(m_features[i]);

                // The dictionary is empty only when there are no components; the feature then adds
                // no rows.
                if (thisItemResults.resultsPerComponent.Count != 0)
                {
                    // Row j takes element j from each distances array and from each component's
                    // array.
                    for (int j = 0; j < m_inspectionLocation.locationCount; j++)
                    {
                        // A line target writes only the U column, a surface U and V, and a volume
                        // all three, matching the header.
                        stringBuilder.Append(String.Format("{0,-7}", featureShortName(m_features[i])));
                        if (m_inspectionLocation.target >= Common.GeometryType.Line)
                        {
                            stringBuilder.Append(String.Format(" {0,-6}", Common.formatDoubleShort(m_inspectionLocation.distancesU[j])));
                        }
                        if (m_inspectionLocation.target >= Common.GeometryType.Surface)
                        {
                            stringBuilder.Append(String.Format(" {0,-6}", Common.formatDoubleShort(m_inspectionLocation.distancesV[j])));
                        }
                        if (m_inspectionLocation.target >= Common.GeometryType.Volume)
                        {
                            stringBuilder.Append(String.Format(" {0,-6}", Common.formatDoubleShort(m_inspectionLocation.distancesW[j])));
                        }
                        // Columns follow the dictionary's enumeration order, which
                        // createResultsPerComponent fills in m_components order.
                        foreach (string component in thisItemResults.resultsPerComponent.Keys)
                        {
                            stringBuilder.Append(String.Format(" {0,-12}", Common.formatDouble(thisItemResults.resultsPerComponent[component][j])));
                        }
                        stringBuilder.Append(Environment.NewLine);
                    }
                }

            }
            return stringBuilder.ToString();
        }
    }

    /// <summary>
    /// Composite key that pairs a feature with a component name for the flat results dictionary.
    /// </summary>
    class InspectionLocationResultsKey
    {
        FeatureKey m_feature;
        string m_component;


        internal static InspectionLocationResultsKey fromFeature(dynamic feature, string component)
        {
            return new InspectionLocationResultsKey((int)feature.getID(), (int)feature.getTypeCode(), component);
        }

        public InspectionLocationResultsKey(int featureId, int featureTypeCode, string component)
            : this(new FeatureKey(featureId, featureTypeCode), component)
        {

        }

        public InspectionLocationResultsKey(FeatureKey feature, string component)
        {
            m_feature = feature;
            m_component = component;
        }

        public FeatureKey feature
        {
            get { return m_feature; }
        }
        public string component
        {
            get { return m_component; }
        }

        public override bool Equals(Object obj)
        {
            InspectionLocationResultsKey other = obj as InspectionLocationResultsKey;
            if (other == null)
            {
                return false;
            }
            else
            {
                // The static Equals also holds when both features are null, and otherwise defers
                // to FeatureKey.Equals; the string comparison is ordinal and case-sensitive.
                return Equals(m_feature, other.m_feature) && string.Equals(m_component, other.m_component);
            }
        }

        /// <summary>
        /// Mixes both parts with the same 17/31 scheme as FeatureKey. A null feature or component
        /// throws NullReferenceException here.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 31 + this.m_feature.GetHashCode();
            hash = hash * 31 + this.m_component.GetHashCode();
            return hash;
        }
    }
}
