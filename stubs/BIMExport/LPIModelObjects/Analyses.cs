// Replacement of LORVILOR's BIMExport library (small working replacement): analyses, loadcases and unit sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BIMExport.LPIModelObjects
{
    public class LPIAnalysis
    {
        internal LPIAnalysis(string name)
        {
            this.name = name;
        }

        public string name { get; }
        public List<LPILoadcase> loadcases { get; } = new List<LPILoadcase>();
        public bool hasGravity { get; private set; }

        // Gravity in every loadcase of the analysis.
        public void addGravity()
        {
            hasGravity = true;
        }
    }

    // A loadcase with optional gravity and its control script lines.
    public class LPILoadcase : LPIValueObject
    {
        public LPILoadcase(string name)
        {
            this.name = name;
        }

        public string name { get; }
        public bool hasGravity { get; private set; }
        public double gravityFactor { get; private set; } = 1.0;
        public List<string> controls { get; private set; } = new List<string>();

        public void addGravity(double factor)
        {
            hasGravity = true;
            gravityFactor = factor;
        }

        // Adds control statements (one a line); empty lines are dropped.
        public void addControls(string lpi)
        {
            if (string.IsNullOrEmpty(lpi))
            {
                return;
            }
            controls.AddRange(lpi.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Select(l => l.Trim()).Where(l => l.Length > 0));
        }

        // The controls as script statements that name this loadcase (CONTROL "loadcase" "line").
        public string getControlLPIForScript()
        {
            return string.Join("\r\n", controls.Select(c => c.StartsWith("CONTROL ", StringComparison.OrdinalIgnoreCase) ? c : "CONTROL \"" + name.Replace("\"", "\"\"") + "\" \"" + c.Replace("\"", "\"\"") + "\""));
        }

        // Control statements of our script format: "<kind> control: key=value, ..." (the number of modes last).
        public static string createDefaultNonlinearControlLPI(bool isFirstLoadcase)
        {
            string start = isFirstLoadcase ? "initial" : "continue from previous loadcase";
            return $"nonlinear control: start={start}, incrementation=automatic, loadFactor=1, maxIncrements=20, maxIterations=12, residualNorm=0.1";
        }

        public static string createDefaultEigenvalueFrequencyControlLPI(string analysis, int modes)
        {
            return $"eigenvalue control: type=frequency, analysis=\"{analysis}\", solver=default, modes={modes}";
        }

        public static string createDefaultEigenvalueBucklingControlLPI(string analysis, int modes)
        {
            return $"eigenvalue control: type=buckling, analysis=\"{analysis}\", solver=default, modes={modes}";
        }

        public override string ToString()
        {
            return name;
        }
    }

    // LORVILOR unit set named "force,length,mass,time,temperature".
    public class LPIUnitSet
    {
        static readonly string[] s_supported = { "N,m,kg,s,C", "kN,m,t,s,C", "N,mm,t,s,C", "kN,mm,kt,s,C", "N,cm,kg,s,C", "kip,ft,kslug,s,F", "kip,in,kslug,s,F" };

        public LPIUnitSet(string name)
        {
            string[] parts = (name ?? "").Split(',').Select(p => p.Trim()).ToArray();
            LORVILORUnitSetName = string.Join(",", parts);
            lengthUnits = parts.Length > 1 ? parts[1] : "";
        }

        public string LORVILORUnitSetName { get; }
        public string lengthUnits { get; }

        public static IEnumerable<string> supportedUnitSets => s_supported;

        public static LPIUnitSet getDefaultMetric()
        {
            return new LPIUnitSet(s_supported[0]);
        }

        public override bool Equals(object obj)
        {
            return obj is LPIUnitSet u && u.LORVILORUnitSetName == LORVILORUnitSetName;
        }

        public override int GetHashCode()
        {
            return LORVILORUnitSetName.GetHashCode();
        }
    }
}
