/*
 * Reads the eigenvalue results of one loadcase through a dynamically typed modeller and packs them
 * into an EigenvalueResults object. The loadcase must exist, have eigenvalue control and have
 * result loadcases; if any check fails, a warning is recorded and null is returned. The result
 * loadcases are sorted by eigenvalue ID, and each mode's scalar and X/Y/Z values are gathered into
 * parallel lists.
 */
using System.Collections.Generic;
using System.Linq;
using BIMExport.Logging;

namespace pelrora.Results
{
    class EigenvalueResultsExtractor : ResultsExtractor<EigenvalueResults>
    {
        /// <summary>
        /// The cast to object is needed because C# rejects a dynamically dispatched call in a
        /// constructor initializer.
        /// </summary>
        public EigenvalueResultsExtractor(dynamic modeller, string loadcase) : base((object)modeller, loadcase) { }

        protected override EigenvalueResults getResultsInternal()
        {
            var database = modeller.db();
            if (!database.existsLoadset(loadcase))
            {
                addMessage(MessageSeverity.Warning, $"Loadcase {loadcase} does not exist in the model.");
                return null;
            }

            var loadset = database.getLoadset(loadcase);
            if (!loadset.hasEigenvalueControl())
            {
                addMessage(MessageSeverity.Warning, $"Loadcase {loadcase} does not have eigenvalue controls.");
                return null;
            }

            object[] results = loadset.getResultsLoadcases();
            if (!results.Any())
            {
                addMessage(MessageSeverity.Warning, $"Loadcase {loadcase} does not have eigenvalue results; it is either not solved or results are not loaded.");
                return null;
            }

            // Sorting makes list index i refer to the i-th mode by eigenvalue ID, whatever order
            // the loadset returns.
            object[] orderedResults = results.OrderBy(l => ((dynamic)l).getEigenValueID()).ToArray();

            int modes = orderedResults.Length;
            List<double> eigenvalues = new List<double>();
            List<double> naturalFrequencies = new List<double>();
            List<List<double>> participationFactors = new List<List<double>>();
            List<List<double>> massParticipationFactors = new List<List<double>>();
            List<List<double>> sumMassParticipationFactors = new List<List<double>>();

            // Each inner list holds X, Y, Z in that order. For example, three result loadcases
            // give modes = 3 and three outer entries of three values each.
            foreach (dynamic l in orderedResults)
            {
                // getValue returns dynamic, so the conversion to double is bound at runtime.
                eigenvalues.Add(l.getValue("EIGVL"));
                naturalFrequencies.Add(l.getValue("NATFRQ"));

                List<double> modeParticipationFactors = new List<double>();
                modeParticipationFactors.Add(l.getValue("PRTFCX"));
                modeParticipationFactors.Add(l.getValue("PRTFCY"));
                modeParticipationFactors.Add(l.getValue("PRTFCZ"));

                participationFactors.Add(modeParticipationFactors);

                List<double> modeMassParticipationFactors = new List<double>();
                modeMassParticipationFactors.Add(l.getValue("PMASSX"));
                modeMassParticipationFactors.Add(l.getValue("PMASSY"));
                modeMassParticipationFactors.Add(l.getValue("PMASSZ"));

                massParticipationFactors.Add(modeMassParticipationFactors);

                List<double> modeSumMassParticipationFactors = new List<double>();
                modeSumMassParticipationFactors.Add(l.getValue("SUMPMX"));
                modeSumMassParticipationFactors.Add(l.getValue("SUMPMY"));
                modeSumMassParticipationFactors.Add(l.getValue("SUMPMZ"));

                sumMassParticipationFactors.Add(modeSumMassParticipationFactors);
            }

            // All six lists have exactly modes entries, one for each sorted result loadcase.
            return new EigenvalueResults(modes, eigenvalues, naturalFrequencies, participationFactors, massParticipationFactors, sumMassParticipationFactors);
        }
    }
}
