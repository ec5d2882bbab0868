// Replacement of LORVILOR's BIMExport library (small working replacement): attributes (materials, sections,
// meshes, geometric, loads, supports, activate/deactivate, referred/custom, tendons, slice resultants).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BIMExport.Common.Enums;
using BIMExport.LPIGeometry;

namespace BIMExport.LPIModelObjects
{
    public abstract class LPIAttribute : LPIUniqueIdObject
    {
        protected LPIAttribute(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public override string ToString()
        {
            return $"{GetType().Name.Substring(3)} \"{name}\"";
        }
    }

    public abstract class LPIMaterial : LPIAttribute
    {
        protected LPIMaterial(string name) : base(name)
        {
        }
    }

    // E in Pa (or the unit set's stress unit), density in kg/m3, alpha per degree.
    public class LPIIsotropicMaterial : LPIMaterial
    {
        public LPIIsotropicMaterial(string name, double youngsModulus, double poissonsRatio, double density, double thermalExpansion) : base(name)
        {
            this.youngsModulus = youngsModulus;
            this.poissonsRatio = poissonsRatio;
            this.density = density;
            this.thermalExpansion = thermalExpansion;
        }

        public double youngsModulus { get; }
        public double poissonsRatio { get; }
        public double density { get; }
        public double thermalExpansion { get; }
    }

    public class LPILibraryMaterial : LPIMaterial
    {
        public LPILibraryMaterial(string name, string type, string region, string standard, string grade, LPIIsotropicMaterial associatedMaterial) : base(name)
        {
            this.type = type;
            this.region = region;
            this.standard = standard;
            this.grade = grade;
            this.associatedMaterial = associatedMaterial;
        }

        public string type { get; }
        public string region { get; }
        public string standard { get; }
        public string grade { get; }
        public LPIIsotropicMaterial associatedMaterial { get; }
    }

    public abstract class LPISection : LPIAttribute
    {
        protected LPISection(string name) : base(name)
        {
        }

        // Profile in the section plane (x across, y up), null when unknown.
        public abstract LPIPlanarSurface sectionGeometry { get; }
    }

    public class LPIArbitrarySection : LPISection
    {
        // Throws ArgumentException when the curves do not form closed planar loops.
        public LPIArbitrarySection(string name, List<LPICurve> curves) : base(name)
        {
            this.curves = curves;
            var loops = new List<LPIPlanarCurveLoop>();
            var remaining = curves.Where(c => c != null).ToList();
            while (remaining.Count > 0)
            {
                var loop = new List<LPICurve> { remaining[0] };
                remaining.RemoveAt(0);
                LPIPoint end = loop[0].endPoint;
                while (!end.coincidesWith(loop[0].startPoint))
                {
                    LPICurve next = remaining.FirstOrDefault(c => c.startPoint.coincidesWith(end) || c.endPoint.coincidesWith(end));
                    if (next == null)
                    {
                        throw new ArgumentException("The section curves do not form closed loops.");
                    }
                    remaining.Remove(next);
                    loop.Add(next);
                    end = next.startPoint.coincidesWith(end) ? next.endPoint : next.startPoint;
                }
                loops.Add(LPIPlanarCurveLoop.create(loop));
            }
            if (loops.Count == 0)
            {
                throw new ArgumentException("The section has no curves.");
            }
            // the widest loop is the outline, the others are holes
            LPIPlanarCurveLoop outer = loops.OrderByDescending(extent).First();
            sectionGeometry = new LPIPlanarSurface(outer, loops.Where(l => l != outer).ToList());
        }

        // A section defined by its properties only (library sections).
        protected LPIArbitrarySection(string name) : base(name)
        {
        }

        public List<LPICurve> curves { get; }
        public override LPIPlanarSurface sectionGeometry { get; }

        static double extent(LPIPlanarCurveLoop loop)
        {
            List<LPIPoint> points = loop.curves.SelectMany(c => new[] { c.startPoint, c.pointAt(0.5) }).ToList();
            return points.Max(p => points.Max(q => p.distanceTo(q)));
        }
    }

    // Held in the Modeller like an arbitrary section (Type 0: a section given by its properties).
    public class LPILibrarySection : LPIArbitrarySection
    {
        public LPILibrarySection(string name, string country, string category, string type, LPISection associatedSection) : base(name)
        {
            this.country = country;
            this.category = category;
            this.type = type;
            this.associatedSection = associatedSection;
        }

        public string country { get; }
        public string category { get; }
        public string type { get; }
        public LPISection associatedSection { get; }
        public override LPIPlanarSurface sectionGeometry => associatedSection?.sectionGeometry;
    }

    public abstract class LPIMesh : LPIAttribute
    {
        protected LPIMesh(string name) : base(name)
        {
        }
    }

    // Either a number of divisions or an element length.
    public class LPILineMeshSpacing : LPIValueObject
    {
        public LPILineMeshSpacing(int divisions)
        {
            this.divisions = divisions;
        }

        public LPILineMeshSpacing(double elementLength)
        {
            this.elementLength = elementLength;
        }

        public int divisions { get; }
        public double elementLength { get; }
        public bool byDivisions => divisions > 0;
    }

    // Per freedom (u, v, w, thx, thy, thz): fixed or released, with a stiffness for released freedoms.
    public class LPILineMeshEndConditions : LPIValueObject
    {
        public LPILineMeshEndConditions(EndConditionType[] conditions, double[] stiffnesses)
        {
            this.conditions = conditions;
            this.stiffnesses = stiffnesses;
        }

        public EndConditionType[] conditions { get; }
        public double[] stiffnesses { get; }

        public override string ToString()
        {
            string[] names = { "u", "v", "w", "thx", "thy", "thz" };
            return string.Join(" ", conditions.Select((c, i) => $"{(i < names.Length ? names[i] : i.ToString())}:{(c == EndConditionType.FIXED ? "F" : "R")}"));
        }
    }

    public class LPILineMesh : LPIMesh
    {
        public LPILineMesh(string name, LineMeshType type, LineMeshElementOrder elementOrder, LPILineMeshSpacing spacing,
                           LPILineMeshEndConditions startReleases, LPILineMeshEndConditions endReleases) : base(name)
        {
            this.type = type;
            this.elementOrder = elementOrder;
            this.spacing = spacing;
            this.startReleases = startReleases;
            this.endReleases = endReleases;
        }

        public LineMeshType type { get; }
        public LineMeshElementOrder elementOrder { get; }
        public LPILineMeshSpacing spacing { get; }
        public LPILineMeshEndConditions startReleases { get; }
        public LPILineMeshEndConditions endReleases { get; }

        // Bars carry axial force only, so they have no orientation.
        public static bool allowsBetaAngle(LineMeshType type)
        {
            return type != LineMeshType.Bar;
        }

        public static LineMeshElementOrder[] getAllowedElementOrdersFor(LineMeshType type)
        {
            if (type == LineMeshType.ThickBeam || type == LineMeshType.Bar)
            {
                return new[] { LineMeshElementOrder.LinearTwoNoded, LineMeshElementOrder.QuadraticThreeNoded };
            }
            return new[] { LineMeshElementOrder.LinearTwoNoded };
        }

        public static LineMeshType getDefaultTypeForAnalysisCategory(LPIAnalysisCategory category)
        {
            return category == LPIAnalysisCategory.BENDING ? LineMeshType.GrillageBeam : LineMeshType.ThickBeam;
        }
    }

    // Regular (optionally allowing irregular elements where needed) with an element size or a number of divisions;
    // irregular meshes (LPISurfaceMesh's element-size constructor) take an element size only.
    public class LPISurfaceMeshSpacing : LPIValueObject
    {
        public LPISurfaceMeshSpacing(bool allowIrregular)
        {
            this.allowIrregular = allowIrregular;
        }

        public LPISurfaceMeshSpacing(bool allowIrregular, double elementSize)
        {
            this.allowIrregular = allowIrregular;
            this.elementSize = elementSize;
        }

        public LPISurfaceMeshSpacing(bool allowIrregular, int divisions)
        {
            this.allowIrregular = allowIrregular;
            this.divisions = divisions;
        }

        public bool regular { get; internal set; } = true;
        public bool allowIrregular { get; }
        public double elementSize { get; }
        public int divisions { get; }
    }

    public class LPISurfaceMesh : LPIMesh
    {
        public LPISurfaceMesh(string name, SurfaceMeshType type, SurfaceMeshShape shape, SurfaceMeshElementOrder elementOrder, LPISurfaceMeshSpacing spacing)
            : base(name)
        {
            this.type = type;
            this.shape = shape;
            this.elementOrder = elementOrder;
            this.spacing = spacing;
        }

        // Irregular mesh with the given element size.
        public LPISurfaceMesh(string name, SurfaceMeshType type, SurfaceMeshShape shape, SurfaceMeshElementOrder elementOrder, double elementSize)
            : this(name, type, shape, elementOrder, new LPISurfaceMeshSpacing(true, elementSize) { regular = false })
        {
        }

        public SurfaceMeshType type { get; }
        public SurfaceMeshShape shape { get; }
        public SurfaceMeshElementOrder elementOrder { get; }
        public LPISurfaceMeshSpacing spacing { get; }

        public static SurfaceMeshShape[] getAllowedShapesFor(SurfaceMeshType type)
        {
            return new[] { SurfaceMeshShape.Triangle, SurfaceMeshShape.Quadrilateral };
        }

        public static SurfaceMeshElementOrder[] getAllowedElementOrdersFor(SurfaceMeshType type)
        {
            if (type == SurfaceMeshType.ThinShell || type == SurfaceMeshType.ThinPlate)
            {
                return new[] { SurfaceMeshElementOrder.Linear };
            }
            return new[] { SurfaceMeshElementOrder.Linear, SurfaceMeshElementOrder.Quadratic };
        }

        public static SurfaceMeshType getDefaultTypeForAnalysisCategory(LPIAnalysisCategory category)
        {
            return category == LPIAnalysisCategory.BENDING ? SurfaceMeshType.ThickPlate : SurfaceMeshType.ThickShell;
        }
    }

    // Automatic (optionally with a transition pattern) or regular with divisions in three directions.
    public class LPIVolumeMeshSpacing : LPIValueObject
    {
        public LPIVolumeMeshSpacing(bool allowTransitionPattern)
        {
            this.allowTransitionPattern = allowTransitionPattern;
        }

        public LPIVolumeMeshSpacing(int divisionsU, int divisionsV, int divisionsW)
        {
            regular = true;
            this.divisionsU = divisionsU;
            this.divisionsV = divisionsV;
            this.divisionsW = divisionsW;
        }

        public bool allowTransitionPattern { get; }
        public bool regular { get; }
        public int divisionsU { get; }
        public int divisionsV { get; }
        public int divisionsW { get; }
    }

    public class LPIVolumeMesh : LPIMesh
    {
        public LPIVolumeMesh(string name, VolumeMeshType type, VolumeMeshShape shape, VolumeMeshElementOrder elementOrder, LPIVolumeMeshSpacing spacing)
            : base(name)
        {
            this.type = type;
            this.shape = shape;
            this.elementOrder = elementOrder;
            this.spacing = spacing;
        }

        // Irregular mesh with the given element size.
        public LPIVolumeMesh(string name, VolumeMeshType type, VolumeMeshShape shape, VolumeMeshElementOrder elementOrder, double elementSize)
            : this(name, type, shape, elementOrder, new LPIVolumeMeshSpacing(false))
        {
            this.elementSize = elementSize;
        }

        public VolumeMeshType type { get; }
        public VolumeMeshShape shape { get; }
        public VolumeMeshElementOrder elementOrder { get; }
        public LPIVolumeMeshSpacing spacing { get; }
        public double elementSize { get; }

        public static VolumeMeshShape[] getAllowedShapesFor(VolumeMeshType type)
        {
            return new[] { VolumeMeshShape.Tet, VolumeMeshShape.Pent, VolumeMeshShape.Hex };
        }

        public static VolumeMeshElementOrder[] getAllowedElementOrdersFor(VolumeMeshType type)
        {
            return new[] { VolumeMeshElementOrder.FirstOrder, VolumeMeshElementOrder.SecondOrder };
        }

        public static VolumeMeshType getDefaultType()
        {
            return VolumeMeshType.Solid;
        }

        // Only hexahedra and pentahedra can be meshed regularly (by divisions).
        public static bool shapeAllowsRegular(VolumeMeshType type, VolumeMeshShape shape)
        {
            return shape != VolumeMeshShape.Tet;
        }
    }

    public abstract class LPIGeometricAttribute : LPIAttribute
    {
        protected LPIGeometricAttribute(string name) : base(name)
        {
        }
    }

    // Line geometric attribute: the section along the line and its eccentricities ey, ez.
    public class LPIGeometricLine : LPIGeometricAttribute
    {
        public LPIGeometricLine(string name, LPISection section) : base(name)
        {
            startSection = section;
        }

        public LPISection startSection { get; }
        public double ey { get; private set; }
        public double ez { get; private set; }

        public void setEccentricity(double ey, double ez)
        {
            this.ey = ey;
            this.ez = ez;
        }
    }

    public class LPIGeometricSurface : LPIGeometricAttribute
    {
        public LPIGeometricSurface(double thickness, double eccentricity, string name) : base(name)
        {
            this.thickness = thickness;
            this.eccentricity = eccentricity;
        }

        public double thickness { get; }
        public double eccentricity { get; }
    }

    // Load values: Fx, Fy, Fz, Mx, My, Mz (global).
    public abstract class LPILoad : LPIAttribute
    {
        protected LPILoad(double[] loadValues, string name) : base(name)
        {
            this.loadValues = loadValues;
        }

        public double[] loadValues { get; }
    }

    public class LPIConcentratedPointLoad : LPILoad
    {
        public LPIConcentratedPointLoad(double[] loadValues, string name) : base(loadValues, name)
        {
        }
    }

    public class LPIGlobalDistributedLineLoad : LPILoad
    {
        public LPIGlobalDistributedLineLoad(double[] loadValues, string name) : base(loadValues, name)
        {
        }
    }

    public class LPIGlobalDistributedAreaLoad : LPILoad
    {
        public LPIGlobalDistributedAreaLoad(double[] loadValues, string name) : base(loadValues, name)
        {
        }
    }

    // One state per freedom (u, v, w, thx, thy, thz); spring stiffnesses for the Spring freedoms.
    public class LPISupport : LPIAttribute
    {
        public LPISupport(SupportState[] supportStates, double[] springStiffnesses, string name) : base(name)
        {
            this.supportStates = supportStates;
            this.springStiffnesses = springStiffnesses;
        }

        public SupportState[] supportStates { get; }
        public double[] springStiffnesses { get; }
        public bool hasSpring => supportStates.Any(s => s == SupportState.Spring);
        // Set on the copy held by a support assignment.
        public LPISupportSpringDistribution springDistributionType { get; private set; } = LPISupportSpringDistribution.TOTAL;

        internal LPISupport withSpringDistribution(LPISupportSpringDistribution distribution)
        {
            var copy = (LPISupport)deepCopy();
            copy.springDistributionType = distribution;
            return copy;
        }
    }

    // loadcaseName null: the support applies in every loadcase.
    public class LPISupportAssignment : LPIValueObject
    {
        public LPISupportAssignment(LPISupport support, string loadcaseName, LPISupportSpringDistribution springDistribution)
        {
            this.support = support.withSpringDistribution(springDistribution);
            this.loadcaseName = loadcaseName;
        }

        public LPISupport support { get; }
        public string loadcaseName { get; }
    }

    // Which loadcases a load assignment applies to.
    public abstract class LPILoadcaseAssignmentScope : LPIValueObject
    {
    }

    public class LPILoadcaseAssignmentScopeSpecific : LPILoadcaseAssignmentScope
    {
        public LPILoadcaseAssignmentScopeSpecific(string loadcaseName)
        {
            this.loadcaseName = loadcaseName;
        }

        public string loadcaseName { get; }

        public override string ToString()
        {
            return $"Loadcase {loadcaseName}";
        }
    }

    // Every loadcase of an analysis.
    public class LPILoadcaseAssignmentScopeAll : LPILoadcaseAssignmentScope
    {
        public LPILoadcaseAssignmentScopeAll(string analysisName)
        {
            this.analysisName = analysisName;
        }

        public string analysisName { get; }

        public override string ToString()
        {
            return $"All loadcases of {analysisName}";
        }
    }

    // From a loadcase on (to the end of its analysis) or from one loadcase to another of the same analysis.
    public class LPILoadcaseAssignmentScopeRange : LPILoadcaseAssignmentScope
    {
        public LPILoadcaseAssignmentScopeRange(string fromLoadcase)
        {
            this.fromLoadcase = fromLoadcase;
        }

        public LPILoadcaseAssignmentScopeRange(string fromLoadcase, string toLoadcase)
        {
            this.fromLoadcase = fromLoadcase;
            this.toLoadcase = toLoadcase;
        }

        public string fromLoadcase { get; }
        public string toLoadcase { get; }

        public override string ToString()
        {
            return toLoadcase == null ? $"Loadcases from {fromLoadcase}" : $"Loadcases {fromLoadcase} to {toLoadcase}";
        }
    }

    public class LPILoadAssignment : LPIValueObject
    {
        public LPILoadAssignment(LPILoad load, LPILoadcaseAssignmentScope loadcaseScope)
        {
            this.load = load;
            loadAssignmentScope = loadcaseScope;
        }

        public LPILoad load { get; }
        public LPILoadcaseAssignmentScope loadAssignmentScope { get; }
    }

    public class LPIActivate : LPIAttribute
    {
        public LPIActivate(string name) : base(name)
        {
        }
    }

    public class LPIDeactivate : LPIAttribute
    {
        public LPIDeactivate(string name, DeactivateMethod deactivateMethod) : base(name)
        {
            this.deactivateMethod = deactivateMethod;
        }

        public DeactivateMethod deactivateMethod { get; }
    }

    // An attribute that already exists in the LORVILOR model: its type, its name and the assignment script.
    public class LPIReferredAttribute : LPIValueObject
    {
        public LPIReferredAttribute(string name, string type, string assignLpi)
        {
            this.name = name;
            this.type = type;
            this.assignLpi = assignLpi;
        }

        public string name { get; }
        public string type { get; }
        public string assignLpi { get; }

        public override string ToString()
        {
            return $"Referred {type} \"{name}\"";
        }
    }

    // User script: defineLpi defines the attribute, assignLpi assigns it to the member's geometry.
    public class LPICustomAttribute : LPIValueObject
    {
        public LPICustomAttribute(string defineLpi, string assignLpi)
        {
            this.defineLpi = defineLpi;
            this.assignLpi = assignLpi;
        }

        public string defineLpi { get; }
        public string assignLpi { get; }

        public override string ToString()
        {
            return "Custom attribute";
        }
    }

    public class LPITendonProfile : LPIAttribute
    {
        public LPITendonProfile(string name, LPICurve profile) : base(name)
        {
            this.profile = profile;
        }

        public LPICurve profile { get; }
    }

    // Utility: slices of beam/shell results along a set of line members.
    public class LPIBeamShellSliceResultants : LPIValueObject
    {
        public LPIBeamShellSliceResultants(string name, LPIBeamShellSliceSpacing spacing, string sliceLocations, bool atNeutralAxis, string extent)
        {
            this.name = name;
            this.spacing = spacing;
            this.sliceLocations = sliceLocations;
            this.atNeutralAxis = atNeutralAxis;
            this.extent = extent;
        }

        public string name { get; }
        public LPIBeamShellSliceSpacing spacing { get; }
        public string sliceLocations { get; }
        public bool atNeutralAxis { get; }
        public string extent { get; }
        public double rotation { get; set; }
        public double distanceForChainage { get; set; }
        public bool includeAdditionalSlicesAtPoints { get; set; }
        public bool smoothCorners { get; set; }
        public bool useSliceWidth { get; private set; }
        public double sliceWidth { get; private set; }
        public bool includeOnlyWholeElements { get; private set; }
        public List<LPILineMember> lines { get; private set; } = new List<LPILineMember>();

        public void enableSliceWidth(double width, bool wholeElementsOnly)
        {
            useSliceWidth = true;
            sliceWidth = width;
            includeOnlyWholeElements = wholeElementsOnly;
        }

        public void setLines(List<LPILineMember> lines)
        {
            this.lines = lines;
        }

        // Constant: spacing distances > 0; Parametric: positions in [0, 1]; both may list several values
        // separated by ';'. SpacingValues: one list of distances > 0 separated by spaces or commas.
        // Specific: one distance >= 0.
        public static void validateSpacingValue(string value, LPIBeamShellSliceSpacing spacing)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Slice location cannot be empty.");
            }
            char[] separators = spacing == LPIBeamShellSliceSpacing.SpacingValues ? new[] { ' ', ',' } : new[] { ';' };
            string[] items = value.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            if (spacing == LPIBeamShellSliceSpacing.Specific && items.Length != 1)
            {
                throw new ArgumentException("Specific spacing takes one slice location.");
            }
            foreach (string item in items)
            {
                if (!double.TryParse(item.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                {
                    throw new ArgumentException($"Slice location \"{item}\" is not a number.");
                }
                if (spacing == LPIBeamShellSliceSpacing.Parametric && (v < 0 || v > 1))
                {
                    throw new ArgumentException("Parametric slice locations must lie between 0 and 1.");
                }
                if ((spacing == LPIBeamShellSliceSpacing.Constant || spacing == LPIBeamShellSliceSpacing.SpacingValues) && v <= 0)
                {
                    throw new ArgumentException("Slice spacings must be positive.");
                }
                if (v < 0)
                {
                    throw new ArgumentException("Slice locations cannot be negative.");
                }
            }
        }
    }

    public class LPIGeometricAssignment : LPIValueObject
    {
        public LPIGeometricAssignment(LPIGeometricAttribute geometric, string analysisName)
        {
            this.geometric = geometric;
            this.analysisName = analysisName;
        }

        public LPIGeometricAttribute geometric { get; }
        public string analysisName { get; }
    }

    public class LPIMaterialAssignment : LPIValueObject
    {
        public LPIMaterialAssignment(LPIMaterial material, string analysisName)
        {
            this.material = material;
            this.analysisName = analysisName;
        }

        public LPIMaterial material { get; }
        public string analysisName { get; }
    }

    // betaAngle in degrees.
    public class LPILineMeshAssignment : LPIValueObject
    {
        public LPILineMeshAssignment(LPILineMesh mesh, double betaAngle)
        {
            this.mesh = mesh;
            this.betaAngle = betaAngle;
        }

        public LPILineMesh mesh { get; }
        public double betaAngle { get; }
    }
}
