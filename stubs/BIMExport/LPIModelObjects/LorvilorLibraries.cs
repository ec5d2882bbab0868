// Replacement of LORVILOR's BIMExport library (small working replacement): readers of the material and
// section libraries (.lsv: a '#' comment line, then one entry a line, fields separated by ';').
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BIMExport.LPIModelObjects
{
    static class LsvFile
    {
        // The entries of the file, or null when it cannot be read. An empty path means the library of the
        // installed LORVILOR, which this replacement does not have.
        public static List<string[]> read(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            return File.ReadAllLines(path)
                       .Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#"))
                       .Select(l => l.Split(';').Select(f => f.Trim()).ToArray())
                       .ToList();
        }

        public static double number(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }

    // type -> region -> standard -> grade; values in SI units.
    public static class LorvilorMaterialLibrary
    {
        static readonly List<LPILibraryMaterial> s_materials = new List<LPILibraryMaterial>();

        // append: keep the materials loaded before. False when the file is missing, malformed or empty.
        public static bool load(string path, bool append)
        {
            try
            {
                List<string[]> entries = LsvFile.read(path);
                if (entries == null || entries.Count == 0)
                {
                    return false;
                }
                var materials = entries.Select(f => new LPILibraryMaterial(f[3], f[0], f[1], f[2], f[3],
                    new LPIIsotropicMaterial(f[3], LsvFile.number(f[4]), LsvFile.number(f[5]), LsvFile.number(f[6]), LsvFile.number(f[7])))).ToList();
                if (!append)
                {
                    s_materials.Clear();
                }
                s_materials.AddRange(materials);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is IOException)
            {
                return false;
            }
        }

        public static IEnumerable<string> getMaterialTypes()
        {
            return s_materials.Select(m => m.type).Distinct().ToList();
        }

        public static IEnumerable<string> getRegionsFor(string type)
        {
            return s_materials.Where(m => m.type == type).Select(m => m.region).Distinct().ToList();
        }

        public static IEnumerable<string> getStandardsFor(string type, string region)
        {
            return s_materials.Where(m => m.type == type && m.region == region).Select(m => m.standard).Distinct().ToList();
        }

        public static IEnumerable<string> getGradesFor(string type, string region, string standard)
        {
            return s_materials.Where(m => m.type == type && m.region == region && m.standard == standard).Select(m => m.grade).Distinct().ToList();
        }

        public static LPILibraryMaterial getMaterialWith(string type, string region, string standard, string grade)
        {
            return s_materials.FirstOrDefault(m => m.type == type && m.region == region && m.standard == standard && m.grade == grade);
        }
    }

    // country -> category -> type; the shape names a parametric section (LPIParametricSection<shape>) whose
    // dimensions (m) follow in the order of its parameters.
    public static class LorvilorSectionLibrary
    {
        static readonly List<LPILibrarySection> s_sections = new List<LPILibrarySection>();

        public static bool load(string path)
        {
            try
            {
                List<string[]> entries = LsvFile.read(path);
                if (entries == null || entries.Count == 0)
                {
                    return false;
                }
                var sections = new List<LPILibrarySection>();
                foreach (string[] f in entries)
                {
                    Type shape = typeof(LPIParametricSection).Assembly.GetType(typeof(LPIParametricSection).FullName + f[3], true);
                    object[] arguments = new object[] { f[2] }.Concat(f.Skip(4).Select(v => (object)LsvFile.number(v))).ToArray();
                    var section = (LPISection)Activator.CreateInstance(shape, arguments);
                    sections.Add(new LPILibrarySection(f[2], f[0], f[1], f[2], section));
                }
                s_sections.Clear();
                s_sections.AddRange(sections);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is IOException || e is TypeLoadException || e is MissingMethodException)
            {
                return false;
            }
        }

        public static IEnumerable<string> getSectionCountries()
        {
            return s_sections.Select(s => s.country).Distinct().ToList();
        }

        public static HashSet<string> getCategoriesFor(string country)
        {
            return new HashSet<string>(s_sections.Where(s => s.country == country).Select(s => s.category));
        }

        public static HashSet<string> getTypesFor(string country, string category)
        {
            return new HashSet<string>(s_sections.Where(s => s.country == country && s.category == category).Select(s => s.type));
        }

        public static LPILibrarySection getSectionWith(string country, string category, string type)
        {
            return s_sections.FirstOrDefault(s => s.country == country && s.category == category && s.type == type);
        }
    }
}
