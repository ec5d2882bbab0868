/*
 * Wraps a GHInspectionLocation as Grasshopper goo. Duplicate stores a copy made by
 * Extensions.getDeepCopy, and ToString shows the wrapped location's own text. Casting works only
 * outward, to the wrapped type or its bases, and CastFrom always refuses.
 */
using DataModels = pelrora.DataModels;

namespace pelrora.Goos
{
    public class InspectionLocationGoo : Grasshopper.Kernel.Types.GH_Goo<DataModels.GHInspectionLocation>
    {
        public InspectionLocationGoo() { this.Value = null; }

        public InspectionLocationGoo(DataModels.GHInspectionLocation inspectionLocation)
        {
            this.Value = inspectionLocation;
        }

        public override bool IsValid { get { return Value != null; } }

        public override string TypeName { get { return "Inspection location"; } }

        public override string TypeDescription { get { return "Defines an inspection location for results extraction."; } }

        public override Grasshopper.Kernel.Types.IGH_Goo Duplicate()
        {
            return (new InspectionLocationGoo(pelrora.Common.Extensions.getDeepCopy<DataModels.GHInspectionLocation>(this.Value)));
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public override bool CastTo<Q>(ref Q target)
        {
            // A requested type of GHInspectionLocation, one of its bases, or object passes. Any
            // other type sets target to default and reports failure.
            if (typeof(Q).IsAssignableFrom(typeof(DataModels.GHInspectionLocation)))
            {
                if (this.Value == null) { target = default(Q); }
                else { target = (Q)(object)this.Value; }
                return true;
            }
            target = default(Q);
            return false;
        }

        public override bool CastFrom(object source) { return false; }
    }
}
