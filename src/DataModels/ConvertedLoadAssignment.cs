/*
 * Pairs a structural load and its loadcase assignment scope with the geometry the load applies to.
 * An abstract base holds the load and the scope, and three subclasses each add one kind of
 * geometry: a curve, a point or a surface. Each field is set only in a constructor and read
 * through an internal getter, so these types offer no way to change an instance after creation.
 */
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;

namespace pelrora.DataModels
{
    abstract class ConvertedLoadAssignment
    {
        LPILoad m_load;
        LPILoadcaseAssignmentScope m_loadcaseScope;

        public ConvertedLoadAssignment(LPILoad load, LPILoadcaseAssignmentScope loadcaseScope)
        {
            m_load = load;
            m_loadcaseScope = loadcaseScope;
        }
        internal LPILoad load { get { return m_load; } }
        internal LPILoadcaseAssignmentScope loadcaseScope { get { return m_loadcaseScope; } }
    }

    /// <summary>
    /// The base exposes no geometry, so callers tell the geometry kind apart by which concrete
    /// subclass they hold.
    /// </summary>
    class ConvertedLoadAssignmentLine : ConvertedLoadAssignment
    {
        LPICurve m_curve;

        public ConvertedLoadAssignmentLine(LPICurve curve, LPILoad load, LPILoadcaseAssignmentScope loadcaseScope) : base(load, loadcaseScope)
        {
            m_curve = curve;
        }

        internal LPICurve curve { get { return m_curve; } }
    }

    class ConvertedLoadAssignmentPoint : ConvertedLoadAssignment
    {
        LPIPoint m_point;

        public ConvertedLoadAssignmentPoint(LPIPoint point, LPILoad load, LPILoadcaseAssignmentScope loadcaseScope) : base(load, loadcaseScope)
        {
            m_point = point;
        }

        internal LPIPoint point { get { return m_point; } }
    }

    class ConvertedLoadAssignmentSurface : ConvertedLoadAssignment
    {
        LPISurface m_surface;

        public ConvertedLoadAssignmentSurface(LPISurface surface, LPILoad load, LPILoadcaseAssignmentScope loadcaseScope) : base(load, loadcaseScope)
        {
            m_surface = surface;
        }

        internal LPISurface surface { get { return m_surface; } }
    }
}
