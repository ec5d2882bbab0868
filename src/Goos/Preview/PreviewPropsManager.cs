/*
 * Draws small symbol props (text, springs, arrows, spirals and arcs) into a Grasshopper preview
 * pipeline at a size fixed on screen rather than in world units. Each size starts as a screen
 * measure, is multiplied by the global scale, and is converted to world units at the drawn point
 * by screenToWorldSize. Props therefore keep their apparent size as the view zooms. Line thickness
 * is worked out once in the constructor from the same scale. Every draw call uses the pipeline and
 * viewport from the preview arguments given at construction.
 */
using BIMExport.LPIModelObjects;
using BIMExport.Tools;
using Grasshopper;
using Grasshopper.Kernel;
using pelrora.Common;
using pelrora.DataModels;
using Rhino;
using Rhino.Geometry;
using System;
using System.Linq;

namespace pelrora.Goos.Preview
{
    class PreviewPropsManager
    {
        private const int PROP_LINE_THICKNESS = 3;
        private const int PROP_LINE_THICKNESS_MAX = 5;
        private const int PROP_LINE_THICKNESS_MIN = 1;
        private const int PROP_TEXT_HEIGHT = 13;
        private const double PROP_SPRING_RADIUS = 7.2;
        private const double PROP_PLANAR_SPIRAL_RADIUS = 13.5;
        private const double PROP_ARC_RADIUS_SCREEN_SIZE = 13.5;
        private const double PROP_ARROWHEAD_SCREEN_SIZE = 13.5;

        private const double PROP_ARC_ARROWHEAD_WORLD_SIZE = 8;

        /// <summary>
        /// Multiplies every screen size, the text height and the base line thickness; a value of 1
        /// keeps the base constants as they are.
        /// </summary>
        private double m_globalScale;
        private int m_renderThickness;

        GH_PreviewWireArgs m_previewArgs;

        public PreviewPropsManager(GH_PreviewWireArgs args, double globalScale)
        {
            m_globalScale = globalScale;
            m_previewArgs = args;
            m_renderThickness = getRenderThickness(globalScale);
        }

        internal void draw2dText(string text, Point3d point, System.Drawing.Color color)
        {
            // Example: a scale of 1.5 gives 13 × 1.5 = 19.5, which rounds to a height of 20.
            int height = (int)Math.Round(PROP_TEXT_HEIGHT * m_globalScale);
            m_previewArgs.Pipeline.Draw2dText(text, color, point, true, height);
        }

        internal void drawSpringProp(Point3d point, Vector3d direction, System.Drawing.Color color)
        {

            //Setting up orientation for the spiral preview
            double worldRadius = screenToWorldSize(point, PROP_SPRING_RADIUS);

            Point3d axisReference = point;
            // The start point is offset perpendicular to the axis only when direction is exactly a
            // unit X, Y or Z vector, using Z for the first two and X for the third. Any other
            // direction, including a negative axis, leaves the start point at point itself.
            if (direction.X == 1) axisReference = point + new Vector3d(0, 0, 1) * worldRadius;
            else if (direction.Y == 1) axisReference = point + new Vector3d(0, 0, 1) * worldRadius;
            else if (direction.Z == 1) axisReference = point + new Vector3d(1, 0, 0) * worldRadius;


            // With equal start and end radius, the result is a helix of three turns about
            // -direction that rises one world radius per turn.
            var spiral = NurbsCurve.CreateSpiral(
                                                point,                     // center of spiral axis
                                                -direction,              // directional axis of spiral
                                                axisReference,                   // start point
                                                worldRadius,                    // start radius
                                                3.0,                      // number of turns from start point to end point
                                                worldRadius,              // end radius
                                                worldRadius                // climb per turn, the height increase with each turn
                                                );

            m_previewArgs.Pipeline.DrawCurve(spiral, color, m_renderThickness);
        }

        internal void drawArrowProp(Point3d point, Vector3d direction, System.Drawing.Color color)
        {
            // The tail ends at point, so the arrowhead sits on point and the tail extends back
            // against direction. The tail's world length equals the converted size only when
            // direction is a unit vector.
            double worldArrowLength = screenToWorldSize(point, 27.675);
            Point3d arrowStartPoint = point - direction * worldArrowLength;
            Line arrowTailLine = new Line(arrowStartPoint, point);
            m_previewArgs.Pipeline.DrawLine(arrowTailLine, color, m_renderThickness);

            m_previewArgs.Pipeline.DrawArrowHead(point, direction, color, PROP_ARROWHEAD_SCREEN_SIZE * m_globalScale, 0);
        }

        internal void drawPlanarSpiral(Point3d point, Vector3d normal, System.Drawing.Color color)
        {
            //Setting up orientation for the planar spiral preview
            double worldRadius = screenToWorldSize(point, PROP_PLANAR_SPIRAL_RADIUS);

            Point3d axisReference = point;
            // Uses the same axis-aligned offsets as the spring, so any other normal leaves the
            // start point at point.
            if (normal.X == 1) axisReference = point + new Vector3d(0, 0, 1) * worldRadius;
            else if (normal.Y == 1) axisReference = point + new Vector3d(0, 0, 1) * worldRadius;
            else if (normal.Z == 1) axisReference = point + new Vector3d(1, 0, 0) * worldRadius;

            // The spiral runs about normal with zero start and end radius, 2.0 - 0.3 = 1.7 twists,
            // and a climb of one world radius per turn.
            var spiral = NurbsCurve.CreateSpiral(
                        point,
                        normal,
                        axisReference,
                        0.0,                      // start radius
                        2.0-0.3,                  // twists
                        0.0,                      // end radius
                        worldRadius               // climb per turn
                        );

            m_previewArgs.Pipeline.DrawCurve(spiral, color, m_renderThickness);
        }

        internal void drawArcWithArrow(Point3d point, Vector3d normal, System.Drawing.Color color)
        {
            //Setting up orientation for the arc preview
            double worldArcRadius = screenToWorldSize(point, PROP_ARC_RADIUS_SCREEN_SIZE);
            Plane arcPlane = new Plane(point, normal);
            // The last argument is the sweep angle in radians, so the arc covers 4.0 rad around
            // point, in the plane whose normal is normal.
            Arc arcPreview = new Arc(arcPlane, worldArcRadius, 4.0);
            m_previewArgs.Pipeline.DrawArc(arcPreview, color, m_renderThickness);

            // The chord from angle 2.5 to angle 3.0 stands in for the tangent. The arrowhead at
            // angle 3.0 therefore points toward increasing angle, and sits short of the arc's end
            // at 4.0.
            Vector3d arcTangentDir = arcPreview.PointAt(3.0) - arcPreview.PointAt(2.5);
            // This size goes in the same argument position as the straight arrow's head size and
            // is also scaled by the global scale, with 0 as the last argument.
            m_previewArgs.Pipeline.DrawArrowHead(arcPreview.PointAt(3.0), arcTangentDir, color, PROP_ARC_ARROWHEAD_WORLD_SIZE * m_globalScale, 0);
        }

        private double screenToWorldSize(Point3d point, double screenSize)
        {
            double worldSize;
            // The out value is screen pixels per world unit at that point, so dividing a pixel
            // size by it gives world units. Example: 7.2 px at scale 1, where one unit spans 2 px,
            // gives 3.6 units.
            m_previewArgs.Viewport.GetWorldToScreenScale(point,
                                                         out worldSize);

            return (screenSize * m_globalScale) / worldSize;
        }

        private int getRenderThickness(double scale)
        {
            // Scales the base thickness of 3, clamps it to the range 1 to 5, then rounds. Scale 2
            // gives 6, clamped to 5; scale 0.2 gives 0.6, raised to 1; scale 1.2 gives 3.6,
            // rounded to 4.
            double currentThickness = Math.Max(PROP_LINE_THICKNESS_MIN, Math.Min(PROP_LINE_THICKNESS_MAX, PROP_LINE_THICKNESS * scale));
            return (int)Math.Round(currentThickness);
        }
    }
}
