// Replacement of LORVILOR's BIMExport library (small working replacement): writes an LPIModelData as a LORVILOR model script.
//
// SCRIPT FORMAT (our own; the Modeller stand-in's ScriptReader runs it). One statement a line: a KEYWORD, then
// tokens separated by blanks. "text" is a string ("" inside is a quote), [ a b c ] an array, other tokens are
// numbers (invariant culture) or labels. Lines starting with ' are comments. Labels (p1, c2, s3, v4) name the
// features this script creates; coincident points and equal straight lines are shared with the open model.
//   NEWDB "file" [CHECK]                      new database (CHECK: fail if the file exists)
//   UNITS "force,length,mass,time,temp"       CATEGORY "Structural"
//   ANALYSIS "name" [OVERWRITE]               (OVERWRITE: an existing one loses its loadcases)
//   LOADCASE "name" "analysis" [OVERWRITE]    GRAVITY "loadcase" factor      AUTOGRAVITY "analysis"
//   CONTROL "loadcase" "one control line"     BASEANALYSIS "name"
//   POINT p x y z
//   LINE c p1 p2        ARC c p1 p2 mx my mz (through the mid point)        CIRCLE c p cx cy cz nx ny nz
//   SPLINE c p1 p2 degree [ knots ] [ x y z w ... ]
//   SURFACE s (planar)  NURBSSURFACE s du dv nu nv [ knotsU ] [ knotsV ] [ x y z w ... ] (u-major)
//   LOOP s OUTER|INNER c1 c2 ...              VOLUME v s1 s2 ...
//   GROUP "name" label ...
//   ATTRIBUTE "type" "name" "subtype" key value ...      (defines or redefines)
//   ASSIGN "type" "name" label [loadcase "lc" | analysis "a" | from "lc1" [to "lc2"]] [key value ...]
//   SLICING "name" p c1 c2 ... [ d1 d2 ... ] Beam/Shell slicing utility: a path from point p along the lines c1 c2 ...
//                                             in path order, each run on from the end the path has reached; slices at
//                                             distances d along the path (p: c1's start, or its end when c2 does not
//                                             join that end)
//   VALUE "name" value    GROUPVALUE "group" "name" value    ANALYSISVALUE "analysis" "name" value
// Attribute types and keys written: Material (Isotropic: E nu rho alpha; Library: type region standard grade),
// Section (Type 0 arbitrary or library / 1 parametric, with the dimensions), Geometric (section ey ez),
// Surface geometric (thickness eccentricity), Line/Surface/Volume mesh (divisions or elementLength/elementSize),
// Loading ("Concentrated Load" FX FY FZ MX MY MZ; "Global Distributed Load" type Length|Area WX WY WZ TX TY TZ),
// Structural support (U V W THX THY THZ = R|F|S|C, springType Total|Length|Area, KU..KTHZ), Activate,
// Deactivate (method), Tendon profile (points), rigid links (Point mesh, Joint, Joint material named
// AttributeNames.rigidLinkMeshAttributeName()). Referred attributes are only assigned; custom attribute and
// prepended/appended script text is copied verbatim (the Modeller skips lines it does not know). An attribute without a
// name is written as "Unnamed N", N counting the unnamed attributes of the script.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;

namespace BIMExport.LPIWrite
{
    public class LPIWriter
    {
        private readonly LPIWriterSettings m_settings;
        private List<string> m_lines;
        private Dictionary<LPIPoint, string> m_points;
        private List<(LPICurve curve, string label)> m_curves;
        private List<(LPISurface surface, string label)> m_surfaces;
        private Dictionary<LPIMember, string> m_members;
        private int m_labelCount;
        private Dictionary<LPIAttribute, string> m_names;

        public LPIWriter(LPIWriterSettings settings)
        {
            m_settings = settings;
        }

        public string getLPIForModel(LPIModelData model, string prependedScript = null, string appendedScript = null)
        {
            m_lines = new List<string>();
            m_points = new Dictionary<LPIPoint, string>();
            m_curves = new List<(LPICurve, string)>();
            m_surfaces = new List<(LPISurface, string)>();
            m_members = new Dictionary<LPIMember, string>();
            m_labelCount = 0;
            m_names = new Dictionary<LPIAttribute, string>();

            add("' LORVILOR model script written by BIMExport LPIWriter (format: see LPIWriter.cs)");
            verbatim(prependedScript);
            if (m_settings.createNewDatabase)
            {
                add("NEWDB", quote(m_settings.modelFilePath), m_settings.checkIfDatabaseExistsAlready ? "CHECK" : null);
            }
            add("UNITS", quote(model.unitSet.LORVILORUnitSetName));
            add("CATEGORY", quote(GlobalHelpers.getDescription(model.analysisCategory)));
            writeAnalyses(model);
            writeGeometry(model);
            writeGroups(model);
            writeAttributes(model);
            writeAssignments(model);
            writeRigidLinks(model);
            writeUtilities(model);
            verbatim(appendedScript);
            return string.Join("\r\n", m_lines) + "\r\n";
        }

        public bool writeLPIToFile(string lpi, string path)
        {
            try
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(dir);
                byte[] text = new UTF8Encoding(false).GetBytes(lpi);
                if (m_settings.encryptOutput)
                {
                    byte[] key = BitConverter.GetBytes(m_settings.encryptionMagicNumber);
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(key);
                    }
                    text = key.Concat(text.Select((b, i) => (byte)(b ^ key[i % 4]))).ToArray();
                }
                File.WriteAllBytes(path, text);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return false;
            }
        }

        private void add(params object[] tokens)
        {
            m_lines.Add(string.Join(" ", tokens.Where(t => t != null).Select(token)));
        }

        private void verbatim(string script)
        {
            if (!string.IsNullOrEmpty(script))
            {
                m_lines.AddRange(script.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
            }
        }

        private static string token(object t)
        {
            switch (t)
            {
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case bool b: return b ? "1" : "0";
                case IEnumerable<double> list: return "[ " + string.Join(" ", list.Select(d => token(d))) + " ]";
                default: return Convert.ToString(t, CultureInfo.InvariantCulture);
            }
        }

        private static string quote(string s)
        {
            return "\"" + (s ?? "").Replace("\"", "\"\"") + "\"";
        }

        private string label(string prefix)
        {
            return prefix + ++m_labelCount;
        }

        private void writeAnalyses(LPIModelData model)
        {
            foreach (LPIAnalysis analysis in model.analyses)
            {
                add("ANALYSIS", quote(analysis.name), m_settings.overwriteExistingAnalyses ? "OVERWRITE" : null);
                foreach (LPILoadcase lc in analysis.loadcases)
                {
                    add("LOADCASE", quote(lc.name), quote(analysis.name), m_settings.overwriteExistingLoadcases ? "OVERWRITE" : null);
                    if (lc.hasGravity)
                    {
                        add("GRAVITY", quote(lc.name), lc.gravityFactor);
                    }
                    foreach (string control in lc.controls)
                    {
                        if (control.StartsWith("CONTROL ", StringComparison.OrdinalIgnoreCase))
                        {
                            m_lines.Add(control);
                        }
                        else
                        {
                            add("CONTROL", quote(lc.name), quote(control));
                        }
                    }
                }
                if (analysis.hasGravity)
                {
                    add("AUTOGRAVITY", quote(analysis.name));
                }
            }
            if (model.baseAnalysis != null)
            {
                add("BASEANALYSIS", quote(model.baseAnalysis));
            }
        }

        #region Geometry

        private string point(LPIPoint p)
        {
            if (!m_points.TryGetValue(p, out string l))
            {
                l = label("p");
                add("POINT", l, p.X, p.Y, p.Z);
                m_points.Add(p, l);
            }
            return l;
        }

        private string curve(LPICurve c)
        {
            string existing = m_curves.FirstOrDefault(x => x.curve.coincidesWith(c)).label;
            if (existing != null)
            {
                return existing;
            }
            string a = point(c.startPoint);
            string b = point(c.endPoint);
            string l = label("c");
            switch (c)
            {
                case LPICircle circle:
                    add("CIRCLE", l, a, circle.center.X, circle.center.Y, circle.center.Z, circle.planeNormal.X, circle.planeNormal.Y, circle.planeNormal.Z);
                    break;
                case LPIArc arc:
                    add("ARC", l, a, b, arc.midPoint.X, arc.midPoint.Y, arc.midPoint.Z);
                    break;
                case LPISpline spline:
                    add("SPLINE", l, a, b, spline.degree, spline.uKnotValues, spline.splineControlPoints.SelectMany(controlPoint));
                    break;
                default:
                    add("LINE", l, a, b);
                    break;
            }
            m_curves.Add((c, l));
            return l;
        }

        private static IEnumerable<double> controlPoint(LPINurbsControlPoint c)
        {
            return new[] { c.point.X, c.point.Y, c.point.Z, c.weight };
        }

        private string surface(LPISurface s)
        {
            string existing = m_surfaces.FirstOrDefault(x => x.surface.coincidesWith(s)).label;
            if (existing != null)
            {
                return existing;
            }
            List<string> outer = s.outerLoop.getCurves().Select(curve).ToList();
            List<List<string>> inner = s.getInnerLoops().Select(loop => loop.getCurves().Select(curve).ToList()).ToList();
            string l = label("s");
            if (s is LPINurbsSurface n)
            {
                int nu = n.controlPoints.GetLength(0), nv = n.controlPoints.GetLength(1);
                IEnumerable<double> points = Enumerable.Range(0, nu).SelectMany(i => Enumerable.Range(0, nv).SelectMany(j => controlPoint(n.controlPoints[i, j])));
                add("NURBSSURFACE", l, n.uDegree, n.vDegree, nu, nv, n.uKnotValues, n.vKnotValues, points);
            }
            else
            {
                add("SURFACE", l);
            }
            add(new object[] { "LOOP", l, "OUTER" }.Concat(outer).ToArray());
            foreach (List<string> loop in inner)
            {
                add(new object[] { "LOOP", l, "INNER" }.Concat(loop).ToArray());
            }
            m_surfaces.Add((s, l));
            return l;
        }

        private string member(LPIMember m)
        {
            if (m_members.TryGetValue(m, out string l))
            {
                return l;
            }
            switch (m)
            {
                case LPIPointMember p:
                    l = point(p.point);
                    break;
                case LPILineMember c:
                    l = curve(c.curve);
                    break;
                case LPISurfaceMember s:
                    l = surface(s.surface);
                    break;
                case LPIVolumeMember v:
                    List<string> faces = v.volume.surfaces.Select(surface).ToList();
                    l = label("v");
                    add(new object[] { "VOLUME", l }.Concat(faces).ToArray());
                    break;
            }
            m_members.Add(m, l);
            return l;
        }

        private IEnumerable<LPIMember> allMembers(LPIModelData model)
        {
            return model.allMembers.Concat(model.rigidLinks.SelectMany(r => new LPIMember[] { r.primary, r.secondary })).Distinct();
        }

        private void writeGeometry(LPIModelData model)
        {
            foreach (LPIMember m in allMembers(model))
            {
                member(m);
            }
        }

        private void writeGroups(LPIModelData model)
        {
            List<LPIMember> members = allMembers(model).ToList();
            foreach (string group in members.SelectMany(m => m.groupNames).Distinct())
            {
                add(new object[] { "GROUP", quote(group) }.Concat(members.Where(m => m.groupNames.Contains(group)).Select(member).Distinct()).ToArray());
            }
        }

        #endregion

        #region Attributes

        // The attribute's name; an unnamed attribute gets one of its own, so that two of them stay apart.
        private string nameOf(LPIAttribute attribute)
        {
            if (!string.IsNullOrEmpty(attribute.name))
            {
                return attribute.name;
            }
            if (!m_names.TryGetValue(attribute, out string name))
            {
                name = "Unnamed " + (m_names.Count + 1);
                m_names.Add(attribute, name);
            }
            return name;
        }

        private void attribute(string type, string name, string subType, params object[] keyValues)
        {
            add(new object[] { "ATTRIBUTE", quote(type), quote(name), quote(subType) }.Concat(keyValues.Select((v, i) => i % 2 == 1 && v is string s ? quote(s) : v)).ToArray());
        }

        private void writeAttributes(LPIModelData model)
        {
            foreach (LPIMaterial material in model.materials)
            {
                if (material is LPIIsotropicMaterial iso)
                {
                    attribute("Material", nameOf(iso), "Isotropic", "E", iso.youngsModulus, "nu", iso.poissonsRatio, "rho", iso.density, "alpha", iso.thermalExpansion);
                }
                else if (material is LPILibraryMaterial lib)
                {
                    LPIIsotropicMaterial a = lib.associatedMaterial;
                    attribute("Material", nameOf(lib), "Library", new object[] { "type", lib.type, "region", lib.region, "standard", lib.standard, "grade", lib.grade }
                        .Concat(a == null ? new object[0] : new object[] { "E", a.youngsModulus, "nu", a.poissonsRatio, "rho", a.density, "alpha", a.thermalExpansion }).ToArray());
                }
            }
            foreach (LPISection section in model.sections)
            {
                writeSection(section);
            }
            foreach (LPIGeometricLine g in model.geometricAttributes)
            {
                attribute("Geometric", nameOf(g), "Line", "section", g.startSection == null ? "" : nameOf(g.startSection), "ey", g.ey, "ez", g.ez);
            }
            foreach (LPIGeometricSurface g in model.surfaceGeometricAttributes)
            {
                attribute("Surface geometric", nameOf(g), "Surface", "thickness", g.thickness, "eccentricity", g.eccentricity);
            }
            foreach (LPIMesh mesh in model.meshes)
            {
                writeMesh(mesh);
            }
            foreach (LPILoad load in model.loads)
            {
                writeLoad(load);
            }
            foreach (LPISupport support in model.supports)
            {
                writeSupport(support);
            }
            foreach (LPIAttribute a in model.activateDeactivateAttributes)
            {
                if (a is LPIDeactivate d)
                {
                    attribute("Deactivate", nameOf(d), "", "method", GlobalHelpers.getDescription(d.deactivateMethod));
                }
                else
                {
                    attribute("Activate", nameOf(a), "");
                }
            }
            foreach (LPITendonProfile t in model.tendonProfiles)
            {
                attribute("Tendon profile", nameOf(t), t.profile.GetType().Name.Substring(3),
                    "points", Enumerable.Range(0, 9).SelectMany(i => { LPIPoint p = t.profile.pointAt(i / 8.0); return new[] { p.X, p.Y, p.Z }; }).ToList());
            }
            foreach (LPICustomAttribute c in model.customAttributes)
            {
                verbatim(c.defineLpi);
            }
        }

        private void writeSection(LPISection section)
        {
            switch (section)
            {
                case LPIParametricSection p:
                    attribute("Section", nameOf(p), p.GetType().Name.Replace("LPIParametricSection", ""),
                        new object[] { "Type", 1 }.Concat(p.parameterTypes.Zip(p.parameters, (t, v) => new object[] { t.ToString(), v }).SelectMany(x => x)).ToArray());
                    break;
                case LPILibrarySection l:
                    attribute("Section", nameOf(l), "Library", "Type", 0, "country", l.country, "category", l.category, "section", l.type); // not "type": value names are case-insensitive like "Type"
                    break;
                case LPIArbitrarySection a:
                    attribute("Section", nameOf(a), "Arbitrary", "Type", 0,
                        "outline", a.curves.Where(c => c != null).SelectMany(c => new[] { c.startPoint.X, c.startPoint.Y, c.startPoint.Z, c.endPoint.X, c.endPoint.Y, c.endPoint.Z }).ToList());
                    break;
            }
        }

        private void writeMesh(LPIMesh mesh)
        {
            switch (mesh)
            {
                case LPILineMesh l:
                    attribute("Line mesh", nameOf(l), l.type.getData().LongName,
                        "order", GlobalHelpers.getDescription(l.elementOrder),
                        l.spacing.byDivisions ? "divisions" : "elementLength", l.spacing.byDivisions ? l.spacing.divisions : l.spacing.elementLength,
                        "startReleases", l.startReleases?.ToString() ?? "", "endReleases", l.endReleases?.ToString() ?? "");
                    break;
                case LPISurfaceMesh s:
                    attribute("Surface mesh", nameOf(s), s.type.getData().LongName,
                        "shape", GlobalHelpers.getDescription(s.shape), "order", GlobalHelpers.getDescription(s.elementOrder), "regular", s.spacing.regular, "allowIrregular", s.spacing.allowIrregular,
                        s.spacing.divisions > 0 ? "divisions" : "elementSize", s.spacing.divisions > 0 ? s.spacing.divisions : s.spacing.elementSize);
                    break;
                case LPIVolumeMesh v:
                    int divisions = Math.Max(v.spacing.divisionsU, Math.Max(v.spacing.divisionsV, v.spacing.divisionsW));
                    attribute("Volume mesh", nameOf(v), v.type.getData().LongName,
                        "shape", GlobalHelpers.getDescription(v.shape), "order", GlobalHelpers.getDescription(v.elementOrder), "regular", v.spacing.regular,
                        divisions > 0 ? "divisions" : "elementSize", divisions > 0 ? divisions : v.elementSize);
                    break;
            }
        }

        private static object[] values(string[] names, double[] values)
        {
            return names.Select((n, i) => new object[] { n, values != null && i < values.Length ? values[i] : 0.0 }).SelectMany(x => x).ToArray();
        }

        private void writeLoad(LPILoad load)
        {
            if (load is LPIConcentratedPointLoad)
            {
                attribute("Loading", nameOf(load), "Concentrated Load", values(new[] { "FX", "FY", "FZ", "MX", "MY", "MZ" }, load.loadValues));
            }
            else
            {
                string type = load is LPIGlobalDistributedAreaLoad ? "Area" : "Length";
                attribute("Loading", nameOf(load), "Global Distributed Load", new object[] { "type", type }.Concat(values(new[] { "WX", "WY", "WZ", "TX", "TY", "TZ" }, load.loadValues)).ToArray());
            }
        }

        private void writeSupport(LPISupport support)
        {
            string[] freedoms = { "U", "V", "W", "THX", "THY", "THZ" };
            var keyValues = new List<object>();
            for (int i = 0; i < freedoms.Length && i < support.supportStates.Length; i++)
            {
                Common.Enums.SupportState state = support.supportStates[i];
                keyValues.Add(freedoms[i]);
                keyValues.Add(state == Common.Enums.SupportState.Fixed ? "R" : state == Common.Enums.SupportState.Spring ? "S" : state == Common.Enums.SupportState.Condition ? "C" : "F");
            }
            if (support.hasSpring)
            {
                keyValues.Add("springType");
                keyValues.Add(support.springDistributionType == LPISupportSpringDistribution.TOTAL_BY_AREA ? "Area"
                    : support.springDistributionType == LPISupportSpringDistribution.TOTAL_BY_LENGTH ? "Length" : "Total");
                keyValues.AddRange(values(freedoms.Select(f => "K" + f).ToArray(), support.springStiffnesses));
            }
            attribute("Structural support", nameOf(support), "", keyValues.ToArray());
        }

        #endregion

        #region Assignments

        private void assign(string type, string name, string target, params object[] options)
        {
            add(new object[] { "ASSIGN", quote(type), quote(name), target }.Concat(options.Select((v, i) => i % 2 == 1 && v is string s ? quote(s) : v)).ToArray());
        }

        private static object[] analysisOption(string analysisName)
        {
            return string.IsNullOrEmpty(analysisName) ? new object[0] : new object[] { "analysis", analysisName };
        }

        private static object[] scopeOptions(LPILoadcaseAssignmentScope scope)
        {
            switch (scope)
            {
                case LPILoadcaseAssignmentScopeSpecific s:
                    return new object[] { "loadcase", s.loadcaseName };
                case LPILoadcaseAssignmentScopeAll a:
                    return analysisOption(a.analysisName);
                case LPILoadcaseAssignmentScopeRange r:
                    return r.toLoadcase == null ? new object[] { "from", r.fromLoadcase } : new object[] { "from", r.fromLoadcase, "to", r.toLoadcase };
                default:
                    return new object[0];
            }
        }

        private void writeAssignments(LPIModelData model)
        {
            foreach (LPIMember m in model.allMembers)
            {
                string l = member(m);
                foreach (LPIMaterialAssignment a in m.materialAssignments)
                {
                    assign("Material", nameOf(a.material), l, analysisOption(a.analysisName));
                }
                if (m is LPIGeometricMember g)
                {
                    foreach (LPIGeometricAssignment a in g.geometricAssignments)
                    {
                        assign(a.geometric is LPIGeometricSurface ? "Surface geometric" : "Geometric", nameOf(a.geometric), l, analysisOption(a.analysisName));
                    }
                }
                if (m is LPILineMember line && line.lineMeshAssignment != null)
                {
                    assign("Line mesh", nameOf(line.lineMeshAssignment.mesh), l, "beta", line.lineMeshAssignment.betaAngle);
                }
                LPIMesh mesh = m is LPISurfaceMember s ? s.mesh : m is LPIVolumeMember v ? (LPIMesh)v.mesh : null;
                if (mesh != null)
                {
                    assign(mesh is LPISurfaceMesh ? "Surface mesh" : "Volume mesh", nameOf(mesh), l);
                }
                foreach (LPILoadAssignment a in m.loadAssignments)
                {
                    assign("Loading", nameOf(a.load), l, scopeOptions(a.loadAssignmentScope));
                }
                foreach (LPISupportAssignment a in m.supportAssignments)
                {
                    assign("Structural support", nameOf(a.support), l, string.IsNullOrEmpty(a.loadcaseName) ? new object[0] : new object[] { "loadcase", a.loadcaseName });
                }
                foreach ((LPIAttribute attribute, string loadcase) in m.activateDeactivateAssignments)
                {
                    assign(attribute is LPIDeactivate ? "Deactivate" : "Activate", nameOf(attribute), l, "loadcase", loadcase);
                }
                foreach (LPIReferredAttribute r in m.referredAttributes)
                {
                    assign(r.type, r.name, l);
                    verbatim(r.assignLpi);
                }
                foreach (LPICustomAttribute c in m.customAttributes.Where(c => !string.IsNullOrEmpty(c.assignLpi)))
                {
                    add("' custom attribute assignment to " + l);
                    verbatim(c.assignLpi);
                }
            }
        }

        private void writeRigidLinks(LPIModelData model)
        {
            if (!model.rigidLinks.Any())
            {
                return;
            }
            string name = AttributeNames.rigidLinkMeshAttributeName();
            double stiffness = 1000 * model.materials.Select(m => m is LPIIsotropicMaterial i ? i.youngsModulus : (m as LPILibraryMaterial)?.associatedMaterial?.youngsModulus ?? 0)
                .DefaultIfEmpty(0).Max();
            attribute("Point mesh", name, "Joint");
            attribute("Joint", name, "Rigid");
            attribute("Joint material", name, "Isotropic", "E", stiffness);
            foreach (LPIRigidLink link in model.rigidLinks)
            {
                string primary = member(link.primary), secondary = member(link.secondary);
                assign("Point mesh", name, primary);
                assign("Point mesh", name, secondary);
                add("ASSIGN", quote("Joint"), quote(name), secondary, "primary", primary);
                add("ASSIGN", quote("Joint material"), quote(name), secondary, "primary", primary);
            }
        }

        private void writeUtilities(LPIModelData model)
        {
            foreach (LPIBeamShellSliceResultants u in model.utilities)
            {
                List<LPICurve> path = u.lines.Select(l => l.curve).ToList();
                if (path.Count == 0)
                {
                    add("' Beam/Shell slicing " + u.name + " has no line");
                    continue;
                }
                bool reversed = path.Count > 1 && !new[] { path[1].startPoint, path[1].endPoint }.Any(p => p.coincidesWith(path[0].endPoint));
                add(new object[] { "SLICING", quote(u.name), point(reversed ? path[0].endPoint : path[0].startPoint) }.Concat(u.lines.Select(member))
                    .Concat(new object[] { slicePositions(u, path.Sum(c => c.length)) }).ToArray());
            }
        }

        // Slice positions as distances along the path from the utility's spacing definition.
        private static List<double> slicePositions(LPIBeamShellSliceResultants u, double length)
        {
            List<double> values = (u.sliceLocations ?? "").Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToList();
            var result = new List<double>();
            switch (u.spacing)
            {
                case LPIBeamShellSliceSpacing.Constant:
                    double step = values.FirstOrDefault();
                    for (double d = 0; step > 0 && d <= length + 1e-9; d += step)
                    {
                        result.Add(Math.Min(length, d));
                    }
                    break;
                case LPIBeamShellSliceSpacing.Parametric:
                    result.AddRange(values.Select(v => v * length));
                    break;
                case LPIBeamShellSliceSpacing.SpacingValues:
                    double sum = 0;
                    result.Add(0);
                    foreach (double v in values)
                    {
                        sum += v;
                        result.Add(Math.Min(length, sum));
                    }
                    break;
                default:
                    result.AddRange(values.Select(v => Math.Min(length, v)));
                    break;
            }
            return result;
        }

        #endregion
    }
}
