/*
 * Packages an area load for Grasshopper: a GHLoad, the Breps it applies to and an
 * LPILoadcaseAssignmentScope, plus the component Guid and timestamp used by IModificationAwareGoo.
 * The constructor trims the load to its first three values. Duplicate deep-copies the load and the
 * scope while sharing the same Brep list. Downstream components receive the whole goo through
 * CastTo rather than the bare load, and CastFrom never accepts input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel.Types;

using pelrora.Common;
using pelrora.DataModels;

using BIMExport.LPIModelObjects;

using Rhino.Geometry;

namespace pelrora.Goos
{
    public class AssignLoadAreaGoo : GH_Goo<GHLoad>, IModificationAwareGoo
    {
        private List<Brep> m_breps;

        private LPILoadcaseAssignmentScope m_loadcaseAssignmentScope;

        //Grasshopper component instance Guid used to determine if the underlying model should be replaced
        private Guid m_componentId;
        public Guid componentId { get { return m_componentId; } }

        //Last time when the Grasshopper model was modified used to determine if the underlying model should be replaced
        private long m_lastModified;
        public long lastModified { get { return m_lastModified; } }

        public AssignLoadAreaGoo() { this.Value = null; }

        public AssignLoadAreaGoo(
            List<Brep> breps,
            GHLoad load,
            LPILoadcaseAssignmentScope loadcaseAssignmentScope,
            Guid instanceGuid, long lastModified)
        {
            // Only the first three load values are kept: a load with values {1,2,3,4,5,6} becomes
            // {1,2,3}, and a load with fewer than three values gives a shorter array. The passed
            // GHLoad is not stored; a new GHLoad with the same name takes its place.
            this.Value = new GHLoad(load.name, load.loadValues.Take(3).ToArray());
            this.m_breps = breps;
            this.m_loadcaseAssignmentScope = loadcaseAssignmentScope;
            this.m_componentId = instanceGuid;
            this.m_lastModified = lastModified;
        }

        public List<Brep> breps { get { return m_breps; } }

        public LPILoadcaseAssignmentScope loadcaseAssignmentScope { get { return m_loadcaseAssignmentScope; } }

        public override bool IsValid => this.Value != null;
        public override string TypeName => "AssignLoadArea";
        public override string TypeDescription => "Assign an area load.";

        public override IGH_Goo Duplicate()
        {
            // The Brep list reference is passed on, so the original and the copy see the same
            // list.
            return new AssignLoadAreaGoo(
                m_breps,
                Value.getDeepCopy(), loadcaseAssignmentScope.getDeepCopy(),
                this.componentId, this.lastModified);
        }

        public override string ToString()
        {
            return $"{Value}\r\n{loadcaseAssignmentScope}";
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(AssignLoadAreaGoo)))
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
