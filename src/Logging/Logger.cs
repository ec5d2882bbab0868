/*
 * Writes plain-text log lines to a file under the user's application data folder and opens a new
 * file once the current one grows too large. startLogging must be called first, because appends
 * are ignored until logging is on. The shared state is the open LogFile and the on/off flag.
 * Before each append, the code checks the file size on disk. Past the limit, it stops and restarts
 * logging, which creates a new timestamped file with a fresh header.
 */
using BIMExport.Logging;
using Grasshopper;
using Grasshopper.Kernel;
using pelrora.Common;
using pelrora.Logging;
using Rhino;
using System;
using System.Diagnostics;
using System.IO;

namespace pelrora.Logging
{
    /// <summary>
    /// A utility class that logs to a rolling log file in the user's application data folder.
    /// A new file is started once the current one exceeds the maximum size.
    /// </summary>
    internal static class Logger
    {
        /// <summary>
        /// The limit is 10 × 1024 × 1024 = 10,485,760 bytes, and rollover happens only when the
        /// size is strictly larger.
        /// </summary>
        private const long MAX_LOG_FILE_SIZE_B = 10 * 1024 * 1024;
        private const string LOGGING_MAIN_FOLDER = "LORVILOR";
        private const string LOGGING_SECONDARY_FOLDER = "GrasshopperPlugin";

        private static bool m_isLogging = false;
        /// <summary>
        /// The default suffix is the Rhino process id, so two Rhino instances that start logging in
        /// the same second still get different file names.
        /// </summary>
        private static Func<string> m_filenameAppendProvider = () => { return RhinoProcess.getRhinoProcessId().ToString(); };
        private static LogFile m_logFile;

        internal static void startLogging()
        {
            // If a file is already open, it is reused and no second header is written, so calling
            // this twice is harmless.
            if (m_logFile == null)
            {
                m_logFile = new LogFile(getSafeFilename(getLogFilename()));
                m_logFile.appendLine($"Created log file at {DateTime.Now.ToString()}");
                m_logFile.appendLine($"Rhino version {RhinoApp.Version.ToString()}");
                m_logFile.appendLine($"Process {Process.GetCurrentProcess().ProcessName} (PID {Process.GetCurrentProcess().Id})");
                m_logFile.appendLine($"Grasshopper version {Versioning.VersionString} built on {Versioning.BuildDate}");
                m_logFile.appendLine($"Lorvilor_Grasshopper plugin version {new pelroraInfo().Version}");
                m_logFile.appendLine($"Current Grasshopper script: {Instances.ActiveDocument?.FilePath ?? "<None>"}");
                m_logFile.appendLine(String.Empty);
            }

            m_isLogging = true;
        }

        internal static void appendLineWithTimestamp(string content)
        {
            if (m_isLogging)
            {
                checkForRollingLog();
                m_logFile.appendLineWithTimestamp(content);
            }
        }

        internal static void appendLine(string content)
        {
            if (m_isLogging)
            {
                checkForRollingLog();
                m_logFile.appendLine(content);
            }
        }

        /// <summary>
        /// Clearing m_logFile makes the next startLogging create a new file instead of reopening
        /// the old one.
        /// </summary>
        internal static void stopLogging()
        {
            m_logFile?.Dispose();
            m_logFile = null;
            m_isLogging = false;
        }

        private static void checkForRollingLog()
        {
            // The size is read from disk, not from what has been written in memory. The existence
            // check prevents FileInfo from being queried for a file that is not there.
            if (File.Exists(m_logFile.filename) && new FileInfo(m_logFile.filename).Length > MAX_LOG_FILE_SIZE_B)
            {
                stopLogging();
                startLogging();
            }
        }

        private static string getLogFilename()
        {
            ensureLogDirectory();
            string additionalFilenameAppend = m_filenameAppendProvider();
            // The name is the timestamp to the second (day, month, year, hours, minutes, seconds),
            // then an underscore, the provider's text and ".txt".
            return Path.Combine(getLogDirectory(), $"{DateTime.Now.ToString("ddMMyyyyHHmmss")}_{additionalFilenameAppend}.txt");
        }

        private static string getLogDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), LOGGING_MAIN_FOLDER, LOGGING_SECONDARY_FOLDER, "logs");
        }

        private static void ensureLogDirectory()
        {
            string logDirectory = getLogDirectory();
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }
        }

        private static string getSafeFilename(string originalFilename)
        {
            int duplicateCount = 1;
            string testedFilename = originalFilename;
            while (File.Exists(testedFilename))
            {
                // Each try appends to the previous candidate, so "a.txt" becomes "a.txt_1", then
                // "a.txt_1_2".
                testedFilename = string.Format("{0}_{1}", testedFilename, duplicateCount++);
            }

            return testedFilename;
        }

        /// <summary>
        /// The new provider only affects files created after this call, at the next start or
        /// rollover.
        /// </summary>
        internal static void setFilenameAppendProvider(Func<string> filenameAppendProvider)
        {
            m_filenameAppendProvider = filenameAppendProvider;
        }
    }
}
