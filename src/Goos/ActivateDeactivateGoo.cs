/*
 * Grasshopper wrapper that carries an activation/deactivation definition between components, where
 * a null Value marks an empty, invalid item. Duplicate builds a new inner object from the current
 * one through its constructor. Equality and hashing delegate to the wrapped value, so two wrappers
 * compare equal when their contents do.
 */
using Grasshopper.Kernel.Types;
using pelrora.DataModels;

namespace pelrora.Goos
{
    public class ActivateDeactivateGoo : GH_Goo<GHActivateDeactivate>
    {
        public ActivateDeactivateGoo()
        {
            this.Value = null;
        }

        public ActivateDeactivateGoo(GHActivateDeactivate activateDeactivate)
        {
            this.Value = activateDeactivate;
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
                return "Activate/deactivate";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Defines an activation/deactivation of members in loadcases.";
            }
        }

        public override IGH_Goo Duplicate()
        {
            return new ActivateDeactivateGoo(new GHActivateDeactivate(Value));
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// The cast succeeds whenever the target type can hold the wrapped type, even with a null
        /// Value, in which case the target gets its default. Any other type fails and also gets
        /// default.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GHActivateDeactivate)))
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

        /// <summary>
        /// Conversion from any other object is always refused, so items come only from the
        /// constructors.
        /// </summary>
        public override bool CastFrom(object source)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            ActivateDeactivateGoo other = obj as ActivateDeactivateGoo;
            if (other is null)
                return false;

            // The static object.Equals handles nulls, so two empty wrappers compare equal, which
            // matches the hash of 0 for a null Value.
            return Equals(this.Value, other.Value);
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : Value.GetHashCode();
        }
    }
}
