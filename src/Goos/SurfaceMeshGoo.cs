/*
 * Wraps a surface mesh so it can pass between Grasshopper components. Duplicate deep-copies the
 * mesh, CastTo unwraps it, and no cast into this type is accepted.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using BIMExport;
using BIMExport.LPIModelObjects;

using pelrora.Common;

namespace pelrora.Goos
{
	public class SurfaceMeshGoo : GH_Goo<LPISurfaceMesh>
	{
		public SurfaceMeshGoo()
		{
			Value = null;
		}
		public SurfaceMeshGoo(LPISurfaceMesh surfaceMesh)
		{
			Value = surfaceMesh;
		}

		public override bool IsValid => Value != null;

		public override string TypeName => "Surface mesh";

		public override string TypeDescription => "Defines a surface mesh.";

		public override IGH_Goo  Duplicate()
        { 
            return(new SurfaceMeshGoo(Value.getDeepCopy())); 
        }
   
		public override string ToString()
		{
			return Value.ToString();
		}

		public override bool CastTo<Q>(ref Q target)
		{
			// The cast succeeds when Q can hold an LPISurfaceMesh; an empty wrapper still returns
			// true, with a default target.
			if (typeof(Q).IsAssignableFrom(typeof(LPISurfaceMesh)))
			{
				if (Value is null)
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
