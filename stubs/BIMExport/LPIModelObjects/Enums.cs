// Replacement of LORVILOR's BIMExport library (small working replacement): model enums and mesh type data.
// Enum names are stored in .gh files (ToString / Enum.TryParse): keep them.
using System;
using System.ComponentModel;

namespace BIMExport.LPIModelObjects
{
    // StaticAnalysis, MECHANICAL and MaterialStrutTieCable are three spellings of the structural category
    // used by different parts of the plug-in.
    [Flags]
    public enum LPIAnalysisCategory
    {
        [Description("Structural")] StaticAnalysis = 1,
        [Description("Structural")] MECHANICAL = StaticAnalysis,
        [Description("Structural")] MaterialStrutTieCable = StaticAnalysis,
        [Description("Plate bending")] BENDING = 2
    }

    public enum LineMeshType
    {
        ThickBeam,
        ThinBeam,
        Bar,
        GrillageBeam
    }

    public enum LineMeshElementOrder
    {
        [Description("Linear (2 nodes)")] LinearTwoNoded,
        [Description("Quadratic (3 nodes)")] QuadraticThreeNoded
    }

    public enum SurfaceMeshType
    {
        ThickShell,
        ThinShell,
        Membrane,
        ThickPlate,
        ThinPlate
    }

    public enum SurfaceMeshShape
    {
        [Description("Triangle")] Triangle,
        [Description("Quadrilateral")] Quadrilateral
    }

    public enum SurfaceMeshElementOrder
    {
        [Description("Linear")] Linear,
        [Description("Quadratic")] Quadratic
    }

    public enum VolumeMeshType
    {
        Solid
    }

    public enum VolumeMeshShape
    {
        [Description("Tetrahedron")] Tet,
        [Description("Pentahedron")] Pent,
        [Description("Hexahedron")] Hex
    }

    public enum VolumeMeshElementOrder
    {
        [Description("First order")] FirstOrder,
        [Description("Second order")] SecondOrder
    }

    public enum EndConditionType
    {
        FIXED,
        RELEASED
    }

    // TOTAL* and Distributed/Row/Grid are two spellings: point, line and area distributions of spring stiffness.
    public enum LPISupportSpringDistribution
    {
        TOTAL,
        TOTAL_BY_LENGTH,
        TOTAL_BY_AREA,
        Distributed = TOTAL,
        Row = TOTAL_BY_LENGTH,
        Grid = TOTAL_BY_AREA
    }

    public enum DeactivateMethod
    {
        [Description("Remove stiffness and redistribute forces")] Redistribute,
        [Description("Remove stiffness and forces")] Remove
    }

    // The component casts dropdown index + 1, so the first value is 1.
    public enum LPIBeamShellSliceSpacing
    {
        [Description("Constant")] Constant = 1,
        [Description("Parametric")] Parametric = 2,
        [Description("Spacing values")] SpacingValues = 3,
        [Description("Specific")] Specific = 4
    }

    public class MeshTypeData
    {
        public MeshTypeData(LPIAnalysisCategory analysisCategory, string longName)
        {
            AnalysisCategory = analysisCategory;
            LongName = longName;
        }

        // The analysis categories the mesh type may be used in.
        public LPIAnalysisCategory AnalysisCategory { get; }
        public string LongName { get; }
    }

    public static class LineMeshExtensions
    {
        public static MeshTypeData getData(this LineMeshType type)
        {
            switch (type)
            {
                case LineMeshType.ThickBeam: return new MeshTypeData(LPIAnalysisCategory.StaticAnalysis, "Thick beam");
                case LineMeshType.ThinBeam: return new MeshTypeData(LPIAnalysisCategory.StaticAnalysis, "Thin beam");
                case LineMeshType.Bar: return new MeshTypeData(LPIAnalysisCategory.StaticAnalysis, "Bar");
                default: return new MeshTypeData(LPIAnalysisCategory.BENDING, "Grillage beam");
            }
        }
    }

    public static class SurfaceMeshExtensions
    {
        public static MeshTypeData getData(this SurfaceMeshType type)
        {
            switch (type)
            {
                case SurfaceMeshType.ThickShell: return new MeshTypeData(LPIAnalysisCategory.StaticAnalysis, "Thick shell");
                case SurfaceMeshType.ThinShell: return new MeshTypeData(LPIAnalysisCategory.StaticAnalysis, "Thin shell");
                case SurfaceMeshType.Membrane: return new MeshTypeData(LPIAnalysisCategory.StaticAnalysis, "Membrane");
                case SurfaceMeshType.ThickPlate: return new MeshTypeData(LPIAnalysisCategory.BENDING, "Thick plate");
                default: return new MeshTypeData(LPIAnalysisCategory.BENDING, "Thin plate");
            }
        }
    }

    public static class VolumeMeshExtensions
    {
        public static MeshTypeData getData(this VolumeMeshType type)
        {
            return new MeshTypeData(LPIAnalysisCategory.StaticAnalysis, "Solid");
        }
    }
}
