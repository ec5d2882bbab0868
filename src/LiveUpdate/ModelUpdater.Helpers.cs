/*
 * Static helpers format tab-aligned text and turn analyses and loadcases into Guid pairs and
 * control statements, taking all their input as arguments. Instance helpers read the updater's
 * model data instead: one builds a symmetric touch graph of point, line and surface members by
 * testing endpoints pairwise for coincidence, the other looks up a member group by Guid.
 */
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using pelrora.Goos;
using System;
using System.Collections.Generic;
using System.Linq;
using Convert = System.Convert;


namespace pelrora.LiveUpdate
{
    public partial class ModelUpdater
    {
        internal static void AddTextToColumn(ref string s, string col)
        {
            // Shorter entries get an extra tab so columns line up, e.g. "Load" (4 chars) gets two
            // tabs and "Combination" (11 chars) gets one.
            if (col.Length < 9)
            {
                s += col + "\t\t";
            }
            else
            {
                s += col + "\t";
            }
        }

        internal static List<(Guid, dynamic)> getGuidAnalysisMapping(dynamic[] _analyses)
        {
            // Analyses without an internal id are dropped rather than failing; the input order is
            // kept for the rest.
            IEnumerable<dynamic> analyses = _analyses.Where(a => a.existsValue(ANALYSIS_INTERNAL_ID));

            List<(Guid, dynamic)> analysisIdNames = new List<(Guid, dynamic)>();

            foreach (dynamic a in analyses)
            {
                // Guid.Parse throws a FormatException if a stored id is not a valid Guid text.
                analysisIdNames.Add((Guid.Parse(Convert.ToString(a.getValue(ANALYSIS_INTERNAL_ID))), a));
            }

            return analysisIdNames;
        }


        internal static String convertLoadcaseToLoadcaseControlStatement(LoadcaseGoo _loadcase, Object _liveLoadset, bool isFirstLoadcaseInAnalysis, string analysis)
        {
            // Only a linear loadcase with no control text yields null; every other loadcase asks
            // the loadcase itself for its statement.
            if (_loadcase.loadcaseType != LoadcaseType.Linear || !string.IsNullOrEmpty(_loadcase.controlLPI))
                return _loadcase.getControlLPI(isFirstLoadcaseInAnalysis, analysis);
            else
                return null;
        }

        /// <summary>
        /// Groups count as equal by groupId alone, so Distinct or a HashSet using this comparer
        /// keeps one group per id.
        /// </summary>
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
        internal static bool isPointOfCurve(LPICurve curve, LPIPoint point)
        {
            return point.coincidesWith(curve.startPoint) || point.coincidesWith(curve.endPoint);
        }

        /// <summary>
        /// Members that touch each other: a point of one (a point member, or an end of a line or of a surface edge) coincides with a point of the other.
        /// </summary>
        private Dictionary<LPIMember, List<LPIMember>> getMemberConnectivity()
        {
            List<(LPIMember member, List<LPIPoint> points)> members = new List<(LPIMember member, List<LPIPoint> points)>();
            members.AddRange(m_lpiModelData.pointMembers.Select(m => ((LPIMember)m, new List<LPIPoint> { m.point })));
            members.AddRange(m_lpiModelData.lineMembers.Select(m => ((LPIMember)m, new List<LPIPoint> { m.curve.startPoint, m.curve.endPoint })));
            // A surface contributes the start and end of every curve it returns, so any edge
            // corner can connect it.
            members.AddRange(m_lpiModelData.surfaceMembers.Select(m => ((LPIMember)m, m.surface.allCurves().SelectMany(c => new[] { c.startPoint, c.endPoint }).ToList())));

            // Every member gets a list up front, so isolated members still appear with an empty
            // list; a member listed twice would make ToDictionary throw.
            Dictionary<LPIMember, List<LPIMember>> connectivity = members.ToDictionary(m => m.member, m => new List<LPIMember>());
            for (int i = 0; i < members.Count; i++)
            {
                // Starting at i + 1 tests each pair once, and adding both directions keeps the
                // graph symmetric.
                for (int j = i + 1; j < members.Count; j++)
                {
                    if (members[i].points.Any(p => members[j].points.Any(q => p.coincidesWith(q))))
                    {
                        connectivity[members[i].member].Add(members[j].member);
                        connectivity[members[j].member].Add(members[i].member);
                    }
                }
            }
            return connectivity;
        }

        private AutomatedMemberGroup getGroupById(Guid groupId)
        {
            // Returns the first match, or the default value when no group has this id.
            return m_rawModelData.getMemberGroups().FirstOrDefault(g => g.groupId.Equals(groupId));
        }
    }
}
