/*
 * Builds a multi-line tooltip text: the given description, then a comma-joined list of components
 * whose output the input accepts, then a units note only for numeric inputs.
 */
using System.Text;

namespace pelrora.Components
{
    internal static class ComponentTooltips
    {
        internal static string buildInputParameterTooltipDescription(string description, bool isNumeric, params string[] acceptsInputFromComponentNames)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(description);
            sb.AppendLine("Accepts input from: " + string.Join(", ", acceptsInputFromComponentNames));
            if (isNumeric)
            {
                sb.AppendLine("Units: Same as Rhino model.");
            }

            return sb.ToString();
        }
    }
}
