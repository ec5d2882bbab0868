/*
 * Helpers for components that assign data to geometry. Geometry is reduced to a set of CRCs, which
 * the change check compares with the previous inputs, ignoring order. parseSupportAssignmentTarget
 * chooses between a loadcase and an analysis target and reports problems as runtime messages on
 * the calling component.
 */
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.DataModels;
using pelrora.Goos;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace pelrora.Components
{
    static class Utils
    {
        /// <summary>
        /// Skips null items and collapses duplicates, because the CRCs go into a HashSet. Two
        /// identical curves therefore give one CRC.
        /// </summary>
        internal static HashSet<uint> getGeometryCRCs<T>(IEnumerable<T> geometry) where T : GeometryBase
        {
            return geometry.Where(c => c != null).Select(c => c.DataCRC(0)).ToHashSet();
        }

        /// <summary>
        /// Both assignment targets are None, so only geometry, assignment and loadcase scope are
        /// compared.
        /// </summary>
        internal static bool assignmentInputsWereModified<T>(
            HashSet<uint> lastGeometryCRCs, IEnumerable<T> newGeometry,
            IGH_Goo lastAssignment, IGH_Goo newAssignment,
            LPILoadcaseAssignmentScope lastLoadcase, LPILoadcaseAssignmentScope newLoadcase)
            where T : GeometryBase
        {
            return assignmentInputsWereModified(
                lastGeometryCRCs, newGeometry,
                lastAssignment, newAssignment,
                lastLoadcase, newLoadcase,
                SupportAssignmentTarget.None, SupportAssignmentTarget.None);
        }

        internal static bool assignmentInputsWereModified<T>(
            HashSet<uint> lastGeometryCRCs, IEnumerable<T> newGeometry,
            IGH_Goo lastAssignment, IGH_Goo newAssignment,
            string lastLoadcase, string newLoadcase)
            where T : GeometryBase
        {
            return assignmentInputsWereModified(
                lastGeometryCRCs, newGeometry,
                lastAssignment, newAssignment,
                lastLoadcase, newLoadcase,
                SupportAssignmentTarget.None, SupportAssignmentTarget.None);
        }

        /// <summary>
        /// Returns true as soon as one difference is found. The checks run in this order: CRC
        /// count, assignment, target name, target kind, then set equality. For example, a last set
        /// {a,b} and new geometry [b,a] pass every check, so the result is false. New geometry
        /// [a,a] against a last set {a} is also reported as unchanged.
        /// </summary>
        internal static bool assignmentInputsWereModified<T>(
            HashSet<uint> lastGeometryCRCs, IEnumerable<T> newGeometry,
            IGH_Goo lastAssignment, IGH_Goo newAssignment,
            object lastTargetName, object newTargetName,
            SupportAssignmentTarget lastAssignmentTarget, SupportAssignmentTarget newAssignmentTarget)
            where T : GeometryBase
        {
            var newGeometryList = newGeometry.ToList();

            // Order doesn't matter
            var newCRCs = getGeometryCRCs(newGeometryList);

            // Check if different lengths
            if (lastGeometryCRCs.Count != newCRCs.Count)
            {
                return true;
            }

            // The static Equals treats two nulls as equal and a null against a non-null as
            // different.
            if (!Equals(lastAssignment, newAssignment) ||
                !Equals(lastTargetName, newTargetName))
            {
                return true;
            }

            if(lastAssignmentTarget != newAssignmentTarget)
            {
                return true;
            }

            // Same data, different order
            if (!newCRCs.SetEquals(lastGeometryCRCs))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A loadcase takes precedence over an analysis, and a remark notes that the analysis is
        /// ignored. When neither is defined, the target is None, the name is null and the method
        /// returns true.
        /// </summary>
        internal static bool parseSupportAssignmentTarget(IGH_Component component,
            bool loadcaseDefined, bool analysisDefined,
            IGH_Goo loadcase, string analysis,
            out SupportAssignmentTarget assignmentTarget, out string assignmentTargetName)
        {
            assignmentTarget = SupportAssignmentTarget.None;
            assignmentTargetName = null;
            if (loadcaseDefined)
            {
                if (analysisDefined)
                {
                    component.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                        "Analysis parameter will not be used when loadcase is specified.");
                }

                // Determine target, either loadcase
                assignmentTarget = SupportAssignmentTarget.Loadcase;
                // A loadcase that is neither a LoadcaseGoo nor a GH_String leaves the name null
                // and fails the empty check below.
                if (loadcase is LoadcaseGoo loadcaseGoo)
                {
                    assignmentTargetName = loadcaseGoo?.Value?.name;
                }
                else if (loadcase is GH_String strValue)
                {
                    assignmentTargetName = strValue.Value;
                }

                if (string.IsNullOrWhiteSpace(assignmentTargetName))
                {
                    component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        "Loadcase name cannot be empty.");
                    return false;
                }
            }
            else if (analysisDefined)
            {
                // Keeps only the first line, so "A1\nB" becomes "A1". A name such as "3D" is then
                // rejected for starting with a digit.
                analysis = analysis.Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.None)[0];

                // Check if analysis empty string or starts with a number
                if (string.IsNullOrWhiteSpace(analysis) || char.IsDigit(analysis.First()))
                {
                    component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                         "Analysis name cannot be an empty string or start with a number.");
                    return false;
                }

                assignmentTarget = SupportAssignmentTarget.Analysis;
                assignmentTargetName = analysis;
            }

            return true;
        }
    }
}
