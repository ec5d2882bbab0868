// Replacement of LORVILOR's BIMExport library (small working replacement): common exception, enums, locale region, units converter.
using System;
using System.Globalization;
using BIMExport.LPIModelObjects;

namespace BIMExport.Common
{
    // A name or combination that LORVILOR's script interface does not accept.
    public class RestrictedByLPIException : Exception
    {
        public RestrictedByLPIException(string message) : base(message)
        {
        }
    }
}

namespace BIMExport.Common.Enums
{
    public enum SupportState
    {
        Free,
        Fixed,
        Spring,
        Condition
    }

    // Dimensions of the parametric sections; the names become the component's input names.
    public enum LPIParametricSectionParameterType
    {
        D,
        B,
        Bt,
        Bb,
        t,
        tf,
        tw,
        tft,
        tfb,
        L,
        r,
        rt,
        ro,
        a
    }
}

namespace BIMExport.Common.WindowsInterop
{
    public static class GeoLocation
    {
        // Region of the current culture, named as in the material library ("Europe", "UK", "USA", ...).
        public static string getRegionFromLocale()
        {
            string country;
            try
            {
                country = new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName;
            }
            catch (ArgumentException)
            {
                return "Europe";
            }
            switch (country)
            {
                case "GB": return "UK";
                case "US": return "USA";
                case "AU": return "Australia";
                default: return "Europe";
            }
        }
    }
}

namespace BIMExport.Common.PluginBase
{
    // Converts host values to the LPI unit set with fixed factors (length, force, temperature, angle).
    public class UnitsConverter
    {
        public UnitsConverter(LPIUnitSet unitSet, double lengthFactor, double forceFactor, double temperatureFactor, double angleFactor)
        {
            this.unitSet = unitSet;
            this.lengthFactor = lengthFactor;
            this.forceFactor = forceFactor;
            this.temperatureFactor = temperatureFactor;
            this.angleFactor = angleFactor;
        }

        public LPIUnitSet unitSet { get; }
        public double lengthFactor { get; }
        public double forceFactor { get; }
        public double temperatureFactor { get; }
        public double angleFactor { get; }

        public double convertLength(double length)
        {
            return length * lengthFactor;
        }
    }
}
