/*
 * Describes a drilled hole from its curves. FindMatchingDrill recognizes a circle and returns the
 * first drill whose diameter is within 0.01 of it. ComputeHoleAxis gives a unit axis and a depth,
 * either from the centroid-to-centroid vector of two curves or from one curve's plane.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using lornenor.DataModels;
using lornenor.ToolDataModels;

namespace lornenor.Utilities
{
    public static class HoleUtility
    {
        public static ToolDefinition FindMatchingDrill(Curve startCurve, List<ToolDefinition> drillTools, out Point3d circleCenter)
        {
            circleCenter = Point3d.Unset;
            // Recognition uses the active document's absolute tolerance. When the curve is not a
            // circle, circleCenter stays Unset.
            if (!startCurve.TryGetCircle(out Circle circle, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance))
                return null;

            circleCenter = circle.Center;
            double diameter = circle.Diameter;

            foreach (var tool in drillTools)
            {
                // The first matching drill in list order wins.
                if (Math.Abs(tool.Physical.Diameter - diameter) < 0.01)
                    return tool;
            }

            return null;
        }

        public static bool ComputeHoleAxis(Curve startCurve, Curve endCurve, double thickness, double marginHeight, out Vector3d holeAxis, out double depth)
        {
            holeAxis = Vector3d.Unset;
            depth = 0.0;

            if (startCurve == null) return false;

            if (endCurve != null)
            {
                // Blind/through hole from curve pair
                var amp1 = AreaMassProperties.Compute(startCurve);
                var amp2 = AreaMassProperties.Compute(endCurve);
                if (amp1 == null || amp2 == null) return false;

                holeAxis = amp2.Centroid - amp1.Centroid;
                // For example, centroids 18 apart with margin 1 give depth 19. A single circle
                // instead gets thickness + 2 + margin, such as 18 + 2 + 1 = 21.
                depth = holeAxis.Length + marginHeight;
                holeAxis.Unitize();
            }
            else
            {
                // Single circle: assume hole goes through thickness plus margins
                depth = thickness + 2.0 + marginHeight;
                if (startCurve.TryGetPlane(out Plane plane))
                {
                    holeAxis = plane.Normal;
                }
                else
                {
                    // A non-planar single curve falls back to an axis pointing straight down.
                    holeAxis = new Vector3d(0.0, 0.0, -1.0);
                }
            }
            return true;
        }
    }
}
