/*
 * Shared helpers for reading analysis results through late-bound (dynamic) objects.
 * getResultsComponentSets fetches one result component set per requested component name, reusing
 * the last fetched set when it already holds the next name, and wraps each set in a DisposableCom.
 * DisposableCom releases the wrapped object if it is a COM object. The formatting methods turn
 * doubles into short or fixed-width text. EigenvalueResults holds per-mode data that is checked
 * for matching lengths when it is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace pelrora.Results
{
    static class Common
    {
        public static readonly string[] beamShellSliceComponentNames = { "Fx", "Fy", "Fz", "Mx", "My", "Mz" };

        public enum EnvelopeType { Max, Min }
        /// <summary>
        /// Each value's display label is kept in a Description attribute, separate from the member
        /// name.
        /// </summary>
        public enum ResultsLocation
        {
            [Description("Averaged nodal")] AveragedNodal,
            [Description("Element nodal")] ElementNodal,
            [Description("Internal points")] InternalPoints,
            [Description("Gauss points")] GaussPoints,
            [Description("Inspection location")] InspectionLocation,
        }
        public enum GeometryType { Line, Surface, Volume }
        /// <summary>
        /// The codes start at 1, so the default value 0 matches no member.
        /// </summary>
        public enum GeometryLPITypeCode { Point = 1, Line = 2, CombinedLine = 3, Surface = 4, Volume = 5 }
        /// <summary>
        /// The values are set explicitly and skip 10, so casting an incoming 10 gives an unnamed
        /// value.
        /// </summary>
        internal enum LPILoadsetType
        {
            [Description("Loadcase")] Loadcase = 0,
            [Description("Results loadcase")] ResultsLoadcase = 1,
            [Description("Basic combination")] BasicCombination = 2,
            [Description("Envelope")] Envelope = 3,
            [Description("Fatigue")] FatigueLoadcase = 4,
            [Description("IMD")] IMDLoadcase = 5,
            [Description("Smart combination")] SmartCombination = 6,
            [Description("Standard load curve")] StandardLoadCurve = 7,
            [Description("Variation load curve")] VariationLoadCurve = 8,
            [Description("Table load curve")] TableLoadCurve = 9,
            [Description("Target value")] TargetValueLoadcase = 11,
            [Description("Cable tuning")] CableTuningLoadcase = 12,
            [Description("DMI influence results")] DMIInfluenceResultsLoadcase = 13,
            [Description("Target values loadcase")] TargetValuesLoadcase = 14,
            [Description("Non-linear cable tuning")] NonLinearCableTuningLoadcase = 15,
            [Description("RC design results")] RCDesignResultsContainer = 16,
            [Description("Slab design results")] SlabDesignResultsContained = 17,
            [Description("Results container")] ResultsContainer = 18,
        }

        /// <summary>
        /// Returns one entry per component name, in input order. An empty array returns an empty
        /// dictionary without calling db. A repeated name makes Dictionary.Add throw. Several
        /// entries can wrap the same set object, each in its own DisposableCom, so disposing one of
        /// them releases the set for the others too.
        /// </summary>
        public static Dictionary<string, DisposableCom> getResultsComponentSets(dynamic db, string entity, string[] componentNames, string location, dynamic context)
        {
            var output = new Dictionary<string, DisposableCom>();

            dynamic componentSet = null;

            foreach (var componentName in componentNames)
            {
                // The first name always triggers a fetch. After that, only the most recently
                // fetched set is probed, not earlier ones.
                if (componentSet == null)
                {
                    componentSet = db.getResultsComponentSet(entity, componentName, location, context);
                    output.Add(componentName, new DisposableCom(componentSet));
                }
                else if (hasComponent(componentSet, componentName))
                {
                    output.Add(componentName, new DisposableCom(componentSet));
                }
                else
                {
                    componentSet = db.getResultsComponentSet(entity, componentName, location, context);
                    output.Add(componentName, new DisposableCom(componentSet));
                }
            }

            return output;
        }

        /// <summary>
        /// Probes for the component by asking for its number. Any exception from that call,
        /// whatever its cause, is read as the component being absent.
        /// </summary>
        public static bool hasComponent(dynamic componentSet, string componentName)
        {
            try
            {
                componentSet.getComponentNumber(componentName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Aims at six characters. For example, 1234567 gives "1234567" (7 characters), then G6
        /// gives "1.23457E+06", which still contains E, so the result is "1.2E+6".
        /// </summary>
        internal static string formatDoubleShort(double val)
        {
            string str = val.ToString();
            if (str.Length <= 6)
                return str;

            string text;
            // G5 for negative values leaves one character for the minus sign.
            if (val < 0.0)
            {
                text = string.Format("{0:G5}", val);
            }
            else
            {
                text = string.Format("{0:G6}", val);
            }

            if (text.Length > 6)
                return text.Contains("E") ? string.Format("{0:0.#E+0}", val) : text.Substring(0, 6);
            else
                return text;
        }

        /// <summary>
        /// The output is left-aligned in 12 columns. Negative values get one fewer mantissa digit
        /// so the sign keeps the width. For example, 1234.5 gives "1.23450E+003" and -1234.5 gives
        /// "-1.2345E+003".
        /// </summary>
        internal static string formatDouble(double val)
        {
            if (val < 0.0)
            {
                return string.Format("{0,-12:0.0000E+000}", val);
            }
            else
            {
                return string.Format("{0,-12:0.00000E+000}", val);
            }
        }
    }

    /// <summary>
    /// Wraps one object so that callers can release it through using or Dispose.
    /// </summary>
    internal sealed class DisposableCom : IDisposable
    {
        private object m_comObject;
        private bool m_disposed;
        public DisposableCom(object comObject)
        {
            m_comObject = comObject;
        }

        public dynamic comObject
        {
            get { return m_comObject; }
        }

        public void Dispose()
        {
            // Repeated calls do nothing after the first. A null wrapped object makes
            // Marshal.IsComObject throw here.
            if (!m_disposed)
            {
                if (Marshal.IsComObject(m_comObject)) Marshal.FinalReleaseComObject(m_comObject); // the in-process Modeller stand-in is no COM object
                // After disposal, comObject returns null.
                m_comObject = null;
                m_disposed = true;
            }
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Holds modal results, with one list element per mode for every per-mode collection.
    /// </summary>
    internal class EigenvalueResults
    {
        private int m_modes;
        private List<double> m_eigenvalues;
        private List<double> m_naturalFrequencies;
        private List<double> m_naturalPeriods;

        private List<List<double>> m_participationFactors;
        private List<List<double>> m_massParticipationFactors;
        private List<List<double>> m_sumMassParticipationFactors;

        public EigenvalueResults(
            int modes,
            List<double> eigenvalues,
            List<double> naturalFrequencies,
            List<List<double>> participationFactors,
            List<List<double>> massParticipationFactors,
            List<List<double>> sumMassParticipationFactors)
        {
            m_modes = modes;

            // Null lists throw NullReferenceException at these Count checks. The lengths of the
            // inner lists in the nested collections are not checked.
            if (eigenvalues.Count != modes)
            {
                throw new ArgumentException("Number of eigenvalues must match the number of modes.");
            }

            if (naturalFrequencies.Count != modes)
            {
                throw new ArgumentException("Number of natural frequencies must match the number of modes.");
            }

            if (participationFactors.Count != modes)
            {
                throw new ArgumentException("Number of participation factors must match the number of modes.");
            }

            if (massParticipationFactors.Count != modes)
            {
                throw new ArgumentException("Number of mass participation factors must match the number of modes.");
            }

            if (sumMassParticipationFactors.Count != modes)
            {
                throw new ArgumentException("Number of sum mass participation factors must match the number of modes.");
            }

            m_eigenvalues = eigenvalues;
            m_naturalFrequencies = naturalFrequencies;


            // Each period is the reciprocal of its frequency. For example, a frequency of 2 gives
            // 0.5, and a frequency of 0 gives positive infinity rather than an exception.
            m_naturalPeriods = m_naturalFrequencies.Select(f => 1 / f).ToList();


            // The lists are stored as passed, so later changes by the caller show through the
            // properties.
            m_participationFactors = participationFactors;
            m_massParticipationFactors = massParticipationFactors;
            m_sumMassParticipationFactors = sumMassParticipationFactors;
        }

        public int modes { get { return m_modes; } }
        public IEnumerable<double> eigenvalues { get { return m_eigenvalues; } }
        public IEnumerable<double> naturalFrequencies { get { return m_naturalFrequencies; } }
        public IEnumerable<double> naturalPeriods { get { return m_naturalPeriods; } }

        public IEnumerable<IEnumerable<double>> participationFactors { get { return m_participationFactors; } }
        public IEnumerable<IEnumerable<double>> massParticipationFactors { get { return m_massParticipationFactors; } }
        public IEnumerable<IEnumerable<double>> sumMassParticipationFactors { get { return m_sumMassParticipationFactors; } }

    }
}
