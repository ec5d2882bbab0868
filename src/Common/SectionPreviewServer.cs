/*
 * Converts a section's planar surface into joined Rhino curves for previewing and for area
 * calculation. getSectionCurveFor rejects missing or invalid geometry, then passes the geometry to
 * convertSectionGeometry. Unit conversion is requested only when the section is an
 * LPILibrarySection. The converter emits the joined outer loop first and the joined inner loops
 * after it. Helpers.getSectionArea depends on that order: it treats element 0 as the boundary and
 * subtracts the area of every later curve.
 */
using BIMExport.LPIExceptions;
using BIMExport.LPIGeometry;
using BIMExport.LPIModelObjects;
using BIMExport.Logging;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using pelrora.Converter;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.UI.Controls;
using System.Collections.Generic;
using System.Linq;
using Point3d = Rhino.Geometry.Point3d;

namespace pelrora.Common
{
    internal static class SectionPreviewServer
    {
        internal static Curve[] getSectionCurveFor(LPISection section)
        {
            if (section.sectionGeometry == null || !section.sectionGeometry.isValid)
            {
                return null;
            }

            // Passing true here gives, for example, a library section converted units while any
            // other LPISection keeps its stored units.
            Curve[] sectionCurves = convertSectionGeometry(section.sectionGeometry, section is LPILibrarySection);

            return sectionCurves;
        }

        private static Curve[] convertSectionGeometry(LPIPlanarSurface geometry, bool convertUnits)
        {
            List<Curve> outCurves = new List<Curve>();
            if (!geometry.isValid)
            {
                return null;
            }

            IEnumerable<Curve> outerCurves = GeometryConversions.lpiCurvesToRhinoCurves(geometry.outerLoop.getCurves(), convertUnits: convertUnits);

            outCurves.AddRange(Curve.JoinCurves(outerCurves));

            // A null innerLoops collection is allowed and yields only the outer loop's curves.
            if (geometry.innerLoops != null)
            {
                foreach (ILPICurveLoop innerLoop in geometry.innerLoops)
                {
                    IEnumerable<Curve> innerCurves = GeometryConversions.lpiCurvesToRhinoCurves(innerLoop.getCurves(), convertUnits: convertUnits);

                    outCurves.AddRange(Curve.JoinCurves(innerCurves));
                }
            }

            return outCurves.ToArray();
        }
    }
}
