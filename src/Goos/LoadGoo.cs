/*
 * Grasshopper wrapper that carries a load definition, where a null Value marks an invalid item.
 * Duplicate wraps a deep copy of the load, CastTo hands out the wrapped load for any compatible
 * type, and CastFrom refuses all conversions. Equals and GetHashCode defer to the wrapped load, so
 * whether a duplicate equals its source depends on the load type's own Equals.
 */
using Grasshopper.Kernel.Types;
using pelrora.Common;
using pelrora.DataModels;

namespace pelrora.Goos
{
    public class LoadGoo : GH_Goo<GHLoad>
    {
        public LoadGoo()
        {
            this.Value = null;
        }

        public LoadGoo(GHLoad load)
        {
            this.Value = load;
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
                return "Load";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Defines a load.";
            }
        }

        public override IGH_Goo Duplicate()
        {
            // The deep copy keeps downstream edits from changing the load held upstream.
            return new LoadGoo(Value.getDeepCopy());
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GHLoad)))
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

        public override bool Equals(object obj)
        {
            LoadGoo other = obj as LoadGoo;
            if (other is null)
                return false;

            return Equals(this.Value, other.Value);
        }

        public override int GetHashCode()
        {
            // The hash of 0 for an empty item pairs with Equals treating two null values as equal.
            return Value == null ? 0 : Value.GetHashCode();
        }
    }
}
