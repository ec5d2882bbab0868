// Stand-in of the LORVILOR Modeller program: runs a model script (.lvb, or .elvb encoded) into the database.
//
// The format is the one BIMExport's LPIWriter writes (described in full at the top of LPIWriter.cs): one
// statement a line, KEYWORD followed by tokens separated by blanks; "text" is a string ("" inside it is a quote),
// [ a b ] an array, other tokens are numbers or labels. Lines starting with ' are comments; $ENGINE=... is ignored.
// Labels (p1, c2, s3, v4) name the features created by this script. An encoded file starts with a four-byte key
// (the writer's magic number) and every following byte is XOR-ed with key byte (i mod 4).
// Lines with an unknown keyword (user script text) are reported in the text window and skipped; if such a line
// mentions "eigen" it gives the loadcase named on it in quotes, else the last named loadcase, an eigenvalue
// control (modes = the number after "modes=", else the last integer on the line, else 12). A line
// "call db.save()" saves the model.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Modeller
{
    /// <summary>
    /// Reads a script file (decoding it when the extension is .elvb or any of its first four bytes
    /// is below 0x09 or at least 0x80), splits it into lines, tokenizes each non-comment line and
    /// dispatches it on its keyword, with the label map and the last named loadcase carried from
    /// one statement to the next. An exception from a statement is rethrown with the file name and
    /// 1-based line number. dump and valueStatements write the database back as statements of the
    /// same form; features are written from the definition text stored on them, with labels
    /// replaced by f&lt;id&gt;.
    /// </summary>
    internal class ScriptReader
    {
        private readonly Database m_db;
        private readonly Dictionary<string, Feature> m_labels = new Dictionary<string, Feature>(StringComparer.OrdinalIgnoreCase);
        private Loadset m_lastLoadcase;
        private List<object> m_tokens;
        private int m_next;

        private ScriptReader(Database db)
        {
            m_db = db;
        }

        internal static string readText(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            bool encoded = string.Equals(Path.GetExtension(path), ".elvb", StringComparison.OrdinalIgnoreCase)
                || (bytes.Length >= 4 && bytes.Take(4).Any(b => b >= 0x80 || b < 0x09));
            if (!encoded)
            {
                return Encoding.UTF8.GetString(bytes);
            }
            var plain = new byte[bytes.Length - 4];
            for (int i = 0; i < plain.Length; i++)
            {
                plain[i] = (byte)(bytes[i + 4] ^ bytes[i % 4]);
            }
            return Encoding.UTF8.GetString(plain);
        }

        internal static void run(Database db, string path)
        {
            if (!File.Exists(path))
            {
                throw LateBound.error("File " + path + " does not exist");
            }
            var reader = new ScriptReader(db);
            string[] lines = readText(path).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("'") || line.StartsWith("$"))
                {
                    continue;
                }
                try
                {
                    reader.statement(line);
                }
                catch (Exception e)
                {
                    throw LateBound.error($"{Path.GetFileName(path)} line {i + 1}: {e.Message}");
                }
            }
            db.changed();
        }

        internal static List<object> tokens(string line)
        {
            var result = new List<object>();
            var stack = new Stack<List<object>>();
            int i = 0;
            while (i < line.Length)
            {
                char c = line[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '"')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (i < line.Length && (line[i] != '"' || (i + 1 < line.Length && line[i + 1] == '"')))
                    {
                        sb.Append(line[i]);
                        i += line[i] == '"' ? 2 : 1;
                    }
                    i++;
                    result.Add(sb.ToString());
                }
                else if (c == '[')
                {
                    stack.Push(result);
                    result = new List<object>();
                    i++;
                }
                else if (c == ']')
                {
                    object[] array = result.ToArray();
                    result = stack.Pop();
                    result.Add(array);
                    i++;
                }
                else
                {
                    int start = i;
                    while (i < line.Length && !char.IsWhiteSpace(line[i]) && line[i] != '"' && line[i] != '[' && line[i] != ']')
                    {
                        i++;
                    }
                    string word = line.Substring(start, i - start);
                    if (int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
                    {
                        result.Add(n);
                    }
                    else if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                    {
                        result.Add(d);
                    }
                    else
                    {
                        result.Add(new Word(word));
                    }
                }
            }
            return result;
        }

        // A bare token: a keyword or a label.
        internal class Word
        {
            public readonly string text;
            public Word(string text) { this.text = text; }
            public override string ToString() => text;
        }

        private bool more => m_next < m_tokens.Count;
        private object next() => more ? m_tokens[m_next++] : throw new FormatException("missing argument");
        private string text() => Convert.ToString(next(), CultureInfo.InvariantCulture);
        private double number() => Convert.ToDouble(next(), CultureInfo.InvariantCulture);
        private int integer() => Convert.ToInt32(next(), CultureInfo.InvariantCulture);
        private double[] xyz() => new[] { number(), number(), number() };
        private Feature label() => m_labels.TryGetValue(text(), out Feature f) ? f : throw new FormatException("unknown label " + m_tokens[m_next - 1]);
        private bool flag(string word) => m_tokens.Skip(m_next).Any(t => t is Word w && string.Equals(w.text, word, StringComparison.OrdinalIgnoreCase));

        private Dictionary<string, object> options()
        {
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (more)
            {
                string key = text();
                result[key] = next();
            }
            return result;
        }

        private Feature define(string label, Feature f)
        {
            m_labels[label] = f;
            if (f.definition == null)
            {
                f.definition = statementText();
            }
            return f;
        }

        // The current statement with every label replaced by the feature's id label (f<id>), as save() writes it.
        private string statementText()
        {
            string text(object t)
            {
                switch (t)
                {
                    case Word w: return m_labels.TryGetValue(w.text, out Feature f) ? "f" + f.id : w.text;
                    case object[] a: return "[ " + string.Join(" ", a.Select(text)) + " ]";
                    case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                    default: return format(t);
                }
            }
            return string.Join(" ", m_tokens.Select(text));
        }

        private Loadset loadcase(string name)
        {
            m_lastLoadcase = m_db.findLoadset(name) ?? throw new FormatException("loadcase " + name + " does not exist");
            return m_lastLoadcase;
        }

        // Runs one statement; false when the line was skipped.
        private bool statement(string line)
        {
            m_tokens = tokens(line);
            string keyword = m_tokens[0] is Word w ? w.text.ToUpperInvariant() : "";
            m_next = 1;
            switch (keyword)
            {
                case "NEWDB":
                {
                    string file = text();
                    if (flag("CHECK") && File.Exists(file))
                    {
                        throw new IOException("database " + file + " exists already");
                    }
                    m_db.clear();
                    m_db.filename = file;
                    break;
                }
                case "UNITS":
                    m_db.unitSet = text();
                    break;
                case "CATEGORY":
                    m_db.category = text();
                    break;
                case "ANALYSIS":
                {
                    string name = text();
                    Analysis a = m_db.findAnalysis(name);
                    if (a != null && flag("OVERWRITE"))
                    {
                        m_db.loadsets.RemoveAll(l => l.analysis == a);
                    }
                    if (a == null)
                    {
                        m_db.createAnalysis(name);
                    }
                    break;
                }
                case "BASEANALYSIS":
                {
                    Analysis a = m_db.findAnalysis(text()) ?? throw new FormatException("unknown analysis");
                    m_db.analyses.ForEach(x => x.isBase = x == a);
                    break;
                }
                case "AUTOGRAVITY":
                    (m_db.findAnalysis(text()) ?? throw new FormatException("unknown analysis")).autoGravity = true;
                    break;
                case "LOADCASE":
                {
                    string name = text();
                    Analysis a = m_db.findAnalysis(text()) ?? throw new FormatException("unknown analysis");
                    Loadset existing = m_db.findLoadset(name);
                    if (existing != null && flag("OVERWRITE"))
                    {
                        m_db.loadsets.Remove(existing);
                        existing = null;
                    }
                    m_lastLoadcase = existing ?? m_db.createLoadcaseIn(name, a);
                    break;
                }
                case "GRAVITY":
                {
                    Loadset l = loadcase(text());
                    l.gravity = true;
                    l.gravityFactor = number();
                    break;
                }
                case "CONTROL":
                {
                    Loadset l = loadcase(text());
                    string control = text();
                    if (control.StartsWith("CONTROL ", StringComparison.OrdinalIgnoreCase))
                    {
                        return statement(control); // already a control statement (names its own loadcase)
                    }
                    if (!l.controls.Contains(control))
                    {
                        l.controls.Add(control); // setting a control again leaves one
                    }
                    eigen(control, l);
                    break;
                }
                case "POINT":
                {
                    string name = text();
                    double[] p = xyz();
                    Feature f = m_db.features.FirstOrDefault(x => x.kind == "Point" && V.len(V.sub(x.point, p)) < 1e-6)
                        ?? m_db.addFeature(new Feature("Point") { point = p });
                    define(name, f);
                    break;
                }
                case "LINE":
                {
                    string name = text();
                    Feature a = label(), b = label();
                    Feature f = m_db.features.FirstOrDefault(x => x.curve is LineCurve && x.ends.Contains(a) && x.ends.Contains(b) && a != b)
                        ?? m_db.addFeature(new Feature("Line") { ends = new[] { a, b }, curve = new LineCurve(a.point, b.point) });
                    define(name, f);
                    break;
                }
                case "ARC":
                {
                    string name = text();
                    Feature a = label(), b = label();
                    define(name, m_db.addFeature(new Feature("Line") { ends = new[] { a, b }, curve = new ArcCurve(a.point, xyz(), b.point) }));
                    break;
                }
                case "CIRCLE":
                {
                    string name = text();
                    Feature a = label();
                    define(name, m_db.addFeature(new Feature("Line") { ends = new[] { a, a }, curve = new ArcCurve(a.point, xyz(), xyz(), true) }));
                    break;
                }
                case "SPLINE":
                {
                    string name = text();
                    Feature a = label(), b = label();
                    int degree = integer();
                    double[] knots = ((object[])next()).Select(Convert.ToDouble).ToArray();
                    double[][] points = ((object[])next()).Select(Convert.ToDouble).Select((v, i) => (v, i)).GroupBy(x => x.i / 4).Select(g => g.Select(x => x.v).ToArray()).ToArray();
                    define(name, m_db.addFeature(new Feature("Line") { ends = new[] { a, b }, curve = new SplineCurve(degree, knots, points) }));
                    break;
                }
                case "SURFACE":
                    define(text(), m_db.addFeature(new Feature("Surface") { loops = new List<List<Feature>>() }));
                    break;
                case "NURBSSURFACE":
                {
                    string name = text();
                    int du = integer(), dv = integer(), nu = integer(), nv = integer();
                    double[] ku = ((object[])next()).Select(Convert.ToDouble).ToArray();
                    double[] kv = ((object[])next()).Select(Convert.ToDouble).ToArray();
                    double[] values = ((object[])next()).Select(Convert.ToDouble).ToArray();
                    var points = new double[nu, nv][];
                    for (int i = 0; i < nu; i++)
                    {
                        for (int j = 0; j < nv; j++)
                        {
                            points[i, j] = values.Skip((i * nv + j) * 4).Take(4).ToArray();
                        }
                    }
                    define(name, m_db.addFeature(new Feature("Surface") { loops = new List<List<Feature>>(), nurbs = new NurbsSurface(du, dv, ku, kv, points) }));
                    break;
                }
                case "LOOP":
                {
                    Feature s = label();
                    bool outer = string.Equals(text(), "OUTER", StringComparison.OrdinalIgnoreCase);
                    var loop = new List<Feature>();
                    while (more)
                    {
                        loop.Add(label());
                    }
                    s.loops.Insert(outer ? 0 : s.loops.Count, loop);
                    s.definition += "\n" + statementText();
                    m_db.changed();
                    break;
                }
                case "VOLUME":
                {
                    string name = text();
                    var faces = new List<Feature>();
                    while (more)
                    {
                        faces.Add(label());
                    }
                    define(name, m_db.addFeature(new Feature("Volume") { faces = faces }));
                    break;
                }
                case "GROUP":
                {
                    Group g = m_db.getOrCreateGroup(text());
                    while (more)
                    {
                        Feature f = label();
                        if (!g.members.Contains(f))
                        {
                            g.members.Add(f);
                        }
                    }
                    break;
                }
                case "ATTRIBUTE":
                {
                    string type = text(), name = text(), subType = text();
                    Database.checkAttributeType(type);
                    Attribute a = m_db.findAttribute(type, name);
                    if (a == null)
                    {
                        a = new Attribute(m_db, type, name, subType);
                        m_db.attributes.Add(a);
                    }
                    a.subType = subType;
                    a.store.values.Clear();
                    foreach (var kv in options())
                    {
                        a.store.values[kv.Key] = kv.Value;
                    }
                    m_db.changed();
                    break;
                }
                case "ASSIGN":
                {
                    string type = text(), name = text();
                    Attribute a = m_db.findAttribute(type, name) ?? throw new FormatException(type + " attribute " + name + " does not exist");
                    var s = new AttributeAssignment(label());
                    foreach (var kv in options())
                    {
                        string v = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                        switch (kv.Key.ToLowerInvariant())
                        {
                            case "loadcase": s.loadcase = v; break;
                            case "from": s.loadcaseFrom = v; break;
                            case "to": s.loadcaseTo = v; break;
                            case "analysis": s.analysis = v; break;
                            default: s.options[kv.Key] = kv.Value; break;
                        }
                    }
                    a.assignments.Add(s);
                    m_db.changed();
                    break;
                }
                case "SLICING":
                {
                    string name = text();
                    Feature start = label();
                    var path = new List<Feature>();
                    while (more && !(m_tokens[m_next] is object[]))
                    {
                        path.Add(label());
                    }
                    double[] at = ((object[])next()).Select(Convert.ToDouble).ToArray();
                    m_db.slices.RemoveAll(x => string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase));
                    m_db.slices.Add(new SliceUtility(m_db, name, start, path.ToArray(), at));
                    break;
                }
                case "VALUE":
                    setValue(m_db.store, text(), next());
                    break;
                case "GROUPVALUE":
                    setValue(m_db.getOrCreateGroup(text()).store, text(), next());
                    break;
                case "ANALYSISVALUE":
                    setValue((m_db.findAnalysis(text()) ?? throw new FormatException("unknown analysis")).store, text(), next());
                    break;
                default:
                    if (line.Replace(" ", "").Equals("calldb.save()", StringComparison.OrdinalIgnoreCase))
                    {
                        m_db.saveFile();
                        return false;
                    }
                    m_db.app.report("information", "Skipped script line: " + line);
                    eigen(line, m_db.loadsets.FirstOrDefault(l => line.Contains("\"" + l.name + "\"")) ?? m_lastLoadcase);
                    return false;
            }
            return true;
        }

        private static void setValue(ValueStore store, string name, object value)
        {
            store.values[name] = value;
        }

        private static void eigen(string control, Loadset l)
        {
            if (l == null || control.IndexOf("eigen", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return;
            }
            Match modes = Regex.Match(control, @"modes\s*=\s*(\d+)", RegexOptions.IgnoreCase);
            MatchCollection numbers = Regex.Matches(control, @"\d+");
            string count = modes.Success ? modes.Groups[1].Value : numbers.Count > 0 ? numbers[numbers.Count - 1].Value : "12";
            l.eigenModes = int.Parse(count, CultureInfo.InvariantCulture);
        }

        // The whole database as a script (save() writes it, openProject runs it).
        internal static IEnumerable<string> dump(Database db)
        {
            yield return "UNITS " + quote(db.unitSet);
            yield return "CATEGORY " + quote(db.category);
            foreach (Analysis a in db.analyses)
            {
                yield return "ANALYSIS " + quote(a.name);
                if (a.autoGravity)
                {
                    yield return "AUTOGRAVITY " + quote(a.name);
                }
            }
            foreach (Analysis a in db.analyses.Where(x => x.isBase))
            {
                yield return "BASEANALYSIS " + quote(a.name);
            }
            foreach (Loadset l in db.loadsets)
            {
                yield return "LOADCASE " + quote(l.name) + " " + quote(l.analysis.name);
                if (l.gravity)
                {
                    yield return "GRAVITY " + quote(l.name) + " " + format(l.gravityFactor);
                }
                foreach (string c in l.controls)
                {
                    yield return "CONTROL " + quote(l.name) + " " + quote(c);
                }
            }
            foreach (Feature f in db.features)
            {
                yield return f.definition;
            }
            foreach (Group g in db.groups)
            {
                yield return "GROUP " + quote(g.name) + string.Concat(g.members.Select(f => " f" + f.id));
            }
            foreach (Attribute a in db.attributes)
            {
                yield return "ATTRIBUTE " + quote(a.type) + " " + quote(a.name) + " " + quote(a.subType) + options(a.store.values);
                foreach (AttributeAssignment s in a.assignments)
                {
                    var scope = new Dictionary<string, object> { ["loadcase"] = s.loadcase, ["from"] = s.loadcaseFrom, ["to"] = s.loadcaseTo, ["analysis"] = s.analysis };
                    yield return "ASSIGN " + quote(a.type) + " " + quote(a.name) + " f" + s.feature.id + options(scope.Where(x => x.Value != null).Concat(s.options));
                }
            }
            foreach (SliceUtility u in db.slices)
            {
                yield return "SLICING " + quote(u.name) + " f" + u.start.id + string.Concat(u.path.Select(f => " f" + f.id)) + " " + format(u.at.Cast<object>().ToArray());
            }
            foreach (string line in valueStatements(db))
            {
                yield return line;
            }
        }

        private static string options(IEnumerable<KeyValuePair<string, object>> values)
        {
            return string.Concat(values.Select(kv => " " + kv.Key + " " + format(kv.Value)));
        }

        // The stored values as statements (for save()).
        internal static IEnumerable<string> valueStatements(Database db)
        {
            foreach (var kv in db.store.values)
            {
                yield return "VALUE " + quote(kv.Key) + " " + format(kv.Value);
            }
            foreach (Group g in db.groups)
            {
                foreach (var kv in g.store.values)
                {
                    yield return "GROUPVALUE " + quote(g.name) + " " + quote(kv.Key) + " " + format(kv.Value);
                }
            }
            foreach (Analysis a in db.analyses)
            {
                foreach (var kv in a.store.values)
                {
                    yield return "ANALYSISVALUE " + quote(a.name) + " " + quote(kv.Key) + " " + format(kv.Value);
                }
            }
        }

        internal static string quote(string s) => "\"" + (s ?? "").Replace("\"", "\"\"") + "\"";

        internal static string format(object value)
        {
            switch (value)
            {
                case null: return "\"\"";
                case string s: return quote(s);
                case bool b: return b ? "1" : "0";
                case object[] a: return "[ " + string.Join(" ", a.Select(format)) + " ]";
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
