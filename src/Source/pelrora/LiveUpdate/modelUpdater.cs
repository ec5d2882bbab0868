using BIMExport.LPIGeometry;
using Grasshopper.Kernel;
using pelrora.Analysis;
using pelrora.Goos;
using pelrora.Params.Analysis;
using pelrora.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using Convert = System.Convert;


namespace pelrora.LiveUpdate
{
    public partial class ModelUpdater
    {
        internal static void AppendColumn(ref string s, string col)
        {
            if (col.Length < 9)
            {
                s += col + "\t\t";
            }
            else
            {
                s += col + "\t";
            }
        }

        internal static List<(Guid, dynamic)> GetAnalysesWithInternalId(dynamic[] _analyses)
        {
            IEnumerable<dynamic> analyses = _analyses.Where(a => a.existsValue(ANALYSIS_INTERNAL_ID));

            List<(Guid, dynamic)> analysisIdNames = new List<(Guid, dynamic)>();

            foreach (dynamic a in analyses)
            {
                analysisIdNames.Add((Guid.Parse(Convert.ToString(a.getValue(ANALYSIS_INTERNAL_ID))), a));
            }

            return analysisIdNames;
        }


        internal static String GetLiveLoadcaseControl(LoadcaseGoo _loadcase, Object _liveLoadset, bool isFirstLoadcaseInAnalysis, string analysis)
        {
            if (_loadcase.loadcaseType == LoadcaseController.LoadcaseType.LIVE)
                return _loadcase.getControlLPI(isFirstLoadcaseInAnalysis, analysis);
            else
                return null;
        }

        private class AutomatedGroupGuidComparer : IEqualityComparer<AutomatedMemberGroup>
        {
            public bool Equals(AutomatedMemberGroup x, AutomatedMemberGroup y)
            {
                return x.groupId.Equals(y.groupId);
            }

            public int GetHashCode(AutomatedMemberGroup obj)
            {
                return obj.groupId.GetHashCode();
            }
        }
        /// <summary>
        /// Check if the  connecting point coincides with start or end of the curve.
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="point"></param>
        /// <returns>true, if the  connecting point coincides at any one of end, else false</returns>
        internal static bool IsConnectedAtCurveEnd(LPICurve curve, LPIPoint point)
        {
            return point.coincidesWith(curve.startPoint) || point.coincidesWith(curve.endPoint);
        }
    }
}
