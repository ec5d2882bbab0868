/*
 * Packages a line load for Grasshopper: a GHLoad, the Curves it runs along and an
 * LPILoadcaseAssignmentScope, plus the component Guid and timestamp used by IModificationAwareGoo.
 * Unlike the area variant, the load is stored as passed in, with all of its values. Duplicate
 * deep-copies the load and the scope but shares the curve list. CastTo hands out the goo itself
 * for any compatible target type, and CastFrom never accepts input.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;

using Grasshopper.Kernel.Types;

using pelrora.Common;
using pelrora.DataModels;

using BIMExport.LPIModelObjects;

namespace pelrora.Goos
{
    public class AssignLoadLineGoo : GH_Goo<GHLoad>, IModificationAwareGoo
    {
        private List<Curve> m_curves;
        /// <summary>
        /// Each read wraps the stored list in a new read-only view. Callers cannot add or remove
        /// curves through it, but later changes to the underlying list still show through.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<Curve> curves { get { return m_curves.AsReadOnly(); } }

        private LPILoadcaseAssignmentScope m_loadcaseAssignmentScope;

        //Grasshopper component instance Guid used to determine if the underlying model should be replaced
        private Guid m_componentId;
        public Guid componentId { get { return m_componentId; } }

        //Last time when the Grasshopper model was modified used to determine if the underlying model should be replaced
        private long m_lastModified;
        public long lastModified { get { return m_lastModified; } }

        public AssignLoadLineGoo() { this.Value = null; }

        public AssignLoadLineGoo(List<Curve> curves, GHLoad load, LPILoadcaseAssignmentScope loadcaseAssignmentScope, Guid instanceGuid, long lastModified)
        {
            // The caller's GHLoad instance is kept by reference, without trimming or copying.
            this.Value = load;
            this.m_curves = curves;
            this.m_loadcaseAssignmentScope = loadcaseAssignmentScope;
            this.m_componentId = instanceGuid;
            this.m_lastModified = lastModified;
        }

        public LPILoadcaseAssignmentScope loadcaseAssignmentScope { get { return m_loadcaseAssignmentScope; } }

        public override bool IsValid => this.Value != null;
        public override string TypeName => "AssignLoadLine";
        public override string TypeDescription => "Assign a line load.";

        public override IGH_Goo Duplicate()
        {
            return new AssignLoadLineGoo(
                m_curves,
                Value.getDeepCopy(), loadcaseAssignmentScope.getDeepCopy(),
                this.componentId, this.lastModified);
        }

        public override string ToString()
        {
            return $"{Value}\r\n{loadcaseAssignmentScope}";
        }

        /// <summary>
        /// Returns true for AssignLoadLineGoo or its base types and interfaces, and sets target to
        /// default when Value is null.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(AssignLoadLineGoo)))
            {
                if (this.Value == null)
                {
                    target = default(Q);
                }
                else
                {
                    target = (Q)(object)this;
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
