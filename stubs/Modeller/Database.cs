// Stand-in of the LORVILOR Modeller program: the model database and the objects it holds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Modeller
{
    // Named values as LORVILOR stores them on the database, groups and analyses (arrays come back as object[]).
    public class ValueStore
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal bool exists(string name) => values.ContainsKey(name);

        internal object get(string name)
        {
            if (!values.TryGetValue(name, out object v))
            {
                throw LateBound.error("Value " + name + " does not exist");
            }
            return v;
        }

        internal void create(string name)
        {
            if (values.ContainsKey(name))
            {
                throw LateBound.error("Value " + name + " already exists");
            }
            values[name] = null;
        }

        internal void set(string name, object value)
        {
            if (!values.ContainsKey(name))
            {
                throw LateBound.error("Value " + name + " does not exist");
            }
            values[name] = value is Array a && !(value is object[]) ? a.Cast<object>().ToArray() : value;
        }

        internal void remove(string name) => values.Remove(name);
    }

    public class Database : LateBound
    {
        internal readonly Application app;
        internal readonly ValueStore store = new ValueStore();
        internal readonly List<Feature> features = new List<Feature>();
        internal readonly List<Group> groups = new List<Group>();
        internal readonly List<Attribute> attributes = new List<Attribute>();
        internal readonly List<Analysis> analyses = new List<Analysis>();
        internal readonly List<Loadset> loadsets = new List<Loadset>();
        internal readonly List<SliceUtility> slices = new List<SliceUtility>();
        internal Mesh mesh;
        internal string filename;
        internal string unitSet = "N,m,kg,s,C";
        internal string category = "Structural";
        internal bool meshLocked;
        internal bool usingScriptedResults;
        internal int version;
        private int m_nextFeatureId = 1;
        private int m_nextLoadsetId = 1;

        internal Database(Application app)
        {
            this.app = app;
        }

        // Host-side view for tests.
        public IReadOnlyList<Feature> allFeatures => features;
        public IReadOnlyList<Group> allGroups => groups;
        public IReadOnlyList<Attribute> allAttributes => attributes;
        public IReadOnlyList<Analysis> allAnalyses => analyses;
        public IReadOnlyList<Loadset> allLoadsets => loadsets;
        public Mesh currentMesh => mesh;
        public string unitSetName => unitSet;
        public string analysisCategory => category;
        public string dbFilename => filename;
        public object value(string name) => store.values.TryGetValue(name, out object v) ? v : null;

        internal void clear()
        {
            store.values.Clear();
            features.Clear();
            groups.Clear();
            attributes.Clear();
            analyses.Clear();
            loadsets.Clear();
            slices.Clear();
            mesh = null;
            filename = null;
            changed();
        }

        internal void changed()
        {
            version++;
            if (!meshLocked)
            {
                mesh = null;
            }
        }

        internal Feature addFeature(Feature f)
        {
            f.id = m_nextFeatureId++;
            f.owner = this;
            features.Add(f);
            changed();
            return f;
        }

        internal void deleteFeature(Feature f)
        {
            if (features.Any(o => o != f && o.lowerOrderFeatures().Contains(f)))
            {
                return; // still used by a higher-order feature
            }
            features.Remove(f);
            foreach (Group g in groups)
            {
                g.members.Remove(f);
            }
            foreach (Attribute a in attributes)
            {
                a.assignments.RemoveAll(x => x.feature == f);
            }
            changed();
        }

        internal Group getOrCreateGroup(string name)
        {
            Group g = groups.FirstOrDefault(x => string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase));
            if (g == null)
            {
                g = new Group(this, name);
                groups.Add(g);
            }
            return g;
        }

        internal Analysis findAnalysis(string name) => analyses.FirstOrDefault(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));

        internal Loadset findLoadset(object nameOrId)
        {
            string s = Convert.ToString(nameOrId, CultureInfo.InvariantCulture).Trim();
            return loadsets.FirstOrDefault(l => string.Equals(l.name, s, StringComparison.OrdinalIgnoreCase))
                ?? loadsets.SelectMany(l => l.resultsLoadcases).FirstOrDefault(l => string.Equals(l.name, s, StringComparison.OrdinalIgnoreCase))
                ?? (int.TryParse(s, out int id) ? loadsets.FirstOrDefault(l => l.id == id) : null)
                ?? loadsets.Concat(loadsets.SelectMany(l => l.resultsLoadcases)).FirstOrDefault(l => string.Equals(l.id + ":" + l.name, s, StringComparison.OrdinalIgnoreCase)); // as getIDAndNameAndDescription gives it
        }

        internal Analysis createAnalysis(string name)
        {
            var a = new Analysis(this, name);
            if (!analyses.Any())
            {
                a.isBase = true;
            }
            analyses.Add(a);
            changed();
            return a;
        }

        internal Loadset createLoadcaseIn(string name, Analysis analysis)
        {
            if (findLoadset(name) != null)
            {
                throw error("Loadset " + name + " already exists");
            }
            var l = new Loadset(this, m_nextLoadsetId++, name, 0, analysis);
            loadsets.Add(l);
            changed();
            return l;
        }

        internal int nextLoadsetId() => m_nextLoadsetId++;

        internal Attribute findAttribute(string type, string name)
        {
            return attributes.FirstOrDefault(a => string.Equals(a.type, type, StringComparison.OrdinalIgnoreCase) && string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));
        }

        private static readonly string[] s_attributeTypes =
        {
            "Structural support", "Loading", "Section", "Material", "Line mesh", "Surface mesh", "Volume mesh",
            "Geometric", "Surface geometric", "Point mesh", "Joint", "Joint material", "Inspection location",
            "Activate", "Deactivate", "Local coordinate system", "Tendon profile", "Custom"
        };

        internal static void checkAttributeType(string type)
        {
            if (!s_attributeTypes.Contains(type, StringComparer.OrdinalIgnoreCase))
            {
                throw error("Attribute type '" + type + "' is not recognised");
            }
        }

        internal object findObject(string type, object key)
        {
            string t = type.ToLowerInvariant();
            if (t == "group")
            {
                string name = Convert.ToString(key, CultureInfo.InvariantCulture);
                return groups.FirstOrDefault(g => string.Equals(g.name, name, StringComparison.OrdinalIgnoreCase)) ?? throw error("Group " + name + " does not exist");
            }
            if (t == "beam/shell slicing")
            {
                string name = Convert.ToString(key, CultureInfo.InvariantCulture);
                return slices.FirstOrDefault(s => string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase)) ?? throw error("Utility " + name + " does not exist");
            }
            long id = Convert.ToInt64(key, CultureInfo.InvariantCulture);
            if (t == "node" || t == "element")
            {
                Mesh m = ensureMesh();
                object o = t == "node" ? m.nodes.FirstOrDefault(n => n.id == id) : m.elements.FirstOrDefault(e => e.id == id);
                return o ?? throw error(type + " " + id + " does not exist");
            }
            return features.FirstOrDefault(f => f.id == id && string.Equals(f.kind, type, StringComparison.OrdinalIgnoreCase)) ?? throw error(type + " " + id + " does not exist");
        }

        internal Mesh ensureMesh()
        {
            if (mesh == null)
            {
                mesh = Mesh.build(this);
            }
            return mesh;
        }

        // COM members
        private object[] getAnalyses() => analyses.ToArray();
        private Analysis getAnalysis(string name) => findAnalysis(name) ?? throw error("Analysis " + name + " does not exist");
        private bool existsAnalysis(string name) => findAnalysis(name) != null;

        private Analysis createAnalysisStructural(string name, bool coupled, string kind)
        {
            if (findAnalysis(name) != null)
            {
                throw error("Analysis " + name + " already exists");
            }
            return createAnalysis(name);
        }

        private void deleteAllAnalyses()
        {
            analyses.Clear();
            loadsets.Clear();
            changed();
        }

        private Loadset getLoadset(object name) => findLoadset(name) ?? throw error("Loadset " + name + " does not exist");
        private bool existsLoadset(object name) => findLoadset(name) != null;

        private object[] getLoadsets(string type, string which = "all", string analysis = null)
        {
            return loadsets.Where(l => analysis == null || string.Equals(l.analysis.name, analysis, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        private Loadset createLoadcase(string name, string analysis) => createLoadcaseIn(name, getAnalysis(analysis));

        private void setAutoGravity(bool on, string analysis) => getAnalysis(analysis).autoGravity = on;

        private object[] getObjects(string type)
        {
            string t = type.ToLowerInvariant();
            if (t == "group")
            {
                return groups.ToArray();
            }
            if (t == "all")
            {
                return features.ToArray();
            }
            return features.Where(f => string.Equals(f.kind, type, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        private object getObject(string type, object key) => findObject(type, key);

        private object[] getAttributes(string type)
        {
            checkAttributeType(type);
            return attributes.Where(a => string.Equals(a.type, type, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        private Attribute getAttribute(string type, string name) => findAttribute(type, name) ?? throw error(type + " attribute " + name + " does not exist");

        private bool existsAttribute(string type, string name)
        {
            checkAttributeType(type);
            return findAttribute(type, name) != null;
        }

        private Attribute createInspectionPoint(string name)
        {
            var a = new Attribute(this, "Inspection location", name, "");
            attributes.Add(a);
            return a;
        }

        private void deleteAttribute(Attribute a)
        {
            attributes.Remove(a);
            changed();
        }

        private ComponentSet getResultsComponentSet(string entity, string component, string location, ResultsContext context)
        {
            return new ComponentSet(this, entity, component, location, context);
        }

        private bool existsValue(string name) => store.exists(name);
        private object getValue(string name) => store.get(name);
        private void createValue(string name) => store.create(name);
        private void setValue(string name, object value) => store.set(name, value);
        private void removeValue(string name) => store.remove(name);
        private Units getModelUnits() => new Units(unitSet);
        private string getAnalysisCategory() => category;
        private string getDBFilename => filename ?? "";
        private bool isMeshLocked() => meshLocked;
        private void setMeshLock(bool locked) => meshLocked = locked;
        private void lockAttributeEvaluation() { }
        private void unlockAttributeEvaluation() { }

        private void updateMesh()
        {
            if (!meshLocked)
            {
                mesh = Mesh.build(this);
            }
        }

        // Saves the model as a script of its current state (openProject reads it back).
        private void save() => saveFile();

        internal void saveFile()
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw error("The model has no file name");
            }
            File.WriteAllLines(filename, ScriptReader.dump(this));
        }

        private void openAllResults(bool readOnly)
        {
            foreach (Analysis a in analyses)
            {
                a.resultsOpen = a.solvedVersion >= 0;
            }
        }

        private void closeAllResults()
        {
            foreach (Analysis a in analyses)
            {
                a.resultsOpen = false;
            }
        }

        private void closeCommandBatch() => app.commandBatch = null; // closing when none is open is no error
        private void startUsingScriptedResults() => usingScriptedResults = true;
        private void stopUsingScriptedResults() => usingScriptedResults = false;
    }

    public class Units : LateBound
    {
        private readonly string m_name;
        internal Units(string name) { m_name = name; }
        private string getName() => m_name;
    }

    public class Group : LateBound
    {
        private readonly Database m_db;
        internal readonly ValueStore store = new ValueStore();
        internal readonly List<Feature> members = new List<Feature>();
        public string name { get; }
        public IReadOnlyList<Feature> features => members;
        public object value(string key) => store.values.TryGetValue(key, out object v) ? v : null;

        internal Group(Database db, string name)
        {
            m_db = db;
            this.name = name;
        }

        private string getName() => name;
        private bool existsValue(string key) => store.exists(key);
        private object getValue(string key) => store.get(key);
        private void createValue(string key) => store.create(key);
        private void setValue(string key, object value) => store.set(key, value);
        private void ungroup() => m_db.groups.Remove(this);
        private int count(string which) => members.Count;
        private object[] getObjects(string which) => members.ToArray();
    }

    // A geometry feature: Point (1), Line (2), Surface (4) or Volume (5).
    public class Feature : LateBound
    {
        internal int id;
        public string kind { get; }
        public int typeCode => kind == "Point" ? 1 : kind == "Line" ? 2 : kind == "Surface" ? 4 : 5;
        public int featureId => id;
        public double[] point;                 // Point
        public Curve curve;                    // Line
        public Feature[] ends;                 // Line: start and end point features
        public List<List<Feature>> loops;      // Surface: outer loop first, then holes (line features)
        public NurbsSurface nurbs;             // Surface given as NURBS (else planar)
        public List<Feature> faces;            // Volume: surface features
        internal string definition;            // the statement(s) that create it, as save() writes them

        internal Feature(string kind)
        {
            this.kind = kind;
        }

        internal IEnumerable<Feature> lowerOrderFeatures()
        {
            if (ends != null)
            {
                return ends;
            }
            if (loops != null)
            {
                return loops.SelectMany(l => l);
            }
            return faces ?? Enumerable.Empty<Feature>();
        }

        internal Database owner;

        private int getTypeCode() => typeCode;
        private int getID() => id;
        private object[] getNodes() => owner.ensureMesh().nodesOf(this).ToArray();
        private object[] getElements() => owner.ensureMesh().elementsOf(this).ToArray();
    }

    public class Attribute : LateBound
    {
        private readonly Database m_db;
        internal readonly ValueStore store = new ValueStore();
        internal readonly List<AttributeAssignment> assignments = new List<AttributeAssignment>();
        internal readonly List<double[]> locations = new List<double[]>();
        internal string distanceType = "";
        public string type { get; }
        public string name { get; }
        public string subType { get; internal set; }
        public IReadOnlyList<AttributeAssignment> assignedTo => assignments;
        public object value(string key) => store.values.TryGetValue(key, out object v) ? v : null;

        internal Attribute(Database db, string type, string name, string subType)
        {
            m_db = db;
            this.type = type;
            this.name = name;
            this.subType = subType;
        }

        internal double number(string key, double fallback = 0)
        {
            return store.values.TryGetValue(key, out object v) && v != null && !(v is string) ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : fallback;
        }

        private string getName() => name;
        private string getSubType() => subType;
        private bool existsValue(string key) => store.exists(key);
        private object getValue(string key) => store.get(key);

        private void assignTo(Feature feature, object assignment)
        {
            assignments.Add(new AttributeAssignment(feature));
        }

        private void deassignFrom(string what, object set = null, object assignment = null)
        {
            if (set is ObjectSet objects)
            {
                List<Feature> fs = objects.features();
                assignments.RemoveAll(a => fs.Contains(a.feature));
            }
            else
            {
                assignments.Clear();
            }
            m_db.changed();
        }

        private void setInspection(string kind, string distance, bool excludeRigidZones = false)
        {
            distanceType = distance;
        }

        private void addLocation(double u, double v = 0, double w = 0)
        {
            locations.Add(new[] { u, v, w });
        }
    }

    // One assignment of an attribute to a feature, with its optional loadcase scope and options.
    public class AttributeAssignment
    {
        public Feature feature { get; }
        public string loadcase;        // one loadcase
        public string loadcaseFrom;    // range of loadcases (by order)
        public string loadcaseTo;
        public string analysis;        // analysis-specific assignment
        public readonly Dictionary<string, object> options = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal AttributeAssignment(Feature feature)
        {
            this.feature = feature;
        }

        private static readonly string[][] s_kinds = { new[] { "Material" }, new[] { "Geometric", "Surface geometric" }, new[] { "Line mesh", "Surface mesh", "Volume mesh" }, new[] { "Structural support" } };

        private static string[] kindOf(Attribute a) => s_kinds.FirstOrDefault(k => k.Contains(a.type, StringComparer.OrdinalIgnoreCase));

        // Whether the assignment acts in the loadcase. Loading and the other kinds: by its own scope (none means every
        // loadcase). Material, section (Geometric, Surface geometric), mesh and Structural support assignments follow
        // two rules of LORVILOR: what is assigned in the base analysis holds in every analysis that inherits from it
        // (inheritFromBase not "None"), and what is assigned in a loadcase holds from that loadcase on, in the later
        // loadcases of its analysis, until another assignment of the kind to the feature replaces it. Of those of the
        // kind to the feature that hold in the loadcase, the one latest in rank() acts.
        internal bool activeIn(Database db, Loadset lc)
        {
            string[] kind = kindOf(db.attributes.First(a => a.assignments.Contains(this)));
            if (kind != null)
            {
                List<object> order = scopeOrder(db, lc);
                int r = rank(db, order);
                return r >= 0 && db.attributes.Where(a => kindOf(a) == kind).SelectMany(a => a.assignments).All(x => x.feature != feature || x.rank(db, order) <= r);
            }
            if (analysis != null && !string.Equals(analysis, lc.analysis.name, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (loadcase != null)
            {
                return string.Equals(loadcase, lc.name, StringComparison.OrdinalIgnoreCase);
            }
            if (loadcaseFrom != null)
            {
                int i = db.loadsets.IndexOf(lc);
                int a = db.loadsets.FindIndex(l => string.Equals(l.name, loadcaseFrom, StringComparison.OrdinalIgnoreCase));
                int b = loadcaseTo == null ? int.MaxValue : db.loadsets.FindIndex(l => string.Equals(l.name, loadcaseTo, StringComparison.OrdinalIgnoreCase));
                return a >= 0 && b >= 0 && i >= a && i <= b && db.loadsets[a].analysis == lc.analysis;
            }
            return true;
        }

        // Order of the scopes that reach lc: no scope; the base analysis, then its loadcases; the loadcase's analysis,
        // then its loadcases up to the loadcase.
        private static List<object> scopeOrder(Database db, Loadset lc)
        {
            var order = new List<object> { null };
            foreach (Analysis a in db.analyses.Where(x => x.isBase && x != lc.analysis && lc.analysis.inheritFromBase != "None").Concat(new[] { lc.analysis }))
            {
                order.Add(a);
                foreach (Loadset l in a.loadcases)
                {
                    order.Add(l);
                    if (l == lc)
                    {
                        break;
                    }
                }
            }
            return order;
        }

        // The assignment's scope in that order (a range by its first loadcase); -1 when its scope is not among them.
        private int rank(Database db, List<object> order)
        {
            string scope = loadcase ?? loadcaseFrom;
            object target = scope != null ? db.findLoadset(scope) : analysis != null ? db.findAnalysis(analysis) : null;
            return target == null && (scope ?? analysis) != null ? -1 : order.IndexOf(target);
        }
    }

    public class Analysis : LateBound
    {
        private readonly Database m_db;
        internal readonly ValueStore store = new ValueStore();
        public string name { get; private set; }
        public bool isBase { get; internal set; }
        public bool autoGravity { get; internal set; }
        public bool coupled { get; private set; } = true;
        public string inheritFromBase { get; private set; } = "All";
        public int solvedVersion { get; internal set; } = -1;
        public bool resultsOpen { get; internal set; }
        public IEnumerable<Loadset> loadcases => m_db.loadsets.Where(l => l.analysis == this);

        internal Analysis(Database db, string name)
        {
            m_db = db;
            this.name = name;
        }

        private string getName() => name;
        private void setName(string value) => name = value;
        private bool existsValue(string key) => store.exists(key);
        private object getValue(string key) => store.get(key);
        private void createValue(string key) => store.create(key);
        private void setValue(string key, object value) => store.set(key, value);
        private void removeValue(string key) => store.remove(key);
        private void setCoupled(bool value) => coupled = value;
        private void setInheritFromBase(string value) => inheritFromBase = value;
        private void setUndeformedMeshStart() { }
        private void setSelectedResultsGroup(string group) { }
        private void setSelectedElementOutputGroup(string group) { }
        private void setSelectedNodeOutputGroup(string group) { }

        private void setAsBase()
        {
            foreach (Analysis a in m_db.analyses)
            {
                a.isBase = a == this;
            }
        }

        private bool needsSolving(bool checkMesh, object unused) => solvedVersion != m_db.version;
        private void closeResults() => resultsOpen = false;
        private int solve(bool quiet) => Solver.solve(m_db, this);
    }

    // A loadcase (type 0), or a results loadcase of an eigenvalue loadcase (type 1).
    public class Loadset : LateBound
    {
        private readonly Database m_db;
        internal readonly List<string> controls = new List<string>();
        internal readonly List<Loadset> resultsLoadcases = new List<Loadset>();
        internal readonly Dictionary<string, double> modeValues = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        public int id { get; }
        public string name { get; }
        public int typeCode { get; }
        public Analysis analysis { get; }
        public bool gravity { get; internal set; }
        public double gravityFactor { get; internal set; } = 1;
        public int eigenModes { get; internal set; }
        public int eigenValueId { get; internal set; }
        public IReadOnlyList<string> controlLines => controls;
        public double[] appliedLoad { get; internal set; }   // total applied load when solved (null = no results)
        public IReadOnlyList<Loadset> modes => resultsLoadcases;

        internal Loadset(Database db, int id, string name, int typeCode, Analysis analysis)
        {
            m_db = db;
            this.id = id;
            this.name = name;
            this.typeCode = typeCode;
            this.analysis = analysis;
        }

        internal bool hasResults => analysis.resultsOpen && (typeCode == 1 || (appliedLoad != null && eigenModes == 0));

        private string getName() => name;
        private string getIDAndNameAndDescription() => id + ":" + name;
        private int getTypeCode() => typeCode;
        private Analysis getAnalysis() => analysis;
        private object[] getResultsLoadcases() => analysis.resultsOpen ? resultsLoadcases.ToArray() : new object[0];
        private bool hasEigenvalueControl() => eigenModes > 0;
        private bool needsAssociatedValues() => false;
        private void addGravity(bool on) => gravity = on;
        private void setGravityFactor(object factor) => gravityFactor = factor == null ? 1 : Convert.ToDouble(factor, CultureInfo.InvariantCulture);
        private int getEigenValueID() => eigenValueId;
        private double getValue(string key) => modeValues.TryGetValue(key, out double v) ? v : throw error("No value " + key);

        private void moveAfter(Loadset other, bool unused)
        {
            m_db.loadsets.Remove(this);
            m_db.loadsets.Insert(m_db.loadsets.IndexOf(other) + 1, this);
        }
    }

    // A Beam/Shell slicing utility: a path of line features from a start point, slices at distances along it.
    public class SliceUtility : LateBound
    {
        private readonly Database m_db;
        public string name { get; }
        public Feature start { get; }
        public Feature[] path { get; }
        public double[] at { get; }

        internal SliceUtility(Database db, string name, Feature start, Feature[] path, double[] at)
        {
            m_db = db;
            this.name = name;
            this.start = start;
            this.path = path;
            this.at = at;
        }

        // The point at distance d along the path: each line runs on from the end the path has reached, its
        // parameter being the distance along it over its length.
        internal double[] pointAt(double d)
        {
            Feature end = start;
            foreach (Feature f in path)
            {
                bool reversed = f.ends[0] != end && f.ends[1] == end;
                end = f.ends[reversed ? 0 : 1];
                double length = f.curve.length, t = Math.Max(0, Math.Min(1, d / length));
                if (d <= length || f == path.Last())
                {
                    return f.curve.at(reversed ? 1 - t : t);
                }
                d -= length;
            }
            return start.point;
        }

        private object[,] getAllResults(string mode, ResultsContext context, object unused) => Solver.sliceResults(m_db, this, context);
    }
}
