/*
 * Defines how inspection distances are measured. Lines can use parametric or actual distance,
 * measured from the start or the end. Surfaces and volumes use only parametric or actual. Each
 * value carries Description text.
 */
using BIMExport;
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace pelrora.DataModels
{
    public enum InspectionDistanceTypeLines
    {
        [Description("Parametric from start")]
        ParametricStart,

        [Description("Parametric from end")]
        ParametricEnd,

        [Description("Actual from start")]
        ActualStart,

        [Description("Actual from end")]
        ActualEnd
    }

    public enum InspectionDistanceTypeSurfaceVolumes
    {
        [Description("Parametric")]
        Parametric,

        [Description("Actual")]
        Actual,
    }
}
