/*
 * Defines plain holders for line, point, surface and volume members, for rigid links between two
 * points, and for inspection locations. The member holders keep the references their constructors
 * receive and hand the same lists and sets back, so they share state with whoever created them.
 * GHRigidLink and GHInspectionLocation implement Copyable, and their deepCopy builds a new
 * instance; GHInspectionLocation also copies its distance arrays. The GHInspectionLocation
 * constructor overload that is used fixes the target geometry. That target then decides how the
 * object is copied, how it prints, and which field isParametric reads.
 */
using System.Collections.Generic;
using System.Linq;
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel.Types;
using pelrora.Goos;
using Rhino.Geometry;
using static pelrora.Results.Common;

namespace pelrora.DataModels {
    /// <summary>
    /// Bundles a curve with its materials, sections, line mesh, extra attributes and group names.
    /// No argument is checked, so nulls pass straight through to the getters.
    /// </summary>
    public class GHLineMember {
        private LPICurve m_curve;
        private List<MaterialGoo> m_materials;
        private List<SectionGoo> m_sections;
        private LineMeshGoo m_mesh;
        private HashSet<string> m_groupNames;
        private List<IGH_Goo> m_otherAttributes;

        public GHLineMember(LPICurve curve, List<MaterialGoo> materials, List<SectionGoo> sections, LineMeshGoo mesh, List<IGH_Goo> otherAttributes, HashSet<string> groups) {
            this.m_curve = curve;
            this.m_materials = materials;
            this.m_sections = sections;
            this.m_mesh = mesh;
            this.m_otherAttributes = otherAttributes;
            this.m_groupNames = groups;
        }

        public LPICurve curve => this.m_curve;
        /// <summary>
        /// Returns the stored list itself, so callers can change this member's materials in place.
        /// </summary>
        public List<MaterialGoo> materials => this.m_materials;
        public List<SectionGoo> sections => this.m_sections;
        public LineMeshGoo mesh => this.m_mesh;
        public List<IGH_Goo> otherAttributes => this.m_otherAttributes;
        public HashSet<string> groupNames => this.m_groupNames;

        public override string ToString() {
            return "Line member";
        }
    }

    /// <summary>
    /// Same pattern as the line member, but it holds only a point, extra attributes and group
    /// names.
    /// </summary>
    public class GHPointMember {
        private LPIPoint m_point;
        private HashSet<string> m_groupNames;
        private List<IGH_Goo> m_otherAttributes;

        public GHPointMember(LPIPoint point, List<IGH_Goo> otherAttributes, HashSet<string> groups) {
            this.m_point = point;
            this.m_otherAttributes = otherAttributes;
            this.m_groupNames = groups;
        }

        public LPIPoint point => this.m_point;
        public List<IGH_Goo> otherAttributes => this.m_otherAttributes;
        public HashSet<string> groupNames => this.m_groupNames;

        public override string ToString() {
            return "Point member";
        }
    }

    public class GHRigidLink : Copyable {
        private Point3d m_point1;
        private Point3d m_point2;

        public GHRigidLink(Point3d point1, Point3d point2) {
            this.m_point1 = point1;
            this.m_point2 = point2;
        }

        /// <summary>
        /// Point3d is a value type, so copying the two fields gives an instance that shares nothing
        /// with the source; deepCopy relies on this.
        /// </summary>
        public GHRigidLink(GHRigidLink other) {
            this.m_point1 = other.point1;
            this.m_point2 = other.point2;
        }

        public Point3d point1 => this.m_point1;
        public Point3d point2 => this.m_point2;

        public object deepCopy() {
            return new GHRigidLink(this);
        }

        public override string ToString() {
            return "Rigid link:" + point1.ToString() + " to " + point2.ToString();
        }
    }

    /// <summary>
    /// Holds a surface with its mesh, materials, surface sections, extra attributes and group
    /// names, all stored and returned by reference.
    /// </summary>
    public class GHSurfaceMember {
        private LPISurface m_surface;
        private LPISurfaceMesh m_surfaceMesh;
        private List<MaterialGoo> m_materials;
        private List<SurfaceSectionGoo> m_sections;
        private HashSet<string> m_groupNames;
        private List<IGH_Goo> m_otherAttributes;

        public GHSurfaceMember(LPISurface surface, List<MaterialGoo> materials, List<SurfaceSectionGoo> sections, LPISurfaceMesh surfaceMesh, List<IGH_Goo> otherAttributes, HashSet<string> groups) {
            this.m_surface = surface;
            this.m_materials = materials;
            this.m_sections = sections;
            this.m_surfaceMesh = surfaceMesh;
            this.m_otherAttributes = otherAttributes;
            this.m_groupNames = groups;
        }

        public LPISurface surface => this.m_surface;
        public List<MaterialGoo> materials => this.m_materials;
        public List<SurfaceSectionGoo> sections => this.m_sections;
        public LPISurfaceMesh surfaceMesh => this.m_surfaceMesh;
        public List<IGH_Goo> otherAttributes => this.m_otherAttributes;
        public HashSet<string> groupNames => this.m_groupNames;

        public override string ToString() {
            return "Surface member";
        }
    }

    /// <summary>
    /// Volume counterpart with a volume, volume mesh, materials, attributes and groups, and no
    /// section list.
    /// </summary>
    public class GHVolumeMember {
        private LPIVolume m_volume;
        private LPIVolumeMesh m_volumeMesh;
        private List<MaterialGoo> m_materials;
        private HashSet<string> m_groupNames;
        private List<IGH_Goo> m_otherAttributes;

        public GHVolumeMember(LPIVolume volume, List<MaterialGoo> materials, LPIVolumeMesh volumeMesh, List<IGH_Goo> otherAttributes, HashSet<string> groups) {
            this.m_volume = volume;
            this.m_materials = materials;
            this.m_volumeMesh = volumeMesh;
            this.m_otherAttributes = otherAttributes;
            this.m_groupNames = groups;
        }

        public LPIVolume volume => this.m_volume;
        public List<MaterialGoo> materials => this.m_materials;
        public LPIVolumeMesh volumeMesh => this.m_volumeMesh;
        public List<IGH_Goo> otherAttributes => this.m_otherAttributes;
        public HashSet<string> groupNames => this.m_groupNames;

        public override string ToString() {
            return "Volume member";
        }
    }

    /// <summary>
    /// Distances for an inspection: one array for lines, two for surfaces and three for volumes.
    /// For surfaces and volumes the arrays must be of equal length, and locationCount is the length
    /// of the U array.
    /// </summary>
    public class GHInspectionLocation : Copyable {
        private GeometryType m_target;
        private InspectionDistanceTypeLines m_distanceTypeLines;
        private InspectionDistanceTypeSurfaceVolumes m_distanceTypeSurfaceVolumes;
        private bool m_excludeRigidZones;
        /// <summary>
        /// readonly only stops the fields being reassigned. The getters return these same arrays,
        /// so callers can still change their elements.
        /// </summary>
        private readonly double[] m_distancesU;
        private readonly double[] m_distancesV;
        private readonly double[] m_distancesW;

        /// <summary>
        /// Line overload sets the target to Line. It leaves the V and W arrays null and the
        /// surface/volume distance type at its default.
        /// </summary>
        public GHInspectionLocation(InspectionDistanceTypeLines distanceType, bool excludeRigidZones, double[] distancesU) {
            this.m_distanceTypeLines = distanceType;
            this.m_excludeRigidZones = excludeRigidZones;
            this.m_distancesU = distancesU;

            this.m_target = GeometryType.Line;
        }

        /// <summary>
        /// Surface overload: U and V must have equal lengths, or an ArgumentException is thrown,
        /// and a null array throws when its Length is read. excludeRigidZones stays false.
        /// </summary>
        public GHInspectionLocation(InspectionDistanceTypeSurfaceVolumes distanceType, double[] distancesU, double[] distancesV) {
            this.m_distanceTypeSurfaceVolumes = distanceType;
            this.m_distancesU = distancesU;
            this.m_distancesV = distancesV;

            if (distancesU.Length != distancesV.Length) {
                throw new System.ArgumentException("Distance arrays must be of equal length.");
            }

            this.m_target = GeometryType.Surface;
        }

        /// <summary>
        /// Volume overload: all three arrays must share one length, so lengths 3, 3, 3 pass while
        /// 3, 3, 2 throw.
        /// </summary>
        public GHInspectionLocation(InspectionDistanceTypeSurfaceVolumes distanceType, double[] distancesU, double[] distancesV, double[] distancesW) {
            this.m_distanceTypeSurfaceVolumes = distanceType;
            this.m_excludeRigidZones = excludeRigidZones;
            this.m_distancesU = distancesU;
            this.m_distancesV = distancesV;
            this.m_distancesW = distancesW;

            if (distancesU.Length != distancesV.Length || distancesV.Length != distancesW.Length || distancesU.Length != distancesW.Length) {
                throw new System.ArgumentException("Distance arrays must be of equal length.");
            }

            this.m_target = GeometryType.Volume;
        }

        internal GeometryType target => this.m_target;
        public InspectionDistanceTypeLines distanceTypeLines => this.m_distanceTypeLines;
        public InspectionDistanceTypeSurfaceVolumes distanceTypeSurfaceVolumes => this.m_distanceTypeSurfaceVolumes;
        public bool excludeRigidZones => m_excludeRigidZones;
        public double[] distancesU => m_distancesU;
        public double[] distancesV => m_distancesV;
        public double[] distancesW => m_distancesW;
        /// <summary>
        /// Reads the U array, which every overload sets; it throws if that array was passed as
        /// null.
        /// </summary>
        internal int locationCount => m_distancesU.Length;

        /// <summary>
        /// Rebuilds through the constructor that matches the target, passing ToArray copies so the
        /// copy's arrays are independent of this instance's. The surface and volume overloads run
        /// their length checks again.
        /// </summary>
        public object deepCopy() {
            switch (this.m_target) {
                case GeometryType.Line:
                    return new GHInspectionLocation(this.m_distanceTypeLines, this.m_excludeRigidZones, this.m_distancesU.ToArray());

                case GeometryType.Surface:
                    return new GHInspectionLocation(this.m_distanceTypeSurfaceVolumes, this.m_distancesU.ToArray(), this.m_distancesV.ToArray());

                case GeometryType.Volume:
                    return new GHInspectionLocation(this.m_distanceTypeSurfaceVolumes, this.m_distancesU.ToArray(), this.m_distancesV.ToArray(), this.m_distancesW.ToArray());
            }
            // Reached only if target holds a value other than Line, Surface or Volume, and no
            // constructor here sets such a value.
            throw new System.Exception("Unexpected target type.");
        }

        public override string ToString() {
            // Axis letters are u, v, w for parametric distances and x, y, z otherwise. For
            // example, a line with ParametricStart, no rigid-zone exclusion and distances 0 and 1
            // prints "Line ParametricStart exclRigid:False u:(0,1)".
            string paramU = isParametric() ? "u" : "x";
            string paramV = isParametric() ? "v" : "y";
            string paramW = isParametric() ? "w" : "z";

            switch (this.target) {
                case GeometryType.Line:
                    return "" + target + " " + distanceTypeLines + " " +
                        $"exclRigid:{excludeRigidZones} {paramU}:({string.Join<double>(",", distancesU)})";
                case GeometryType.Surface:
                    return "" + target + " " + distanceTypeSurfaceVolumes + " " +
                        $"{paramU}:({string.Join<double>(",", distancesU)}) {paramV}:({string.Join<double>(",", distancesV)})";
                case GeometryType.Volume:
                    return "" + target + " " + distanceTypeSurfaceVolumes + " " +
                        $"{paramU}:({string.Join<double>(",", distancesU)}) {paramV}:({string.Join<double>(",", distancesV)}) {paramW}:({string.Join<double>(",", distancesW)})";
            }
            // For any other target, falls back to the default object text, the type name.
            return base.ToString();
        }

        /// <summary>
        /// Determines whether this inspection point instance has a parametric distances or not. Note, that the distances' variables will be x, y, z rather than u, v, w.
        /// </summary>
        public bool isParametric() {
            // Lines count as parametric for ParametricStart or ParametricEnd; surfaces and volumes
            // count as parametric only for Parametric.
            switch (this.target) {
                case GeometryType.Line:
                    return m_distanceTypeLines == InspectionDistanceTypeLines.ParametricStart || m_distanceTypeLines == InspectionDistanceTypeLines.ParametricEnd;
                default:
                    return m_distanceTypeSurfaceVolumes == InspectionDistanceTypeSurfaceVolumes.Parametric;
            }
        }
    }
}
