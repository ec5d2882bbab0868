// Replacement of LORVILOR's BIMExport library (small working replacement): namespaces the plug-in imports
// without using anything from them (one placeholder type each).
namespace BIMExport.LPIData
{
    public static class LPIDataPlaceholder
    {
    }
}

namespace BIMExport.LPIExceptions
{
    public static class LPIExceptionsPlaceholder
    {
    }
}

namespace BIMExport.GlobalStaticData
{
    public static class GlobalStaticDataPlaceholder
    {
    }
}

namespace BIMExport.Exporter
{
    public static class ExporterPlaceholder
    {
    }
}

namespace BIMExport.Tools
{
    public static class ToolsPlaceholder
    {
    }
}

namespace BIMExport.UndoRedo
{
    public static class UndoRedoPlaceholder
    {
    }
}

namespace BIMExport.BIMModelGeneration
{
    public static class BIMModelGenerationPlaceholder
    {
    }
}

namespace BIMExport.LPIModelObjects.Results
{
    public static class ResultsPlaceholder
    {
    }
}

namespace BIMExport.LPIModelUpdater
{
    public static class LPIModelUpdaterPlaceholder
    {
    }
}

namespace BIMExport.ModellerLink.GroupAssignment
{
    public static class GroupAssignmentPlaceholder
    {
    }
}

namespace BIMExport.BasicModelObjects
{
    public static class BasicModelObjectsPlaceholder
    {
    }
}
