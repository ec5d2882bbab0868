// Replacement of LORVILOR's BIMExport library (small working replacement): message severities and file logging.
using System;
using System.Globalization;
using System.IO;

namespace BIMExport.Logging
{
    // The plug-in uses two spellings; the lower-case names are aliases.
    public enum MessageSeverity
    {
        Normal = 0,
        Info = Normal,
        Warning = 1,
        warning = Warning,
        Error = 2,
        error = Error
    }

    // One log file, appended to and flushed line by line.
    public class LogFile : IDisposable
    {
        private readonly StreamWriter m_writer;

        public LogFile(string path)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            filename = path;
            m_writer = new StreamWriter(path, true) { AutoFlush = true };
        }

        public string filename { get; }

        public long length => m_writer.BaseStream.Length;

        public void appendLine(string s)
        {
            lock (m_writer)
            {
                m_writer.WriteLine(s);
            }
        }

        public void appendLineWithTimestamp(string s)
        {
            appendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + s);
        }

        public void Dispose()
        {
            m_writer.Dispose();
        }
    }

    // Rolling logger: writes to <directory>/<filenameProvider()>; when the file passes maxBytes a new file
    // "<name>_<n><ext>" is started.
    public class Logger
    {
        private readonly string m_directory;
        private readonly Func<string> m_filenameProvider;
        private readonly long m_maxBytes;
        private readonly object m_lock = new object();
        private LogFile m_file;
        private int m_part;

        public Logger(string directory, Func<string> filenameProvider, long maxBytes)
        {
            m_directory = directory;
            m_filenameProvider = filenameProvider;
            m_maxBytes = maxBytes;
        }

        public void startLogging()
        {
            lock (m_lock)
            {
                if (m_file == null)
                {
                    m_file = new LogFile(Path.Combine(m_directory, m_filenameProvider()));
                }
            }
        }

        public void stopLogging()
        {
            lock (m_lock)
            {
                m_file?.Dispose();
                m_file = null;
            }
        }

        public void appendLine(string s)
        {
            write(s, false);
        }

        public void appendLineWithTimestamp(string s)
        {
            write(s, true);
        }

        private void write(string s, bool timestamp)
        {
            lock (m_lock)
            {
                if (m_file == null)
                {
                    return;
                }
                if (m_file.length >= m_maxBytes)
                {
                    m_file.Dispose();
                    string name = m_filenameProvider();
                    m_part++;
                    m_file = new LogFile(Path.Combine(m_directory, Path.GetFileNameWithoutExtension(name) + "_" + m_part + Path.GetExtension(name)));
                }
                if (timestamp)
                {
                    m_file.appendLineWithTimestamp(s);
                }
                else
                {
                    m_file.appendLine(s);
                }
            }
        }
    }
}
