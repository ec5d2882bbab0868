/*
 * Wraps an LPIBeamShellSliceResultants value as Grasshopper goo, together with the curves it
 * relates to and a component id and modification stamp exposed as componentId and lastModified.
 * Duplicate deep-copies the wrapped value through Extensions.getDeepCopy and puts the same curves
 * into a new list, keeping the id and stamp. CastTo hands out the wrapped object itself, and
 * CastFrom never accepts input.
 */
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using DataModels = pelrora.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelrora.Goos
{
    public class BeamShellSliceResultantsGoo: Grasshopper.Kernel.Types.GH_Goo<LPIBeamShellSliceResultants>, IModificationAwareGoo
    {
        private Guid m_componentId;
        private long m_lastModified;
        private List<LPICurve> m_curves;

        public BeamShellSliceResultantsGoo()
        { this.Value = null; }

        public BeamShellSliceResultantsGoo(LPIBeamShellSliceResultants sliceResultants, List<LPICurve> curves, Guid instanceGuid, long lastModified)
        {
            Value = sliceResultants;
            m_curves = curves;
            m_componentId = instanceGuid;
            m_lastModified = lastModified;
        }

        public Guid componentId { get { return m_componentId; } }

        public long lastModified { get { return m_lastModified; } }

        /// <summary>
        /// A goo built by the parameterless constructor holds no value, so it reports itself
        /// invalid.
        /// </summary>
        public override bool IsValid { get { return Value != null; } }

        public override string TypeName { get { return "Beam/Shell slice resultants"; } }

        public override string TypeDescription { get { return "Defines a beam/shell slice resultants utility."; } }

        public IEnumerable<LPICurve> curves { get { return m_curves; } }

        public override Grasshopper.Kernel.Types.IGH_Goo Duplicate()
        {
            return new BeamShellSliceResultantsGoo(pelrora.Common.Extensions.getDeepCopy<LPIBeamShellSliceResultants>(Value), m_curves.ToList(), m_componentId, m_lastModified);
        }

        public override string ToString()
        {
            return this.TypeName;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            // The cast succeeds for the wrapped type or any type it can be assigned to, such as a
            // base class or object. With no value it still returns true, but sets target to
            // default.
            if (typeof(Q).IsAssignableFrom(typeof(LPIBeamShellSliceResultants)))
            {
                if (this.Value == null) { target = default(Q); }
                else { target = (Q)(object)this.Value; }
                return true;
            }
            target = default(Q);
            return false;
        }

        /// <summary>
        /// Returning false means this goo is never built from other data by casting.
        /// </summary>
        public override bool CastFrom(object source) { return false; }
    }
}
