/*
 * Kinds of loadcase, each carrying a Description attribute that holds its readable display label.
 */
using System.ComponentModel;

namespace pelrora.Goos
{
    public enum LoadcaseType
    {
        [Description("Linear")]
        Linear,
        [Description("Nonlinear")]
        Nonlinear,
        [Description("Eigenvalue (frequency)")]
        EigenvalueFrequency,
        [Description("Eigenvalue (buckling)")]
        EigenvalueBuckling
    }
}
