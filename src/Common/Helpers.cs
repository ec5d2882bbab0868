using BIMExport.LPIModelObjects;
using BIMExport.Logging;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.HTML;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace pelrora.Common
{
    internal static class Helpers
    {
        /// <summary>
        /// Returns -1 when there is no geometry or no curves. Curve 0 is the outer loop and the
        /// later curves are holes, so an outer area of 100 with holes of 10 and 5 gives 85.
        /// </summary>
        internal static double getSectionArea(LPISection section)
        {
            if (section.sectionGeometry == null)
            {
                return -1;
            }

            Curve[] sectionCurves = SectionPreviewServer.getSectionCurveFor(section);

            if (sectionCurves == null || sectionCurves.Length == 0)
            {
                return -1;
            }

            double area = Rhino.Geometry.AreaMassProperties.Compute(sectionCurves[0]).Area;
            for (int i = 1; i < sectionCurves.Length; i++)
            {
                area -= Rhino.Geometry.AreaMassProperties.Compute(sectionCurves[i]).Area;
            }
            return area;
        }

        internal static string tryGetPluginDirectory()
        {
            // GH should always load this assembly, no matter the operating system, so this should be safe
            var location = Assembly.GetAssembly(typeof(pelroraInfo)).Location;
            // An empty Location, as for an assembly loaded from bytes, falls back to the component
            // server lookup.
            if (!string.IsNullOrEmpty(location))
            {
                return Path.GetDirectoryName(location);
            }
            else
            {
                // Uses a common component GUID to load the plugin - from test while checking 8.8 support for old plugins
                // This may not work if GH becomes dev'd to a newer core version, but is best so far
                location = Grasshopper.Instances.ComponentServer.EmitObjectProxy(new Guid("1942ADFD-E0DE-4FBC-9D8F-C7B602102579")).Location;
                if (!string.IsNullOrEmpty(location))
                {
                    return Path.GetDirectoryName(location);
                }
            }
            // An empty string means neither lookup found a location, so callers must check for it.
            return string.Empty;
        }

        /// <summary>
        /// Returns segments + 1 evenly spaced values, including both ends. For example, 0 to 10
        /// with 4 segments gives 0, 2.5, 5, 7.5, 10. segments must be at least 1.
        /// </summary>
        public static double[] divideInterval(Interval interval, int segments)
        {
            double[] divisions = new double[segments + 1];

            for (int i = 0; i < segments + 1; i++)
            {
                divisions[i] = interval.Min + (interval.Length * i / segments);
            }

            return divisions;
        }

        /// <summary>
        /// Severities without a case fall through to Blank.
        /// </summary>
        public static GH_RuntimeMessageLevel messageSeverityToGHMessageLevel(MessageSeverity severity)
        {
            switch (severity)
            {
                case MessageSeverity.Normal:
                    return GH_RuntimeMessageLevel.Remark;
                case MessageSeverity.warning:
                    return GH_RuntimeMessageLevel.Warning;
                case MessageSeverity.error:
                    return GH_RuntimeMessageLevel.Error;
            }
            return GH_RuntimeMessageLevel.Blank;
        }

        /// <summary>
        /// Output of up to maxChars is returned as is. Longer text is cut to maxChars minus the
        /// marker, then a line break and "..." plus appendedInfoString follow. With a 20-character
        /// info string, 59975 characters are kept. The marker must be shorter than maxChars, or
        /// Substring throws.
        /// </summary>
        public static string getTrimmedComponentTextualOutput(string fullOutput, string appendedInfoString, int maxChars = 60000)
        {
            var trimString = "...\r\n" + appendedInfoString;

            // Trim the string if the output is too big for the component, indicate the output has been trimmed
            var trimTargetChars = maxChars - trimString.Length;

            //return the string as usual if we're under the threshold
            if (fullOutput.Length > maxChars)
            {
                return fullOutput.Substring(0, trimTargetChars) + "\r\n" + trimString;
            }
            else
            {
                return fullOutput;
            }
        }
    }
}
