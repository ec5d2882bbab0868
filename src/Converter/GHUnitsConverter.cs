/*
 * Converts lengths between the active Rhino document's model units and metres using Rhino's unit
 * scale, and builds a base UnitsConverter for a given LPIUnitSet.
 */
using BIMExport.Common.PluginBase;
using BIMExport.LPIModelObjects;
using System;

namespace pelrora.Converter
{
    class GHUnitsConverter : UnitsConverter
    {
        /// <summary>
        /// UnitScale returns the metres per model unit; for example, with millimetre model units,
        /// 1500 becomes 1.5.
        /// </summary>
        public static double convertLengthToM(double lengthInRhinoModelUnits)
        {
            return Rhino.RhinoMath.UnitScale(Rhino.RhinoDoc.ActiveDoc.ModelUnitSystem, Rhino.UnitSystem.Meters) * lengthInRhinoModelUnits;
        }

        public static double convertLengthMToModelUnits(double lengthM)
        {
            return Rhino.RhinoMath.UnitScale(Rhino.UnitSystem.Meters, Rhino.RhinoDoc.ActiveDoc.ModelUnitSystem) * lengthM;
        }

        /// <summary>
        /// 180 / Math.PI is the number of degrees in one radian, about 57.2958.
        /// </summary>
        public GHUnitsConverter(LPIUnitSet unitSet) : base(unitSet, 1, 1, 1, (180 / Math.PI))
        {  
        }
    }
}
