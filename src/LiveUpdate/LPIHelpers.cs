/*
 * Selects, through late-bound dynamic calls, the database's Loadcase loadsets whose analysis name
 * equals the given analysis name.
 */
using System;
using System.Linq;

namespace pelrora.LiveUpdate
{
    /*
     * Generic LPI helper methods
     */
    static class LPIHelpers
    {

        // helper methods

        internal static dynamic[] getLoadcasesInAnalysis(dynamic db, string analysis)
        {
            // Yields an empty array when no loadcase matches.
            return ((dynamic[])db.getLoadsets("Loadcase"))
                     .Where(x => (bool)String.Equals(x.getAnalysis().getName(), analysis))
                     .ToArray();
        }

    }
}
