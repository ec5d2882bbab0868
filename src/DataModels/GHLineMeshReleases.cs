/*
 * Holds the end conditions for the start and the end of a line mesh. The public constructor stores
 * the objects it is given. deepCopy instead uses the private copy constructor, which passes each
 * end through Extensions.getDeepCopy rather than storing the originals directly.
 */
using BIMExport.LPIModelObjects;
using BIMExport;

namespace pelrora.DataModels
{
    public class GHLineMeshReleases : Copyable
    {
        private LPILineMeshEndConditions m_startReleases;
        private LPILineMeshEndConditions m_endReleases;

        public GHLineMeshReleases(LPILineMeshEndConditions startReleases, LPILineMeshEndConditions endReleases)
        {
            m_startReleases = startReleases;
            m_endReleases = endReleases;
        }

        private GHLineMeshReleases(GHLineMeshReleases other)
        {
            this.m_startReleases = pelrora.Common.Extensions.getDeepCopy(other.startReleases);
            this.m_endReleases = pelrora.Common.Extensions.getDeepCopy(other.endReleases);
        }

        public LPILineMeshEndConditions startReleases { get { return m_startReleases; } }
        public LPILineMeshEndConditions endReleases { get { return m_endReleases; } }

        public object deepCopy()
        {
            return new GHLineMeshReleases(this);
        }

        public override string ToString()
        {
            // Start and end print on separate lines joined by CR LF, each text coming from the
            // end-condition type's own ToString.
            return "Start:" + startReleases.ToString() + "\r\nEnd:" + endReleases.ToString();
        }
    }
}
