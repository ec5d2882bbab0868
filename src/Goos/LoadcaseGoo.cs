/*
 * Wraps an LPILoadcase with its loadcase type, optional user control text and an optional gravity
 * factor. getControlLPI merges type-specific default controls with the user text into a fresh
 * LPILoadcase named after the wrapped one and returns that loadcase's script form, leaving Value
 * unchanged. Duplicate deep-copies the loadcase and carries the other settings over, and ToString
 * summarises all of them.
 */
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel.Types;
using pelrora.Common;
using Rhino.Geometry;

namespace pelrora.Goos
{
    public class LoadcaseGoo : GH_Goo<LPILoadcase>
    {
        private LoadcaseType m_loadcaseType;
        private string m_controlLPI;
        /// <summary>
        /// Null means no gravity. The constructor never stores zero, so hasGravity is false both
        /// for a factor of 0.0 and for no factor.
        /// </summary>
        private double? m_gravityFactor;

        public LoadcaseGoo()
        {
            this.Value = null;
        }

        public LoadcaseGoo(
            LPILoadcase loadcase, LoadcaseType loadcaseType, string controlLPI, double? gravityFactor = null)
        {
            this.Value = loadcase;
            m_loadcaseType = loadcaseType;
            m_controlLPI = controlLPI;
            // A factor of 0.0 is dropped: passing 0.0 leaves hasGravity false, while 1.5 is kept
            // and later printed as ", Factor 1.5".
            if (gravityFactor.HasValue && gravityFactor != 0.0)
            {
                m_gravityFactor = gravityFactor;
            }
        }

        public override bool IsValid
        {
            get
            {
                return this.Value != null;
            }
        }

        public override string TypeName
        {
            get
            {
                return "Loadcase";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Defines a loadcase for an analysis in a LORVILOR model.";
            }
        }

        public BoundingBox ClippingBox
        {
            get
            {
                return BoundingBox.Empty;
            }
        }

        public LoadcaseType loadcaseType => m_loadcaseType;

        public string controlLPI => m_controlLPI;

        public bool hasGravity => m_gravityFactor.HasValue;

        public double? gravityFactor => m_gravityFactor;

        /// <summary>
        /// Picks default controls by type: Nonlinear uses isFirstLoadcase, EigenvalueFrequency
        /// passes the analysis with 12, and EigenvalueBuckling passes it with 1. Any other type
        /// starts from null.
        /// </summary>
        public string getControlLPI(bool isFirstLoadcase, string analysis)
        {
            string controlLPI = null;

            if (loadcaseType == LoadcaseType.Nonlinear)
            {
                controlLPI = LPILoadcase.createDefaultNonlinearControlLPI(isFirstLoadcase);
            }
            else if (loadcaseType == LoadcaseType.EigenvalueFrequency)
            {
                controlLPI = LPILoadcase.createDefaultEigenvalueFrequencyControlLPI(analysis, 12);
            }
            else if (loadcaseType == LoadcaseType.EigenvalueBuckling)
            {
                controlLPI = LPILoadcase.createDefaultEigenvalueBucklingControlLPI(analysis, 1);
            }

            // User text goes after the defaults on a new CRLF line. When there are no defaults,
            // the null interpolates as empty text, so the result begins with the line break.
            if (!string.IsNullOrEmpty(this.controlLPI))
            {
                controlLPI = $"{controlLPI}\r\n{this.controlLPI}";
            }

            // A temporary loadcase built from the name alone lets the merged controls be rendered
            // without adding them to Value.
            var loadcase = new LPILoadcase(Value.name);
            loadcase.addControls(controlLPI);
            return loadcase.getControlLPIForScript();
        }

        public override IGH_Goo Duplicate()
        {
            // m_gravityFactor is already null or nonzero, so the constructor's zero filter keeps
            // it as it is.
            return new LoadcaseGoo(Value.getDeepCopy(), m_loadcaseType, m_controlLPI, m_gravityFactor);
        }

        public override string ToString()
        {
            string boolToYesNo(bool _bool)
            {
                if (_bool)
                {
                    return "Yes";
                }
                return "No";
            }

            string result = string.Format(
                "{0}\r\n{1}\r\nControl LPI:{2}\r\nGravity:{3}",
                Value.name,
                loadcaseType,
                boolToYesNo(!string.IsNullOrEmpty(controlLPI)),
                boolToYesNo(hasGravity)
                );
            if (hasGravity)
            {
                result = $"{result}, Factor {gravityFactor}";
            }
            return result;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(LPILoadcase)))
            {
                if (Value == null)
                {
                    target = default;
                }
                else
                {
                    target = (Q)(object)Value;
                }
                return true;
            }
            target = default;
            return false;
        }

        public override bool CastFrom(object source)
        {
            return false;
        }
    }
}
