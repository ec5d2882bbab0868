using System.Collections.Generic;
using System.Linq;
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using Rhino.Geometry;

namespace pelrora.DataModels {
    public class LPIModelDataEx {
        private LPIModelData m_lpiModelData;
        private Dictionary<LPISurface, BrepFace> m_surfaceMap;
        private Dictionary<LPICurve, Rhino.Geometry.Curve> m_curveMap;

        public LPIModelDataEx(LPIModelData modelData, Dictionary<LPICurve, Rhino.Geometry.Curve> curveMap, Dictionary<LPISurface, BrepFace> surfaceMap) {
            this.m_lpiModelData = modelData;
            this.m_surfaceMap = surfaceMap;
            this.m_curveMap = curveMap;
        }

        public LPIModelData lpiModelData => this.m_lpiModelData;
        public List<int> selectedLineMemberIds { get; set; }

        /// <summary>
        /// Returns null when the surface has no entry, so callers must handle a missing face.
        /// </summary>
        public BrepFace getRhinoFaceFor(LPISurface surface) {
            if (this.m_surfaceMap.ContainsKey(surface)) {
                return this.m_surfaceMap[surface];
            }

            // This can be null as the Dictionary has not been populated yet!
            return null;
        }

        /// <summary>
        /// Tries progressively broader lookups and returns null when no stored curve matches in
        /// either direction.
        /// </summary>
        public Rhino.Geometry.Curve getRhinoCurveFor(LPICurve curve) {
            // First check if the dictionary has an exact match of the curve
            if (this.m_curveMap.ContainsKey(curve)) {
                return this.m_curveMap[curve];
            }

            // Maybe it is reversed. Check if the dictionary contains the reversed curve
            LPICurve reversedCurve = curve.getReversed();
            if (this.m_curveMap.ContainsKey(reversedCurve)) {
                return this.m_curveMap[reversedCurve];
            }

            // If we still didn't find any match, then we might have to iterate through the dictionary and perform a full compare
            List<LPICurve> keyList = this.m_curveMap.Keys.ToList();
            LPICurve key = keyList.FirstOrDefault(k => k.Equals(curve));
            if (key != null) {
                return this.m_curveMap[key];
            }

            key = keyList.FirstOrDefault(k => k.Equals(reversedCurve));
            if (key != null) {
                return this.m_curveMap[key];
            }

            // Unable to find the curve in the dictionary. Return null
            return null;
        }
    }
}
