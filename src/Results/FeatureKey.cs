/*
 * Identifies a feature by its integer id and type code, with value equality and hashing so that
 * two separately built keys for the same feature compare equal and can act as dictionary keys.
 */
using pelrora.DataModels;
using System;

namespace pelrora.Results
{
    public class FeatureKey
    {
        private int m_featureId;
        private int m_featureTypeCode;

        /// <summary>
        /// The argument is dynamic, so getID and getTypeCode are bound at run time, and their
        /// results are cast to int.
        /// </summary>
        internal static FeatureKey fromFeature(dynamic feature)
        {
            return new FeatureKey((int)feature.getID(), (int)feature.getTypeCode());
        }

        public FeatureKey(int featureId, int featureTypeCode)
        {
            m_featureId = featureId;
            m_featureTypeCode = featureTypeCode;
        }

        public int featureId
        {
            get { return m_featureId; }
        }
        public int featureTypeCode
        {
            get { return m_featureTypeCode; }
        }

        /// <summary>
        /// Keys are equal only when both id and type code match; null or an object of another type
        /// gives false.
        /// </summary>
        public override bool Equals(Object obj)
        {
            FeatureKey other = obj as FeatureKey;
            if (other == null)
            {
                return false;
            }
            else
            {
                return m_featureId == other.m_featureId && m_featureTypeCode == other.m_featureTypeCode;
            }
        }

        /// <summary>
        /// For id 5 and type code 2 this gives (17*31+5)*31+2 = 16494, since an int hashes to its
        /// own value.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 31 + this.m_featureId.GetHashCode();
            hash = hash * 31 + this.m_featureTypeCode.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return String.Format("{0} {1}", (Common.GeometryLPITypeCode)m_featureTypeCode, m_featureId);
        }
    }
}
