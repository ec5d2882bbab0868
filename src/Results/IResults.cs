/*
 * Minimal shape of one result: its loadcase name and element id.
 */
namespace pelrora.Results
{
    public interface IResults
    {
        string loadcase { get; }
        long elementId { get; }
    }
}
