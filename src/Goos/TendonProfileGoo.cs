/*
 * Wraps an LPITendonProfile for Grasshopper wires. The goo is valid when a profile is present,
 * duplicates through getDeepCopy and prints through the profile's own ToString. It can be cast out
 * to LPITendonProfile or its base types, but cannot be built from other data.
 */
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel.Types;
using pelrora.Common;

namespace pelrora.Goos
{
    public class TendonProfileGoo : GH_Goo<LPITendonProfile>
    {
        public TendonProfileGoo()
        {
            this.Value = null;
        }

        public TendonProfileGoo(LPITendonProfile profile)
        {
            this.Value = profile;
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
                return "Tendon profile";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Defines a tendon profile.";
            }
        }

        public override IGH_Goo Duplicate()
        {
            return new TendonProfileGoo(Value.getDeepCopy());
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// An empty goo still returns true here, with target left at default. Targets unrelated to
        /// LPITendonProfile get default and false.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(LPITendonProfile)))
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
        /// Always refuses, so Grasshopper cannot turn other data into a tendon profile through this
        /// goo.
        /// </summary>
        public override bool CastFrom(object source)
        {
            return false;
        }
    }
}
