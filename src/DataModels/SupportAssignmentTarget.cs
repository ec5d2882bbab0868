/*
 * Lists where a support assignment applies: nowhere, an analysis, or a loadcase.
 */
namespace pelrora.DataModels

{
    public enum SupportAssignmentTarget
    {
        None,
        Analysis,
        Loadcase
    }
}
