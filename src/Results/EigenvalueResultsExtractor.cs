using System.Collections.Generic;
using System.Linq;
using BIMExport.Logging;

namespace pelrora.Results
{
    class EigenvalueResultsExtractor : ResultsExtractor<EigenvalueResults>
    {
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

            object[] orderedResults = results.OrderBy(l => ((dynamic)l).getEigenValueID()).ToArray();

            int rows = orderedResults.Length;
            List<double> modeNumbers = new List<double>();
            List<double> eigenValue = new List<double>();
            List<List<double>> totalMassFractionX = new List<List<double>>();
            List<List<double>> totalMassFractionY = new List<List<double>>();
            List<List<double>> totalMassFractionZ = new List<List<double>>();

            foreach (dynamic l in orderedResults)
            {
                modeNumbers.Add(l.getValue("EIGVL"));
                eigenValue.Add(l.getValue("NATFRQ"));

                List<double> effectiveMassFractions = new List<double>();
                effectiveMassFractions.Add(l.getValue("PRTFCX"));
                effectiveMassFractions.Add(l.getValue("PRTFCY"));
                effectiveMassFractions.Add(l.getValue("PRTFCZ"));

                totalMassFractionX.Add(effectiveMassFractions);

                List<double> effectiveMassFractionsY = new List<double>();
                effectiveMassFractionsY.Add(l.getValue("PMASSX"));
                effectiveMassFractionsY.Add(l.getValue("PMASSY"));
                effectiveMassFractionsY.Add(l.getValue("PMASSZ"));

                totalMassFractionY.Add(effectiveMassFractionsY);

                List<double> effectiveMassFractionsZ = new List<double>();
                effectiveMassFractionsZ.Add(l.getValue("SUMPMX"));
                effectiveMassFractionsZ.Add(l.getValue("SUMPMY"));
                effectiveMassFractionsZ.Add(l.getValue("SUMPMZ"));

                totalMassFractionZ.Add(effectiveMassFractionsZ);
            }

            return new EigenvalueResults(rows, modeNumbers, eigenValue, totalMassFractionX, totalMassFractionY, totalMassFractionZ);
        }
    }
}
