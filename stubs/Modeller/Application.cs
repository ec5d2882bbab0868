// Stand-in of the LORVILOR Modeller program: the application object, the in-process registry of running instances, and its small helper objects.
using System;
using System.Collections.Generic;
using System.IO;

namespace Modeller
{
    // Host side: the Modeller instances "running" in this process (what BIMExport's ModellerInstanceManager lists).
    public static class Instances
    {
        private static readonly List<Application> m_running = new List<Application>();

        public static IReadOnlyList<Application> running
        {
            get
            {
                lock (m_running)
                {
                    return m_running.ToArray();
                }
            }
        }

        // Starts a Modeller: a fresh application, optionally running a script (.lvb/.elvb) or opening a saved model.
        // As with the real program, a file that fails to run is reported in the instance's text window.
        public static Application start(string fileOrScript = null)
        {
            var app = new Application();
            lock (m_running)
            {
                m_running.Add(app);
            }
            if (!string.IsNullOrEmpty(fileOrScript))
            {
                string ext = Path.GetExtension(fileOrScript).ToLowerInvariant();
                try
                {
                    if (ext == ".lvb" || ext == ".elvb")
                    {
                        app.runScript(fileOrScript);
                    }
                    else
                    {
                        app.open(fileOrScript);
                    }
                }
                catch (Exception e)
                {
                    app.report("error", e.Message);
                }
            }
            return app;
        }

        public static void close(Application app)
        {
            lock (m_running)
            {
                m_running.Remove(app);
            }
        }

        public static void closeAll()
        {
            lock (m_running)
            {
                m_running.Clear();
            }
        }
    }

    // The Modeller application ("modeller" in the plug-in).
    public class Application : LateBound
    {
        private readonly Database m_db;
        private readonly View m_view = new View();
        private readonly TextWindow m_textWin = new TextWindow();
        private readonly Assignment m_assignment = new Assignment();
        private int m_suppression;

        public Application()
        {
            m_db = new Database(this);
        }

        // Host-side view of the instance.
        public int versionMajor => 22;
        public int versionMinor => 0;
        public bool hasInitialized => true;
        public string modelFilename => m_db.filename ?? "";
        public string modelTitle => string.IsNullOrEmpty(m_db.filename) ? "" : Path.GetFileNameWithoutExtension(m_db.filename);
        public Database database => m_db;
        public IReadOnlyList<string> textLines => m_textWin.lines;
        public bool uiEnabled { get; private set; } = true;
        public string commandBatch { get; internal set; }

        internal void report(string kind, string text)
        {
            lock (m_textWin.lines)
            {
                m_textWin.lines.Add(kind + ": " + text);
            }
        }

        public void runScript(string path)
        {
            ScriptReader.run(m_db, path);
        }

        public void open(string path)
        {
            m_db.clear();
            ScriptReader.run(m_db, path);
            m_db.filename = path;
        }

        // COM members
        private Database db() => m_db;
        private View view() => m_view;
        private TextWindow textWin => m_textWin;
        private Assignment assignment => m_assignment;
        private ObjectSet newObjectSet() => new ObjectSet(m_db);
        private ResultsContext newResultsContext(object parent) => new ResultsContext();
        private void fileOpen(string path) => runScript(path);
        private void openProject(string path, bool readOnly) => open(path);
        private void beginCommandBatch(object db, string name, string kind) => commandBatch = name;
        private int getMessageSuppression() => m_suppression;
        private void suppressMessages(int level) => m_suppression = level;
        private void enableTrees(bool on) { }
        private void enableUI(bool on) => uiEnabled = on;
        private void setVisible(bool on) => uiEnabled = on;
        private void setManualRefresh(bool on) { }

        private void addLOF(ObjectSet set)
        {
            var todo = new Queue<Feature>(set.features());
            while (todo.Count > 0)
            {
                foreach (Feature low in todo.Dequeue().lowerOrderFeatures())
                {
                    set.addFeature(low);
                    todo.Enqueue(low);
                }
            }
        }

        private void Delete(ObjectSet set, string kind, string which)
        {
            foreach (Feature f in set.features())
            {
                if (string.Equals(f.kind, kind, StringComparison.OrdinalIgnoreCase))
                {
                    m_db.deleteFeature(f);
                }
            }
        }
    }

    public class View : LateBound
    {
        private readonly AttributesLayer m_layer = new AttributesLayer();
        private bool existsAttributesLayer() => true;
        private AttributesLayer attributes() => m_layer;
    }

    public class AttributesLayer : LateBound
    {
        internal readonly HashSet<string> visualised = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal bool visible = true;
        private void setVisible(bool on) => visible = on;
        private void visualiseAll(string kind) => visualised.Add(kind);
        private void visualiseNone(string kind) => visualised.Remove(kind);
    }

    public class TextWindow : LateBound
    {
        internal readonly List<string> lines = new List<string>();

        private void writeLine(string text, string kind)
        {
            lock (lines)
            {
                lines.Add(kind + ": " + text);
            }
        }
    }

    public class Assignment : LateBound
    {
        internal string deassignMatch = "";
        private void setAllDefaults() => deassignMatch = "";
        private void setDeassignMatch(string match) => deassignMatch = match;
    }

    // A set of objects chosen by type and name (groups) or directly (features).
    public class ObjectSet : LateBound
    {
        private readonly Database m_db;
        private readonly List<object> m_items = new List<object>();

        internal ObjectSet(Database db)
        {
            m_db = db;
        }

        internal void addFeature(Feature f)
        {
            if (!m_items.Contains(f))
            {
                m_items.Add(f);
            }
        }

        internal List<object> items => m_items;

        // Features in the set: direct ones and those of its groups.
        internal List<Feature> features()
        {
            var result = new List<Feature>();
            foreach (object item in m_items)
            {
                IEnumerable<Feature> fs = item is Group g ? g.members : new[] { (Feature)item };
                foreach (Feature f in fs)
                {
                    if (!result.Contains(f))
                    {
                        result.Add(f);
                    }
                }
            }
            return result;
        }

        private void add(string type, string name)
        {
            object o = m_db.findObject(type, name);
            if (!m_items.Contains(o))
            {
                m_items.Add(o);
            }
        }
    }
}
