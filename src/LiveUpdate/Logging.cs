using System;
using System.IO;

namespace pelrora.LiveUpdate
{
    /// <summary>
    /// Class to handle logging activities
    /// </summary>
    public class Logging : IDisposable
    {
        private const string LOGGING_MAIN_FOLDER = "LORVILOR";
        private const string LOGGING_SECONDARY_FOLDER = "GrasshopperPlugin";
        private FileStream m_fs;
        private StreamWriter m_sw;

        public Logging(Guid id, string filenamePrefix = null)
        {
            string entry_location = getLoggingDirectory();

            // Ensure that folder exists
            if (!Directory.Exists(entry_location))
                Directory.CreateDirectory(entry_location);
        }

        ~Logging()
        {
        }

        /// <summary>
        /// Appends text without timestamp, if required at the end of the line.
        /// Useful if you want this to write as if nothing has happened.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="insertNewLine"></param>
        internal void appendText(string text, bool insertNewLine = true)
        {
            if(null == m_fs)
            {
                throw (new InvalidOperationException("Filestream is not active, possibly file closed already."));
            }

            // Write failures are swallowed, so a logging error never reaches the caller.
            try
            {
                // The line break goes before the text, so each entry leaves its line open and the
                // next append starts a new line.
                if (insertNewLine)
                {
                    // Insert new line
                    m_sw.WriteLine();
                }

                m_sw.Write(text);
            }
            catch { }
        }

        internal void appendLineWithTimestamp(string text)
        {
        }

        private string getLoggingDirectory()
        {
            // This resolves to the per-user application data folder plus
            // LORVILOR\GrasshopperPlugin.
            string dir =
                System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                       LOGGING_MAIN_FOLDER,
                                       LOGGING_SECONDARY_FOLDER);

            return dir;
        }

        private string getLogFilename(Guid id, string filenamePrefix)
        {
            // A null or empty prefix falls back to "model".
            string prefix = String.IsNullOrEmpty(filenamePrefix) ? "model" : filenamePrefix;

            string filename = String.Format("{0}_{1}", prefix, id);

            // The Guid's default format contains no dot, so ChangeExtension appends ".log"; a null
            // prefix gives "model_<guid>.log" inside the logging directory.
            string logFilename =
                System.IO.Path.Combine(getLoggingDirectory(),
                System.IO.Path.ChangeExtension(filename, "log"));

                return logFilename;
        }

        /// <summary>
        /// IDisposable implementation
        /// </summary>
        public void Dispose()
        {
        }


    }
}
