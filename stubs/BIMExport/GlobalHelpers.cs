// Replacement of LORVILOR's BIMExport library (small working replacement): global helpers.
using System;
using System.ComponentModel;
using System.Reflection;
using BIMExport.Geometry;

namespace BIMExport
{
    public static class GlobalHelpers
    {
        // Set by tests/QA runs: the code then skips UI windows and Modeller calls.
        public static bool qaRun = false;

        public static bool isQArun()
        {
            return qaRun;
        }

        // The [Description] text of an enum value, or its name when it has none.
        public static string getDescription(this Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            DescriptionAttribute attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute != null ? attribute.Description : name;
        }

        // Local y axis of a beam from its x axis: horizontal, perpendicular to x (global Z up);
        // vertical members take global Y.
        public static Vector3d getYaxisFromXaxisAsMidas(Vector3d x)
        {
            Vector3d xn = x.normalized();
            if (Math.Abs(xn.X) < 1e-9 && Math.Abs(xn.Y) < 1e-9)
            {
                return new Vector3d(0, 1, 0);
            }
            return new Vector3d(0, 0, 1).crossProduct(xn).normalized();
        }
    }

    public static class MathHelpers
    {
        public static double clamp(double v, double min, double max)
        {
            return v < min ? min : (v > max ? max : v);
        }

        public static int clamp(int v, int min, int max)
        {
            return v < min ? min : (v > max ? max : v);
        }

        public static float clamp(float v, float min, float max)
        {
            return v < min ? min : (v > max ? max : v);
        }

        // Equal within an absolute (dTol) or relative (rTol) tolerance.
        public static bool isEqual(double a, double b, double dTol = 1e-9, double rTol = 1e-9)
        {
            double diff = Math.Abs(a - b);
            return diff <= dTol || diff <= rTol * Math.Max(Math.Abs(a), Math.Abs(b));
        }

        public static double pow(double x, int n)
        {
            double result = 1;
            for (int i = 0; i < Math.Abs(n); i++)
            {
                result *= x;
            }
            return n < 0 ? 1 / result : result;
        }
    }
}
