/*
 * Wraps a GHAnalysis value so that Grasshopper can pass it between components, and tags it with
 * the creating component's instance Guid and a modification timestamp through
 * IModificationAwareGoo. Duplicate deep-copies the analysis but keeps both tags, so a copy still
 * matches its source component. A cast only works outward, to GHAnalysis or a type it derives from
 * or implements, and CastFrom always refuses.
 */
using Grasshopper.Kernel.Types;

using pelrora.Common;
using pelrora.DataModels;

using System;

namespace pelrora.Goos
{
    public class AnalysisGoo : GH_Goo<GHAnalysis>, IModificationAwareGoo
    {
        // Grasshopper component instance Guid used to determine if the underlying model should be replaced
        private Guid m_componentId;
        public Guid componentId { get { return m_componentId; } }

        // Last time when the Grasshopper model was modified used to determine if the underlying model should be replaced
        private long m_lastModified;
        public long lastModified { get { return m_lastModified; } }

        /// <summary>
        /// Creates an empty goo whose IsValid is false because Value is null.
        /// </summary>
        public AnalysisGoo() { this.Value = null; }

        public AnalysisGoo(GHAnalysis analysis, Guid instanceGuid, long lastModified)
        {
            this.Value = analysis;
            this.m_componentId = instanceGuid;
            this.m_lastModified = lastModified;
        }

        public override bool IsValid => this.Value != null;
        public override string TypeName => "Analysis";
        public override string TypeDescription => "Defines an analysis.";

        public override IGH_Goo Duplicate()
        {
            return new AnalysisGoo(Value.getDeepCopy(), m_componentId, m_lastModified);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Succeeds when Q is GHAnalysis, object or any type that GHAnalysis derives from or
        /// implements, and hands out the stored analysis itself rather than a copy. With a null
        /// Value it still returns true but sets target to default.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GHAnalysis)))
            {
                if (this.Value == null)
                {
                    target = default(Q);
                }
                else
                {
                    target = (Q)(object)(this.Value);
                }

                return true;
            }
            else
            {
                target = default(Q);
                return false;
            }
        }

        public override bool CastFrom(object source)
        {
            return false;
        }
    }
}
