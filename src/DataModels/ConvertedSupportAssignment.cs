/*
 * Pairs a support definition with the geometry it is assigned to, plus the kind of assignment
 * target and that target's name. The abstract base stores the support, target kind and name. Its
 * constructor is protected, so only the curve, point and surface subclasses can be created. Fields
 * are assigned only in constructors and read through internal getters, even though the classes
 * themselves are public.
 */
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;

namespace pelrora.DataModels
{
    public abstract class ConvertedSupportAssignment
    {
        private LPISupport m_support;
        /// <summary>
        /// The constructor stores whatever string it is given, including null, with no check
        /// against the target kind.
        /// </summary>
        private string m_targetName;
        private SupportAssignmentTarget m_assignmentTarget;

        protected ConvertedSupportAssignment(LPISupport support, SupportAssignmentTarget assignmentTarget, string targetName)
        {
            m_support = support;
            m_assignmentTarget = assignmentTarget;
            m_targetName = targetName;
        }

        internal LPISupport support { get { return m_support; } }
        internal SupportAssignmentTarget assignmentTarget { get { return m_assignmentTarget; } }
        internal string targetName { get { return m_targetName; } }
    }

    /// <summary>
    /// The geometry comes first in the argument list; the other three arguments are passed
    /// unchanged to the base constructor.
    /// </summary>
    public class ConvertedSupportAssignmentLine : ConvertedSupportAssignment
    {
        LPICurve m_curve;

        public ConvertedSupportAssignmentLine(LPICurve curve, LPISupport support, SupportAssignmentTarget assignmentTarget, string targetName) : base(support, assignmentTarget, targetName)
        {
            m_curve = curve;
        }

        internal LPICurve curve { get { return m_curve; } }
    }

    public class ConvertedSupportAssignmentPoint : ConvertedSupportAssignment
    {
        LPIPoint m_point;

        public ConvertedSupportAssignmentPoint(LPIPoint point, LPISupport support, SupportAssignmentTarget assignmentTarget, string targetName) : base(support, assignmentTarget, targetName)
        {
            m_point = point;
        }

        internal LPIPoint point { get { return m_point; } }
    }

    public class ConvertedSupportAssignmentSurface : ConvertedSupportAssignment
    {
        LPISurface m_surface;

        public ConvertedSupportAssignmentSurface(LPISurface surface, LPISupport support, SupportAssignmentTarget assignmentTarget, string targetName) : base(support, assignmentTarget, targetName)
        {
            m_surface = surface;

        }

        internal LPISurface surface { get { return m_surface; } }
    }
}
