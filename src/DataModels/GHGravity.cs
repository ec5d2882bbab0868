/*
 * Holds a gravity factor and the name of the loadcase it applies to. As ToString shows, a null or
 * empty name stands for the whole analysis. Both fields are set once, and deepCopy returns a new
 * instance with the same values through the private copy constructor.
 */
using BIMExport;
using BIMExport.LPIModelObjects;

namespace pelrora.DataModels
{
    public class GHGravity : Copyable
    {
        private double m_factor;
        private string m_loadcase;

        public GHGravity(double factor, string loadcase)
        {
            m_factor = factor;
            m_loadcase = loadcase;
        }

        private GHGravity(GHGravity other)
        {
            m_factor = other.factor;
            m_loadcase = other.loadcase;
        }

        public double factor { get { return m_factor; } }

        public string loadcase { get { return m_loadcase; } }



        public object deepCopy()
        {
            return new GHGravity(this);
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.loadcase))
                return $"Factor:{this.factor} to {this.loadcase}";
            else
                return $"Factor:{this.factor} to entire analysis";
        }

        public override bool Equals(object obj)
        {
            var gGoo = obj as GHGravity;
            if (gGoo == null) return false;

            return MathHelpers.isEqual(this.factor, gGoo.factor) && string.Equals(this.loadcase, gGoo.loadcase);
        }

        public override int GetHashCode()
        {
            // The factor is left out of the hash. Any two instances that Equals accepts therefore
            // share a hash, whatever comparison rule MathHelpers.isEqual applies to the factors.
            return 17 + (loadcase?.GetHashCode()??0) * 31;
        }
    }
}
