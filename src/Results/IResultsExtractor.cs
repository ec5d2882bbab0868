/*
 * Describes a results extractor whose callers check success, read results, drain severity-tagged
 * messages, and may cancel work while following operation-change events.
 */
using System;
using System.Collections.Generic;

using BIMExport.Logging;
using BIMExport.Common;

namespace pelrora.Results
{
    /**
     * Interface to extract results from a LORVILOR model
     */
    public interface IResultsExtractor
    {
        bool succeeded { get; }
        bool hasMessages { get; }

        /// <summary>
        /// Returns an untyped object, so callers cast to the concrete results type.
        /// </summary>
        object getResults();
        IEnumerable<ValueTuple<MessageSeverity, string>> getMessages();
        void cancelRunningOperations();

        event EventHandler<CurrentOperationChangedEventArgs> CurrentOperationChanged;
    }
}
