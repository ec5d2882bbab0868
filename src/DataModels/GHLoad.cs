/*
 * Holds a named load made of up to six component values, which ToString labels in the fixed order
 * FX, FY, FZ, MX, MY, MZ. Equality and hashing depend on both the values and the name. deepCopy
 * copies the array into a new one, so the copy does not share the source's array.
 */
using System;
using System.Linq;
using System.Text;
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using BIMExport;

namespace pelrora.DataModels
{
    public class GHLoad : Copyable
    {
        private const int MAX_LOAD_VALUES = 6;
        private double[] m_loadValues;
        private string m_name = "";

        public GHLoad(string name, double[] loadValues)
        {
            // Fewer than six values are accepted; only more than six are rejected, with
            // ArgumentException.
            if (loadValues.Length > MAX_LOAD_VALUES)
                throw new ArgumentException(String.Format("Load values can have {0} values at maximum.", MAX_LOAD_VALUES), "loadValues");
            m_loadValues = loadValues;
            m_name = name;
        }

        private GHLoad(GHLoad other)
        {
            m_loadValues = new double[other.loadValues.Length];
            Array.Copy(other.loadValues, this.m_loadValues, other.loadValues.Length);
            m_name = other.name;
        }

        public double[] loadValues
        {
            get { return m_loadValues; }
        }

        public string name
        {
            get { return m_name; }
        }

        public object deepCopy()
        {
            return new GHLoad(this);
        }

        public override string ToString()
        {
            // Labels are picked by index; for example {0, 0, -10} prints "FX:0 FY:0 FZ:-10 " with
            // a trailing space. The six-value limit keeps i within this label array.
            string[] loadTypeNames = new string[] { "FX", "FY", "FZ", "MX", "MY", "MZ" };
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < m_loadValues.Length; i++)
            {
                sb.Append($"{loadTypeNames[i]}:{m_loadValues[i]} ");
            }
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            var loadGoo = obj as GHLoad;

            if (loadGoo == null) return false;

            // SequenceEqual needs the same length and the same values in the same order, so {1, 0}
            // and {0, 1} are not equal.
            return loadValues.SequenceEqual(loadGoo.loadValues) && String.Equals(name, loadGoo.name);
        }

        public override int GetHashCode()
        {
            int hashcode = 17;

            for(int i = 0; i < m_loadValues.Length; i++)
            {
                // Every value's hash gets the same weight of 31, so reordered values produce the
                // same hash. That is still consistent with Equals, which only requires equal
                // objects to hash equally.
                hashcode += m_loadValues[i].GetHashCode() * 31;
            }

            return hashcode + (m_name?.GetHashCode()??0) * 31;
        }
    }
}
