/*
 * Wraps an LPIVolumeMesh so it can travel along Grasshopper wires. The goo is valid when it holds
 * a mesh, duplicates through the mesh's getDeepCopy, and only casts out, never in.
 */
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel.Types;
using pelrora.Common;

namespace pelrora.Goos
{
    public class VolumeMeshGoo : GH_Goo<LPIVolumeMesh>
    {
        public VolumeMeshGoo()
        {
            this.Value = null;
        }

        public VolumeMeshGoo(LPIVolumeMesh volumeMesh)
        {
            this.Value = volumeMesh;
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
                return "Volume mesh";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Defines a volume mesh.";
            }
        }

        public override IGH_Goo Duplicate()
        {
            return new VolumeMeshGoo(Value.getDeepCopy());
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Succeeds for LPIVolumeMesh or any type it can be assigned to, such as object. An empty
        /// goo still returns true, with target at default.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(LPIVolumeMesh)))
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
        /// Always false, so no other value can be converted into a volume mesh goo.
        /// </summary>
        public override bool CastFrom(object source)
        {
            return false;
        }
    }
}
