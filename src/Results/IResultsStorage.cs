/*
 * Read access to stored results of type T for one loadcase and entity, either as a sequence or as
 * tabular text.
 */
using System.Collections.Generic;

namespace pelrora.Results
{
    /**
     * Interface to access extracted results
     */
    public interface IResultsStorage<T> where T : IResults
    {
        string loadcase { get; }
        string entity { get; }
        string[] components { get; }

        int count { get; }

        IEnumerable<T> getAllResults();
        string getTabularResults();
    }
}
