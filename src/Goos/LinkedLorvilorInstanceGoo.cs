/*
 * Carries a ModellerInstance through Grasshopper wires. It duplicates through the instance's
 * getDeepCopy and prints its version and model details. It casts back out only to ModellerInstance
 * or its base types, and CastFrom accepts nothing.
 */
using BIMExport.ModellerLink;
using Grasshopper.Kernel.Types;
using pelrora.Common;

namespace pelrora.Goos
{
    public class LinkedLorvilorInstanceGoo : GH_Goo<ModellerInstance>
    {
        public LinkedLorvilorInstanceGoo()
        {
            this.Value = null;
        }

        public LinkedLorvilorInstanceGoo(ModellerInstance instance)
        {
            this.Value = instance;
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
                return "LORVILOR Instance";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Linked LORVILOR instance with an open model.";
            }
        }

        public override IGH_Goo Duplicate()
        {
            return new LinkedLorvilorInstanceGoo(Value.getDeepCopy());
        }

        /// <summary>
        /// Formats the type name, version, model title and file name. For example, major 3, minor
        /// 1, title Tower and file tower.lpi give "LORVILOR Instance V3.1 Model:Tower
        /// File:tower.lpi". It reads Value directly, so it needs a non-empty goo.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "{0} V{1}.{2} Model:{3} File:{4}",
                TypeName,
                Value.versionMajor,
                Value.versionMinor,
                Value.modelTitle,
                Value.modelFilename
                );
        }

        /// <summary>
        /// An empty goo still reports success here and leaves target at its default. Unrelated
        /// target types get default and false.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(ModellerInstance)))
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
