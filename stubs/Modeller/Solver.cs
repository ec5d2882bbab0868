// Stand-in of the LORVILOR Modeller program: "solving" and results, by one plain rule (not mechanics).
//
// THE RESULTS RULE. Solving an analysis meshes the model (see Mesh.cs) and, for each of its loadcases L, computes
//   F(L) = sum over the Loading attribute assignments active in L of
//            (FX, FY, FZ) * factor                          for a "Concentrated Load",
//            (WX, WY, WZ) * factor * measure(feature)       for a "Global Distributed Load"
//          where measure is the length of a line feature (its curve, also for a surface edge line without elements)
//          or the area of a surface feature (sum of its elements);
//          gravity is not part of the rule;
//   S(L) = the nodes of features that carry a Structural support assignment active in L;
//   (active as AttributeAssignment.activeIn gives: a load by its own loadcase scope; a support with no scope in every
//   loadcase, one assigned in a loadcase from it on in the later loadcases of its analysis until another support
//   assignment to the feature replaces it; a support assigned in the base analysis also in the analyses inheriting from it)
//   g(p) = 1 + |x| + |y| + |z| for a point p = (x, y, z).
// Then, for a node at p:
//   Displacement  DX, DY, DZ = 0.001 * g(p) * F(L);  RX, RY, RZ = 0.0001 * g(p) * F(L);  all 0 when the node is in S(L)
//   Reaction      FX, FY, FZ = -F(L) / |S(L)| when the node is in S(L), else 0;  MX, MY, MZ = 0
// and for an element entity, component number c (1..6 in the order listed below) at a point p:
//   value = F(L)[c-1] for c <= 3,   F(L)[c-4] * g(p) for c >= 4.
// Entities: "Force/Moment - Thick 3D Beam" (Fx Fy Fz Mx My Mz) on line elements, "Force/Moment - Thick Shell"
// (Nx Ny Nxy Mx My Mxy) on surface elements, "Stress" (SXX SYY SZZ SXY SYZ SZX) on volume elements; an element of
// another kind has no results for the entity. Points: element nodal = the element's nodes; averaged nodal = mean
// over the elements of that kind at the node; internal points = start, middle and end of a line element, the nodes
// of other elements; Gauss points = 0.5 -/+ 0.5/sqrt(3) along a line element, the centroid of other elements;
// an inspection location u (lines: parameter 0..1, or a distance for "Actual" types, measured from the end for
// "from end" types) or (u, v) (surfaces: parameters over the bounding rectangle in the surface plane; volumes:
// over the box in x and z) is evaluated at that point with the feature's entity.
// Beam/Shell slicing utility along its path (line features in path order from its start point, each run on from the
// end the path has reached) with slice distances d_k: row k at the point at distance d_k along the path (kept within
// its ends; along a line, parameter = distance / length), columns Fx..Mz = the beam rule at the point, column 6 = d_k.
// Eigenvalue loadcases (a control line mentioning "eigen", the last integer on it = number of modes, default 12):
// mode m has NATFRQ f = 10 m / (1 + M), M = sum of the measures of all elements; EIGVL = (2 pi f)^2;
// PRTFCX, PRTFCY, PRTFCZ = 1/m, 1/(2m), 1/(3m); PMASSd = PRTFCd^2; SUMPMd = sum of PMASSd over modes 1..m.
// solve() returns 1 (failure) for an analysis without loadcases or a model without elements or nodes, else 0.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Modeller
{
    public static class Solver
    {
        internal static readonly Dictionary<string, (string[] components, string kind)> entities =
            new Dictionary<string, (string[], string)>(StringComparer.OrdinalIgnoreCase)
            {
                ["Displacement"] = (new[] { "DX", "DY", "DZ", "RX", "RY", "RZ" }, null),
                ["Reaction"] = (new[] { "FX", "FY", "FZ", "MX", "MY", "MZ" }, null),
                ["Force/Moment - Thick 3D Beam"] = (new[] { "Fx", "Fy", "Fz", "Mx", "My", "Mz" }, "Line"),
                ["Force/Moment - Thick Shell"] = (new[] { "Nx", "Ny", "Nxy", "Mx", "My", "Mxy" }, "Surface"),
                ["Stress"] = (new[] { "SXX", "SYY", "SZZ", "SXY", "SYZ", "SZX" }, "Volume"),
                ["Beam/Shell Slice Resultants"] = (new[] { "Fx", "Fy", "Fz", "Mx", "My", "Mz" }, "Slice"),
            };

        public static double g(double[] p) => 1 + Math.Abs(p[0]) + Math.Abs(p[1]) + Math.Abs(p[2]);

        public static double measure(Mesh mesh, Feature f) => f.kind == "Line" ? f.curve.length : mesh.elementsOf(f).Sum(e => e.measure);

        public static double[] appliedLoad(Database db, Loadset lc)
        {
            double[] sum = new double[3];
            Mesh mesh = db.ensureMesh();
            foreach (Attribute a in db.attributes.Where(x => string.Equals(x.type, "Loading", StringComparison.OrdinalIgnoreCase)))
            {
                bool concentrated = string.Equals(a.subType, "Concentrated Load", StringComparison.OrdinalIgnoreCase);
                double[] load = concentrated ? new[] { a.number("FX"), a.number("FY"), a.number("FZ") } : new[] { a.number("WX"), a.number("WY"), a.number("WZ") };
                foreach (AttributeAssignment s in a.assignments.Where(x => x.activeIn(db, lc)))
                {
                    double factor = s.options.TryGetValue("factor", out object fo) ? Convert.ToDouble(fo) : 1;
                    sum = V.add(sum, V.mul(load, factor * (concentrated ? 1 : measure(mesh, s.feature))));
                }
            }
            return sum;
        }

        public static HashSet<Node> supportedNodes(Database db, Loadset lc)
        {
            Mesh mesh = db.ensureMesh();
            return new HashSet<Node>(db.attributes.Where(x => string.Equals(x.type, "Structural support", StringComparison.OrdinalIgnoreCase))
                .SelectMany(a => a.assignments.Where(s => s.activeIn(db, lc))).SelectMany(s => mesh.nodesOf(s.feature)));
        }

        internal static int solve(Database db, Analysis analysis)
        {
            Mesh mesh = db.ensureMesh();
            List<Loadset> loadcases = analysis.loadcases.ToList();
            if (!loadcases.Any() || !mesh.nodes.Any())
            {
                return 1;
            }
            double total = mesh.elements.Sum(e => e.measure);
            foreach (Loadset lc in loadcases)
            {
                lc.appliedLoad = appliedLoad(db, lc);
                lc.resultsLoadcases.Clear();
                for (int m = 1; m <= lc.eigenModes; m++)
                {
                    var mode = new Loadset(db, db.nextLoadsetId(), lc.name + " mode " + m, 1, analysis) { eigenValueId = m, appliedLoad = lc.appliedLoad };
                    double f = 10.0 * m / (1 + total);
                    mode.modeValues["NATFRQ"] = f;
                    mode.modeValues["EIGVL"] = Math.Pow(2 * Math.PI * f, 2);
                    string[] d = { "X", "Y", "Z" };
                    for (int k = 0; k < 3; k++)
                    {
                        mode.modeValues["PRTFC" + d[k]] = 1.0 / (m * (k + 1));
                        mode.modeValues["PMASS" + d[k]] = Math.Pow(1.0 / (m * (k + 1)), 2);
                        mode.modeValues["SUMPM" + d[k]] = Enumerable.Range(1, m).Sum(j => Math.Pow(1.0 / (j * (k + 1)), 2));
                    }
                    lc.resultsLoadcases.Add(mode);
                }
            }
            analysis.solvedVersion = db.version;
            analysis.resultsOpen = true;
            db.meshLocked = true;
            return 0;
        }

        public static double nodal(Database db, Loadset lc, string entity, int component, Node node)
        {
            double[] f = lc.appliedLoad;
            HashSet<Node> supported = supportedNodes(db, lc);
            if (string.Equals(entity, "Reaction", StringComparison.OrdinalIgnoreCase))
            {
                return component <= 3 && supported.Contains(node) ? -f[component - 1] / supported.Count : 0;
            }
            if (supported.Contains(node))
            {
                return 0;
            }
            return (component <= 3 ? 0.001 : 0.0001) * g(node.xyz) * f[(component - 1) % 3];
        }

        public static double element(Loadset lc, int component, double[] p)
        {
            double[] f = lc.appliedLoad;
            return component <= 3 ? f[component - 1] : f[component - 4] * g(p);
        }

        internal static double[][] internalPoints(Element e, bool gauss)
        {
            if (e.nodes.Length == 2)
            {
                double[] a = e.nodes[0].xyz, b = e.nodes[1].xyz;
                double[] ts = gauss ? new[] { 0.5 - 0.5 / Math.Sqrt(3), 0.5 + 0.5 / Math.Sqrt(3) } : new[] { 0, 0.5, 1 };
                return ts.Select(t => V.add(a, V.mul(V.sub(b, a), t))).ToArray();
            }
            return gauss ? new[] { e.centroid } : e.nodes.Select(n => n.xyz).ToArray();
        }

        // Point of an inspection location on a feature.
        internal static double[] inspectionPoint(Attribute attr, Feature f, int index)
        {
            double u = attr.locations[index][0], v = attr.locations[index][1], w = attr.locations[index][2];
            bool actual = attr.distanceType.IndexOf("actual", StringComparison.OrdinalIgnoreCase) >= 0;
            bool fromEnd = attr.distanceType.IndexOf("end", StringComparison.OrdinalIgnoreCase) >= 0;
            if (f.kind == "Line")
            {
                double t = actual ? u / f.curve.length : u;
                t = fromEnd ? 1 - t : t;
                return t < -1e-9 || t > 1 + 1e-9 ? throw LateBound.error("Location outside the feature") : f.curve.at(t);
            }
            if (u < -1e-9 || v < -1e-9 || w < -1e-9 || (!actual && (u > 1 + 1e-9 || v > 1 + 1e-9 || w > 1 + 1e-9)))
            {
                throw LateBound.error("Location outside the feature");
            }
            if (f.kind == "Volume")
            {
                double[][] box = Mesh.boundingBox(f);
                double[] size = V.sub(box[1], box[0]);
                return new[] { box[0][0] + (actual ? u : u * size[0]), box[0][1] + (actual ? v : v * size[1]), box[0][2] + (actual ? w : w * size[2]) };
            }
            if (f.nurbs != null)
            {
                return f.nurbs.at(u, v);
            }
            double[][] pl = Mesh.plane(f);
            List<double[]> outer = Mesh.polygon(f.loops[0]).Select(p => new[] { V.dot(V.sub(p, pl[0]), pl[1]), V.dot(V.sub(p, pl[0]), pl[2]) }).ToList();
            double x0 = outer.Min(p => p[0]), x1 = outer.Max(p => p[0]), y0 = outer.Min(p => p[1]), y1 = outer.Max(p => p[1]);
            double x = actual ? x0 + u : x0 + u * (x1 - x0), y = actual ? y0 + v : y0 + v * (y1 - y0);
            return V.add(pl[0], V.add(V.mul(pl[1], x), V.mul(pl[2], y)));
        }

        internal static object[,] sliceResults(Database db, SliceUtility slice, ResultsContext context)
        {
            Loadset lc = context.activeWithResults();
            var rows = new object[slice.at.Length, 7];
            for (int k = 0; k < slice.at.Length; k++)
            {
                double[] p = slice.pointAt(slice.at[k]);
                for (int c = 1; c <= 6; c++)
                {
                    rows[k, c - 1] = element(lc, c, p);
                }
                rows[k, 6] = slice.at[k];
            }
            return rows;
        }
    }

    public class ResultsContext : LateBound
    {
        private readonly ResultsSet m_set = new ResultsSet();
        internal Loadset active;

        internal Loadset activeWithResults()
        {
            if (active == null || !active.hasResults)
            {
                throw error("No results are available for the active loadset");
            }
            return active;
        }

        private ResultsSet getShowResultsSet() => m_set;
        private void setActiveLoadset(Loadset loadset) => active = loadset;
        private Loadset getActiveLoadset() => active ?? throw error("No active loadset");

        private void setActiveLoadsetAssocVal(string entity, string component, Loadset loadset)
        {
            if (!Solver.entities.ContainsKey(entity))
            {
                throw error("Entity " + entity + " is not available");
            }
            active = loadset;
        }

        private object[] getResultsEntityNames()
        {
            if (active == null || !active.hasResults)
            {
                return new object[0];
            }
            var kinds = new HashSet<string>(m_set.items.Select(o => o is Feature f ? f.kind : o is Element e ? e.feature.kind : o is SliceUtility ? "Slice" : null));
            return Solver.entities.Where(e => e.Value.kind == null || kinds.Contains(e.Value.kind)).Select(e => (object)e.Key).ToArray();
        }

        private object[] getResultsComponentNames(string entity)
        {
            return Solver.entities.TryGetValue(entity, out var e) ? e.components.ToArray<object>() : throw error("Entity " + entity + " is not available");
        }
    }

    public class ResultsSet : LateBound
    {
        internal readonly List<object> items = new List<object>();

        private void add(object item)
        {
            if (item is object[] many)
            {
                items.AddRange(many);
            }
            else
            {
                items.Add(item);
            }
        }
    }

    // Results of one entity in the active loadset; component numbers count from 1.
    public class ComponentSet : LateBound
    {
        private readonly Database m_db;
        private readonly string m_entity;
        private readonly string[] m_components;
        private readonly string m_kind;
        private readonly Loadset m_loadset;

        internal ComponentSet(Database db, string entity, string component, string location, ResultsContext context)
        {
            if (!Solver.entities.TryGetValue(entity, out var e) || !e.components.Contains(component, StringComparer.OrdinalIgnoreCase))
            {
                throw error("Results " + entity + " " + component + " are not available");
            }
            m_db = db;
            m_entity = entity;
            m_components = e.components;
            m_kind = e.kind;
            m_loadset = context.activeWithResults();
        }

        private int getComponentNumber(string name)
        {
            int i = Array.FindIndex(m_components, c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
            return i < 0 ? throw error("Component " + name + " is not in this set") : i + 1;
        }

        private double valueAt(int component, Element element, double[] p)
        {
            if (element.feature.kind != m_kind)
            {
                throw error("Element " + element.id + " has no " + m_entity + " results");
            }
            return Solver.element(m_loadset, component, p);
        }

        private double getContinuousResults(int component, Node node, object a, object b)
        {
            return m_kind == null ? Solver.nodal(m_db, m_loadset, m_entity, component, node) : throw error(m_entity + " is not a nodal entity");
        }

        private double getElementNodalResults(int component, Element element, int index, object a, object b)
        {
            return m_kind == null ? Solver.nodal(m_db, m_loadset, m_entity, component, element.nodes[index]) : valueAt(component, element, element.nodes[index].xyz);
        }

        private double getAveragedResults(int component, Element element, int index, object a, object b)
        {
            Node node = element.nodes[index];
            if (m_kind == null)
            {
                return Solver.nodal(m_db, m_loadset, m_entity, component, node);
            }
            List<Element> around = m_db.ensureMesh().elements.Where(e => e.feature.kind == m_kind && e.nodes.Contains(node)).ToList();
            return around.Any() ? around.Average(e => valueAt(component, e, node.xyz)) : valueAt(component, element, node.xyz);
        }

        private object[] results(int component, Element element, bool gauss)
        {
            if (m_kind == null || element.feature.kind != m_kind)
            {
                return new object[0];
            }
            return Solver.internalPoints(element, gauss).Select(p => (object)Solver.element(m_loadset, component, p)).ToArray();
        }

        private object[] getInternalResultsArray(int component, Element element, object a) => results(component, element, false);
        private object[] getGaussResultsArray(int component, Element element, object a) => results(component, element, true);

        private object[] getInspLocnResults(int component, Feature feature, Attribute attr, int index, object a)
        {
            if (!attr.assignments.Any(s => s.feature == feature))
            {
                throw error("The inspection location is not assigned to feature " + feature.featureId);
            }
            double[] p = Solver.inspectionPoint(attr, feature, index);
            if (m_kind == null)
            {
                Node nearest = m_db.ensureMesh().nodesOf(feature).OrderBy(n => V.len(V.sub(n.xyz, p))).First();
                return new object[] { Solver.nodal(m_db, m_loadset, m_entity, component, nearest) };
            }
            if (feature.kind != m_kind)
            {
                throw error("Feature " + feature.featureId + " has no " + m_entity + " results");
            }
            return new object[] { Solver.element(m_loadset, component, p) };
        }
    }
}
