/*
 * Grasshopper wrapper for line-mesh end-release settings, where a null Value means an invalid
 * item. Duplicate returns a deep copy, so changes made downstream do not reach the original.
 * Casting out succeeds for any type that can hold the releases object.
 */
using Grasshopper.Kernel.Types;
using pelrora.Common;
using pelrora.DataModels;

namespace pelrora.Goos
{
    public class LineMeshReleasesGoo : GH_Goo<GHLineMeshReleases>
    {
        public LineMeshReleasesGoo()
        {
            this.Value = null;
        }

        public LineMeshReleasesGoo(GHLineMeshReleases releases)
        {
            this.Value = releases;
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
                return "Line mesh releases";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Defines line mesh end releases.";
            }
        }

        public override IGH_Goo Duplicate()
        {
            return new LineMeshReleasesGoo(Value.getDeepCopy());
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// A null Value still counts as a successful cast and yields the target's default.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GHLineMeshReleases)))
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
            // Always false, so nothing can be cast into this type.
            return false;
        }
    }
}
