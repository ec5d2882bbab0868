/*
 * Wraps an LPIModelDataEx together with the GHModelData it was built from, which is exposed only
 * inside the assembly through rawModelData. The goo can be cast back to the model but cannot be
 * built from other data, and its Duplicate returns an empty goo rather than a copy.
 */
using Grasshopper.Kernel.Types;
using pelrora.Common;
using pelrora.DataModels;
using Rhino.Geometry;

namespace pelrora.Goos
{
    public class ModelGoo : GH_Goo<LPIModelDataEx>
    {
        /// <summary>
        /// Set only by the two-argument constructor; the empty constructor and Duplicate leave it
        /// null.
        /// </summary>
        private GHModelData m_rawModelData;

        public ModelGoo()
        {
            this.Value = null;
        }

        public ModelGoo(LPIModelDataEx model, GHModelData rawModelData)
        {
            this.Value = model;
            m_rawModelData = rawModelData;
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
                return "LORVILOR Model";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Defines a LORVILOR model.";
            }
        }

        public BoundingBox ClippingBox
        {
            get
            {
                return BoundingBox.Empty;
            }
        }

        internal GHModelData rawModelData => m_rawModelData;

        /// <summary>
        /// The returned goo holds neither the model nor the raw data, so its IsValid is false and
        /// CastTo on it yields default.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            // ModelGoos are created only from component outputs
            // so they don't need a duplicator
            return new ModelGoo();
        }

        public override string ToString()
        {
            return TypeName;
        }

        /// <summary>
        /// Q may be LPIModelDataEx or any type it can be assigned to; every other target gets
        /// default and false.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(LPIModelDataEx)))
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
