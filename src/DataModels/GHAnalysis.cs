/*
 * Describes an analysis: a name, a base flag, a gravity flag and an ordered list of loadcases
 * whose names must be unique. Loadcases enter only through addLoadcase, which throws
 * RestrictedByLPIException on a duplicate name. The public list is a read-only wrapper, so callers
 * cannot add entries around that check. deepCopy goes through the private copy constructor, which
 * rebuilds the list with the same addLoadcase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lpi = BIMExport.LPIModelObjects;
using BIMExport.LPIModelObjects;
using BIMExport;
using BIMExport.LPIData;
using System.Diagnostics.Contracts;
using BIMExport.Common;
using pelrora.Goos;

namespace pelrora.DataModels
{
    public class GHAnalysis : Copyable
    {
        private string m_name;
        private bool m_isBase;
        private bool m_hasGravity;

        private List<LoadcaseGoo> m_loadcases = new List<LoadcaseGoo>();

        public GHAnalysis(string name, bool isBase, bool hasGravity)
        {
            m_name = name;
            m_isBase = isBase;
            m_hasGravity = hasGravity;
        }

        private GHAnalysis(GHAnalysis other)
        {
            m_name = other.name;
            m_isBase = other.m_isBase;
            // The source list already passed the same uniqueness check, so adding its entries
            // again in order keeps that order. The LoadcaseGoo objects added are the same
            // instances as in the source.
            foreach(var lc in other.loadcases)
            {
                addLoadcase(lc);
            }
            m_hasGravity = other.m_hasGravity;
        }

        public string name
        {
            get { return m_name; }
        }

        public bool isBase { get { return m_isBase; } }

        public IReadOnlyList<LoadcaseGoo> loadcases { get { return m_loadcases.AsReadOnly(); } }

        public bool hasGravity { get { return m_hasGravity; } }


        public object deepCopy()
        {
            return new GHAnalysis(this);
        }

        internal void addLoadcase(string name)
        {
            // A loadcase created from a bare name is Linear, and its last two arguments are left
            // null.
            addLoadcase(new LoadcaseGoo(new Lpi.LPILoadcase(name), LoadcaseType.Linear, null, null));
        }

        internal void addLoadcase(LoadcaseGoo loadcase)
        {
            // String.Equals on two strings is ordinal and case-sensitive, so "Dead" and "dead" can
            // both be added, while two null names count as equal.
            if (m_loadcases.Any(lc => String.Equals(lc.Value.name, loadcase.Value.name))) throw new RestrictedByLPIException("A loadcase with the same name " + loadcase.Value.name + " already exists.");
            m_loadcases.Add(loadcase);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(name ?? "");
            foreach (LoadcaseGoo lc in loadcases)
            {
                sb.Append((lc.Value.name ?? "")); 
                // Example: a loadcase named "G" with gravity factor 1.5 prints as "G Gravity:1.5"
                // on its own line, after the analysis name line.
                if(lc.Value.hasGravity) sb.Append($" Gravity:{lc.Value.gravityFactor}");
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }
    }
}
