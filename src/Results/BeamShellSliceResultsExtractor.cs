/*
 * Reads Beam/Shell slice resultants for one loadcase from a modeller over COM and wraps them in a
 * storage object. getResultsInternal checks the loadcase and drops unsupported component names. It
 * then turns on scripted results and adds the named slice utility to a results context's shown
 * set. After setting the active loadset, it reads every result into a grid of doubles. Scripted
 * results are switched off in a finally block, and a missing utility, a failed loadset step or
 * unreadable results make it return null.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using BIMExport.Logging;

namespace pelrora.Results
{
    class BeamShellSliceResultsExtractor : ResultsExtractor<BeamShellSliceResultsStorage>
    {
        string m_sliceUtilityName;
        string[] m_components;
        /// <summary>
        /// When this is null or empty, null is passed as the other element types to
        /// setActiveLoadset, so only the slice utility's own results are shown.
        /// </summary>
        string m_primaryComponent;

        public BeamShellSliceResultsExtractor(dynamic modeller, string sliceUtilityName, string loadcase, string[] components, string primaryComponent = null)
            : base((object)modeller, loadcase)
        {
            m_sliceUtilityName = sliceUtilityName;
            m_components = components;
            m_primaryComponent = primaryComponent;
        }

        protected override BeamShellSliceResultsStorage getResultsInternal()
        {
            // Utility for converting arrays of objects to double arrays.
            double[,] objectToDoubleArray(object[,] arr)
            {
                double[,] doubleArr = new double[arr.GetLength(0), arr.GetLength(1)];

                for (int ind1 = 0; ind1 < arr.GetLength(0); ind1++)
                {
                    for (int ind2 = 0; ind2 < arr.GetLength(1); ind2++)
                    {
                        doubleArr[ind1, ind2] = Convert.ToDouble(arr[ind1, ind2]);
                    }
                }

                return doubleArr;
            }

            // Objects needed by the Beam/Shell slice resultants utility.
            dynamic db = modeller.db;

            if (!verifyLoadcase())
            {
                return null;
            }

            // Check that all the requested components are supported by the Beam/Shell slices resultants utility.
            m_components = keepValidComponentNames(m_components);

            // This is called before the try, so the finally below stops scripted results on every
            // later exit, including the early null returns.
            db.startUsingScriptedResults();

            try
            {
                // The using blocks dispose the set and the context before the finally runs.
                using (DisposableCom resultsContext = new DisposableCom(modeller.newResultsContext(null)))
                using (DisposableCom resultsSet = new DisposableCom(resultsContext.comObject.getShowResultsSet()))
                {
                    // Access the slice utility in scripted results.
                    dynamic sliceUtility = null;

                    try
                    {
                        // A failed lookup and a failed add both land in the same catch and report
                        // the utility as not found.
                        sliceUtility = db.getObject("Beam/Shell Slicing", m_sliceUtilityName);
                        resultsSet.comObject.add(sliceUtility);
                    }
                    catch
                    {
                        addMessage(MessageSeverity.Error, $"Beam/Shell slice resultants utility {m_sliceUtilityName} was not found in the model.");
                        return null;
                    }

                    // Choose whether to show beam and shell resultants too depending on whether a primary component is provided.
                    string otherElementTypes = "Beam/Shell Slice Resultants";
                    if (string.IsNullOrEmpty(m_primaryComponent))
                    {
                        otherElementTypes = null;
                    }

                    if (!setActiveLoadset(resultsContext.comObject, otherElementTypes, m_primaryComponent))
                    {
                        return null;
                    }

                    double[,] resultantValues = null;
                    try
                    {
                        // A failing call or a result that is not an object[,] both reach the catch
                        // below.
                        resultantValues = objectToDoubleArray((object[,])sliceUtility.getAllResults("abs", resultsContext.comObject, new DispatchWrapper(null)));
                    }
                    catch
                    {
                        addMessage(MessageSeverity.Error, $"Beam/Shell slice resultants utility {m_sliceUtilityName} does not have results for this configuration.");
                        return null;
                    }

                    return new BeamShellSliceResultsStorage(m_sliceUtilityName, resultsContext.comObject.getActiveLoadset().getIDAndNameAndDescription(), m_components, resultantValues, m_primaryComponent);
                }
            }
            finally
            {
                db.stopUsingScriptedResults();
            }
        }

        string[] keepValidComponentNames(string[] components)
        {
            var validComponents = new System.Collections.Generic.List<string>();
            for (int ind = 0; ind < components.Length; ind++)
            {
                // Matching ignores case, so a name that differs from a listed one only in case is
                // kept in its requested casing.
                if (!Common.beamShellSliceComponentNames.Contains(components[ind], StringComparer.InvariantCultureIgnoreCase))
                {
                    addMessage(MessageSeverity.Error, "Component " + components[ind] + " is not a valid Beam/Shell Slice Resultants component.");
                }
                else
                {
                    validComponents.Add(components[ind]);
                }
            }
            return validComponents.ToArray();
        }
    }
}
