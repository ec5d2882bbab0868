/*
 * Routes the plugin's log output through one shared Logger, built when the class is first used,
 * under the user's application data folder. startLogging opens it and writes a header about the
 * Rhino process, the Grasshopper and plugin versions and the active script. The append methods and
 * stopLogging pass straight through to that logger.
 */
using BIMExport.Logging;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using pelrora.Common;
using System;
using System.Diagnostics;
using System.IO;

namespace pelrora.Logging
{
    internal static class GhLogger
    {
        #region Variables
        private const string  LOGGING_MAIN_FOLDER = "LORVILOR";
        private const string LOGGING_SECONDARY_FOLDER = "GrasshopperPlugin";

        /// <summary>
        /// getLogFilename is passed as a method group, not called here, so a file name is built
        /// each time the logger invokes it; the directory is fixed once.
        /// </summary>
        static BIMExport.Logging.Logger m_logger = new BIMExport.Logging.Logger(getLogDirectory(), getLogFilename, 10485760L);

        public static BIMExport.Logging.Logger logger
        {
            get
            {
                return m_logger;
            }
        }

        #endregion

        #region Methods
        internal static void startLogging()
        {
            m_logger.startLogging();

            m_logger.appendLine("Created log file at " + DateTime.Now);
            m_logger.appendLine("Rhino version " + Rhino.RhinoApp.Version.ToString());

            m_logger.appendLine(string.Format("Process {0} (PID {1})", Process.GetCurrentProcess().ProcessName, Process.GetCurrentProcess().Id));
            m_logger.appendLine("Grasshopper version " + Versioning.VersionString + " built on " + Versioning.BuildDate);

            m_logger.appendLine("Lorvilor_Grasshopper plugin version " + new pelroraInfo().Version);

            // The null-conditional access and fallback keep the header line valid when no
            // Grasshopper document is open.
            m_logger.appendLine("Current Grasshopper script: " + (Instances.ActiveDocument?.FilePath ?? "<None>"));
            m_logger.appendLine(string.Empty);
        }
        internal static void appendLineWithTimestamp(string content)
        {
            m_logger.appendLineWithTimestamp(content);
        }

        internal static void appendLine(string content)
        {
            m_logger.appendLine(content);
        }

        internal static void stopLogging()
        {
            m_logger.stopLogging();
        }

        private static string getLogFilename()
        {
            // The hh format is the 12-hour clock with no AM/PM marker; the Rhino process id is
            // appended, giving names shaped like ddMMyyyyhhmmss_4120.txt.
            return Path.Combine(getLogDirectory(), DateTime.Now.ToString("ddMMyyyyhhmmss") + "_" + RhinoProcess.getRhinoProcessId() + ".txt");
        }

        private static string getLogDirectory()
        {
            string baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            return Path.Combine(baseFolder, LOGGING_MAIN_FOLDER, LOGGING_SECONDARY_FOLDER, @"logs");
        }
        #endregion
    }
}
