// Replacement of LORVILOR's BIMExport library (small working replacement): temp files, "installation" (starts the in-process Modeller stand-in), export settings, operation events.
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace BIMExport.Common
{
    public static class TempFileManager
    {
        // <temp>/LORVILOR/<name>.<extension>
        public static string getTempFilename(string name, string extension)
        {
            string dir = Path.Combine(Path.GetTempPath(), "LORVILOR");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name + "." + extension.TrimStart('.'));
        }
    }

    // The LORVILOR "installation" is the Modeller stand-in in this process: starting LORVILOR starts a
    // Modeller.Application (registered in Modeller.Instances) that runs the given script or opens the given file.
    public static class LorvilorInstallation
    {
        public enum LPIScriptingLanguage
        {
            VBSCRIPT
        }

        public static bool existsValidInstalledLORVILORPath()
        {
            return true;
        }

        public static LPIScriptingLanguage getConfiguredScriptingLanguage(int versionMajor, int versionMinor)
        {
            return LPIScriptingLanguage.VBSCRIPT;
        }

        public static void startLorvilorWithFile(string path)
        {
            Modeller.Instances.start(path);
        }

        public static Process tryRunLatestLorvilorM(string[] args)
        {
            return tryRunLatestLorvilorM(string.Join(" ", args));
        }

        // Command line: a (quoted) file, or run="<script>" with options; INTERACT=NO runs the script and closes
        // the Modeller again (batch). The Modeller runs in this process; the returned process is a trivial child
        // that has already finished, so callers that wait on it go on at once.
        public static Process tryRunLatestLorvilorM(string commandLine)
        {
            Match run = Regex.Match(commandLine, "run=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            string file = run.Success ? run.Groups[1].Value : commandLine.Trim().Trim('"');
            Modeller.Application app = Modeller.Instances.start(file);
            if (Regex.IsMatch(commandLine, @"INTERACT\s*=\s*NO", RegexOptions.IgnoreCase))
            {
                Modeller.Instances.close(app);
            }
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var info = new ProcessStartInfo(windows ? "cmd.exe" : "true", windows ? "/c exit 0" : "") { UseShellExecute = false, CreateNoWindow = true };
            return Process.Start(info);
        }
    }

    public class ExportSettings
    {
        public enum ExportMode
        {
            Model = 0,
            Script = 1,
            CreateModel = Model,
            OnlyCreateLVB = Script
        }

        // The unit set and the "create model" choice are already in the model data and the mode.
        public ExportSettings(ExportMode mode, string filepath, string unitSetName, bool createModel)
        {
            this.mode = mode;
            this.filepath = filepath;
        }

        public ExportMode mode { get; }
        public string filepath { get; }
    }

    public class CurrentOperationChangedEventArgs : EventArgs
    {
        public string currentOperation { get; set; }
    }
}
