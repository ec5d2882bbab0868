/*
 * Wraps a GHGravity in a Grasshopper goo so gravity loads can travel along wires. The goo is valid
 * only when it holds a value and duplicates through the value's getDeepCopy. CastTo can read the
 * value back out, but CastFrom always refuses, so no other data can be turned into a gravity goo.
 */
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel.Types;
using pelrora.Common;
using pelrora.DataModels;
using Rhino.Geometry;

namespace pelrora.Goos
{
    public class GravityGoo : GH_Goo<GHGravity>
    {
        public GravityGoo()
        {
            this.Value = null;
        }

        public GravityGoo(GHGravity gravity)
        {
            this.Value = gravity;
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
                return "Gravity";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Defines a gravity load.";
            }
        }

        /// <summary>
        /// Builds a new goo around the result of the value's getDeepCopy instead of sharing the
        /// same GHGravity instance.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            return new GravityGoo(Value.getDeepCopy());
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Succeeds when Q is GHGravity or one of its base types, such as object. An empty goo
        /// still returns true but yields default, so callers must check the target for null.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GHGravity)))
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
