using System;
using System.Collections.Generic;
using System.Linq;
using BIMExport;
using BIMExport.Common;
using BIMExport.Logging;
using pelrora.Common;
using pelrora.Logging;
using pelrora.Properties;

namespace pelrora.Results
{
    /// <summary>
    /// Base class for extracting results from LORVILOR.
    /// </summary>
    internal abstract class ResultsExtractor<T> : IResultsExtractor
    {
        /// <summary>
        /// Instance of the LORVILOR database that holds the results and model data.
        /// </summary>
        private dynamic m_modeller;

        /// <summary>
        /// Whether the extraction was OK.
        /// </summary>
        private bool m_succeeded;

        /// <summary>
        /// Stores a list of messages produced during extraction.
        /// </summary>
        private List<(MessageSeverity, string)> m_messages = new List<(MessageSeverity, string)>();

        /// <summary>
        /// Name of the loadcase/loadset.
        /// </summary>
        private string m_loadcase;

        /// <summary>
        /// Whether to cancel all operations.
        /// </summary>
        private bool m_cancelOperations;

        /// <inheritdoc/>
        public event EventHandler<CurrentOperationChangedEventArgs> CurrentOperationChanged;

        /// <summary>
        /// The loadcase name is stored as given; it is only checked against the model later, when
        /// verifyLoadcase runs.
        /// </summary>
        protected ResultsExtractor(dynamic modeller, string loadcase)
        {
            m_modeller = modeller;
            m_loadcase = loadcase;
        }

        /// <summary>
        /// Instance of the LORVILOR database that holds the results and model data.
        /// </summary>
        protected dynamic modeller => m_modeller;

        /// <summary>
        /// Name of the loadcase this extractor is working on.
        /// </summary>
        public string loadcase => m_loadcase;

        /// <inheritdoc/>
        public bool hasMessages => m_messages.Any();

        /// <summary>
        /// Whether the extraction was OK.
        /// </summary>
        public bool succeeded => m_succeeded;

        /// <summary>
        /// Whether to cancel all operations.
        /// </summary>
        protected bool cancelOperations => m_cancelOperations;
        
        /// <summary>
        /// Retrieve the results from LORVILOR.
        /// </summary>
        /// <returns>The results of the extraction.</returns>
        protected abstract T getResultsInternal();

        /// <summary>
        /// Add a message to the results.
        /// </summary>
        /// <param name="level">Message severity level.</param>
        /// <param name="msg">Message to add.</param>
        protected void addMessage(MessageSeverity level, string msg)
        {
            m_messages.Add((level, msg));
        }

        public T getResults()
        {
            // Clear any earlier cancellation so that a cancel from a previous run does not stop
            // this one straight away.
            m_cancelOperations = false;
            T res = getResultsInternal();
            // Success only means the result differs from default(T), which is null for reference
            // types and zero or false for value types. Error messages added during the run do not
            // change it.
            m_succeeded = !EqualityComparer<T>.Default.Equals(res, default);
            return res;
        }

        /// <summary>
        /// The interface version boxes T to object and returns the same result as the typed call.
        /// </summary>
        object IResultsExtractor.getResults() => getResults();

        /// <summary>
        /// This is lazy and reads the live list. Adding a message before enumeration finishes makes
        /// the List enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerable<(MessageSeverity, string)> getMessages()
        {
            foreach (var msg in m_messages)
            {
                yield return msg;
            }
        }

        /// <summary>
        /// Invoke event that triggers when the operation description should be reported e.g. progress bar.
        /// </summary>
        /// <param name="operationDescription">Operation description.</param>
        protected void reportOperation(string operationDescription)
        {
            var args = new CurrentOperationChangedEventArgs { currentOperation = operationDescription };
            // Having no subscribers is allowed; the event is then skipped.
            CurrentOperationChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Cancel all running processing operations.
        /// </summary>
        public void cancelRunningOperations()
        {
            // This only sets a flag, so work stops only where derived classes check
            // cancelOperations. Each call adds another warning.
            m_cancelOperations = true;
            addMessage(MessageSeverity.warning, Resources.OPERATION_CANCELLED_USER);
        }

        /// <summary>
        /// Verify that a loadcase exists in the database.
        /// </summary>
        /// <returns>If the loadcase is valid.</returns>
        protected bool verifyLoadcase()
        {
            dynamic db = m_modeller.db;
            // Existence is checked first so that getLoadset below is only called for a loadset
            // that exists.
            dynamic loadsetExists = db.existsLoadset(m_loadcase);
            if (!loadsetExists)
            {
                addMessage(MessageSeverity.error, "Loadcase " + m_loadcase + " was not found in the model.");
                return false;
            }

            dynamic lc = db.getLoadset(m_loadcase);

            // Get the full name of the loadcase
            string idAndNameAndDescription = lc.getIDAndNameAndDescription();
            // The name is the text between the first and second ':'. For example, "a: b :c" gives
            // "b" after trimming. A string with no ':' is rejected.
            string[] nameParts = idAndNameAndDescription.Split(':');

            if (nameParts.Length < 2)
            {
                addMessage(MessageSeverity.error, "Unsupported loadcase name in LORVILOR. Please contact support.");
                GhLogger.appendLineWithTimestamp(GetType().Name + $": Loadcase name {idAndNameAndDescription} could not be split at ':'");
                return false;
            }

            string trimmedLoadcaseName = nameParts[1].Trim();

            // If the user input and full name doesn't match, then ask the user for the full loadcase name
            if (!string.Equals(trimmedLoadcaseName, m_loadcase.Trim(), StringComparison.InvariantCultureIgnoreCase))
            {
                var type = (Common.LPILoadsetType)lc.getTypeCode();
                addMessage(MessageSeverity.error, "Ambiguous name " + m_loadcase + " given for " + GlobalHelpers.getDescription(type).ToLower() + ". Please use the full loadcase name as seen in LORVILOR e.g. Envelope 1 (Max).");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check whether current loadset is post-processing loadset.
        /// </summary>
        /// <returns>Validity of check.</returns>
        protected bool isPostProcessingLoadset()
        {
            dynamic db = m_modeller.db;
            dynamic loadset = db.getLoadset(m_loadcase);
            // Type codes above 1 count as post-processing; 0 and 1 do not.
            return loadset.getTypeCode() > 1;
        }

        /// <summary>
        /// Set one of the valid loadsets as active before getting results from it.
        /// </summary>
        /// <param name="context">Analysis context to verify with.</param>
        /// <param name="primaryEntity">Optionally, the primary entity to use.</param>
        /// <param name="primaryComponent">Optionally, the primary component to use.</param>
        /// <returns>True if loadset successfully switched.</returns>
        protected bool setActiveLoadset(dynamic context, string primaryEntity, string primaryComponent)
        {
            var db = m_modeller.db;
            // verifyLoadcase has already added its own error message when this fails.
            if (!verifyLoadcase())
            {
                return false;
            }

            dynamic loadset = db.getLoadset(m_loadcase);
            // Loadsets with associated values need a primary entity and component. If both are
            // empty they default to Displacement/All. If only one is given the call fails with a
            // warning. If both are given they are passed through.
            if (loadset.needsAssociatedValues())
            {
                // If associated values exist then we ask for the reference
                if (string.IsNullOrEmpty(primaryEntity) && string.IsNullOrEmpty(primaryComponent))
                {
                    primaryEntity = "Displacement";
                    primaryComponent = "All";
                }
                else
                {
                    if (string.IsNullOrEmpty(primaryEntity) && !string.IsNullOrEmpty(primaryComponent))
                    {
                        addMessage(MessageSeverity.warning, "Primary component was defined without a primary entity.");
                        return false;
                    }
                    else if (!string.IsNullOrEmpty(primaryEntity) && string.IsNullOrEmpty(primaryComponent))
                    {
                        addMessage(MessageSeverity.warning, "Primary entity was defined without a primary component.");
                        return false;
                    }
                }
                
                // Set associated loadsets
                try
                {
                    // Host exceptions here become a warning and a false return. The
                    // setActiveLoadset call below is not wrapped, so its exceptions reach the
                    // caller.
                    context.setActiveLoadsetAssocVal(primaryEntity, primaryComponent, loadset);
                }
                catch (Exception ex)
                {
                    addMessage(MessageSeverity.warning, ex.Message);
                    return false;
                }
            }
            else
            {
                context.setActiveLoadset(loadset);
            }

            return true;
        }

        /// <summary>
        /// Check whether the entity is valid for the current loadset.
        /// </summary>
        /// <param name="context">Analysis context to verify with.</param>
        /// <param name="entity">Entity to validate.</param>
        /// <returns>Validity of entity.</returns>
        protected bool isValidEntity(dynamic context, string entity)
        {
            // Entity names from the host are converted with Convert.ToString and matched
            // case-insensitively.
            object[] entities = context.getResultsEntityNames();

            if (entities.FirstOrDefault(ent => string.Equals(Convert.ToString(ent), entity, StringComparison.InvariantCultureIgnoreCase)) == null)
            {
                addMessage(MessageSeverity.error, "Entity " + entity + " is not valid for loadcase " + m_loadcase + ".");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get components that are valid for the current loadset and entity.
        /// </summary>
        /// <param name="context">Analysis context to verify with.</param>
        /// <param name="entity">Entity to validate components with.</param>
        /// <param name="components">Components to validate.</param>
        /// <returns>List of valid components.</returns>
        protected string[] getValidComponents(dynamic context, string entity, string[] components)
        {
            // An invalid entity returns null, while no matching components returns an empty array,
            // so callers must handle both.
            if (!isValidEntity(context, entity))
            {
                return null;
            }

            // Cast<string> throws InvalidCastException if the host returns a component name that
            // is not a string.
            IEnumerable<string> validComponents = ((object[])context.getResultsComponentNames(entity)).Cast<string>();
            var validInput = new List<string>();
            foreach (var component in components)
            {
                // Invalid components get one error each and are dropped. The rest keep the
                // caller's spelling, order and any duplicates.
                if (validComponents.Any(comp => string.Equals(comp, component, StringComparison.InvariantCultureIgnoreCase)))
                {
                    validInput.Add(component);
                }
                else
                {
                    addMessage(MessageSeverity.error, "Component " + component + " is not valid for loadcase " + m_loadcase + ".");
                }
            }
            return validInput.ToArray();
        }
    }
}
