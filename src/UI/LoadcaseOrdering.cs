/*
 * Keeps a 1-based position for each loadcase, keyed by loadcase name, so a new list of loadcases
 * can follow an earlier ordering. getCombinedOrdering puts loadcases already known to a base
 * ordering first, in their base order, then adds unknown ones in input order. Equality and hashing
 * compare names and positions, not object identity.
 */
using pelrora.Goos;
using System.Collections.Generic;
using System.Linq;

namespace pelrora.UI
{
    class LoadcaseOrdering
    {
        /// <summary>
        /// Keys match by Value.name, so two loadcases with the same name share one entry; the
        /// values are positions starting at 1.
        /// </summary>
        Dictionary<LoadcaseGoo, int> m_loadcases = new Dictionary<LoadcaseGoo, int>(new LoadcaseNameComparer());

        internal static LoadcaseOrdering getCombinedOrdering(LoadcaseOrdering baseOrdering, List<LoadcaseGoo> newLoadcases)
        {
            List<LoadcaseGoo> sameLoadcases = new List<LoadcaseGoo>();
            List<LoadcaseGoo> toAdd = new List<LoadcaseGoo>();

            foreach (LoadcaseGoo lc in newLoadcases)
            {
                if (baseOrdering.getLoadcaseIndex(lc) >= 0) { sameLoadcases.Add(lc); }
                else { toAdd.Add(lc); }
            }

            // For example, base A=1,B=2,C=3 and input C,X,A gives same C,A sorted to A,C, then X
            // is appended: A=1,C=2,X=3.
            sameLoadcases = sameLoadcases.OrderBy(lc => baseOrdering.getLoadcaseIndex(lc)).ToList();

            LoadcaseOrdering newLoadcaseOrdering = new LoadcaseOrdering(sameLoadcases);
            newLoadcaseOrdering.appendToEnd(toAdd);
            return newLoadcaseOrdering;
        }

        public LoadcaseOrdering(List<LoadcaseGoo> loadcases)
        {
            for (int i = 0; i < loadcases.Count; i++)
            {
                if (!m_loadcases.ContainsKey(loadcases[i]))
                {
                    // A position is the list index plus one, so a skipped duplicate leaves a gap:
                    // A,A,B gives A=1,B=3.
                    m_loadcases.Add(loadcases[i], i + 1);
                }
            }
        }

        internal IEnumerable<LoadcaseGoo> getOrderedLoadcases()
        {
            return m_loadcases.OrderBy(x => x.Value).Select(x => x.Key);
        }

        internal void appendToEnd(List<LoadcaseGoo> loadcasesToAppend)
        {
            // New loadcases take consecutive positions after the current count; names already
            // present are skipped and use no position.
            int lastIndex = m_loadcases.Count + 1;
            for (int i = 0; i < loadcasesToAppend.Count; i++)
            {
                if (!m_loadcases.ContainsKey(loadcasesToAppend[i]))
                {
                    m_loadcases.Add(loadcasesToAppend[i], lastIndex);
                    lastIndex += 1;
                }
            }
        }

        internal int getLoadcaseIndex(LoadcaseGoo loadcase)
        {
            if (m_loadcases.ContainsKey(loadcase)) { return m_loadcases[loadcase]; }
            // The -1 result marks an absent name, which getCombinedOrdering tests with >= 0.
            return -1;
        }

        internal int count => m_loadcases.Count;

        public override bool Equals(object obj)
        {
            if (!(obj is LoadcaseOrdering other))
            {
                return false;
            }

            // check if they have the same loadcases in the same order
            var thisKeys = this.m_loadcases.Keys.ToHashSet(new LoadcaseNameComparer());
            var otherKeys = other.m_loadcases.Keys.ToHashSet(new LoadcaseNameComparer());

            // Once the name sets match, every key of this ordering is present in the other, so the
            // lookup below always finds it.
            if (!thisKeys.SetEquals(otherKeys))
            {
                return false;
            }

            foreach (var loadcase in this.m_loadcases.Keys)
            {
                if (this.m_loadcases[loadcase] != other.m_loadcases[loadcase])
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            var comparer = new LoadcaseNameComparer();
            foreach (var kvp in this.m_loadcases)
            {
                // Summing one term per entry makes the hash independent of dictionary enumeration
                // order, as Equals is.
                hash += comparer.GetHashCode(kvp.Key) * 31 + kvp.Value.GetHashCode() * 31;
            }
            return hash;
        }

        private class LoadcaseNameComparer : IEqualityComparer<LoadcaseGoo>
        {
            public bool Equals(LoadcaseGoo x, LoadcaseGoo y)
            {
                // Names are compared ordinally and case-sensitively.
                return string.Equals(x.Value.name, y.Value.name);
            }

            public int GetHashCode(LoadcaseGoo obj)
            {
                return obj.Value.name.GetHashCode();
            }
        }
    }
}
