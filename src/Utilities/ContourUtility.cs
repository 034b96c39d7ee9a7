/*
 * Picks up to two roughly horizontal, opposite boundary lines of a Brep face.
 * SelectSawCutLinesBoundingBox finds the face's outline, preferring the closed section where an
 * enlarged copy of its surface cuts the original Brep and falling back to the face's outer-loop
 * edges. It then fits a rectangle in the face plane, aligned to the longest outline curve, and
 * returns a pair of opposite sides. SelectSawCutLines instead works directly on the straight
 * outer-loop edges. Both use IsEdgeHorizontalWithin30Degrees as the filter and return the pair
 * with the higher midpoint Z first, or an empty list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace lornenor.Utilities
{
    public static class ContourUtility
    {
        /// <summary>
        /// Determines if the given direction vector is within 30 degrees of the horizontal plane (XY plane).
        /// </summary>
        public static bool IsEdgeHorizontalWithin30Degrees(Vector3d dir)
        {
            // For a unit vector, |Z| < 0.5 means the angle to the XY plane is under 30 degrees,
            // since sin 30° = 0.5. The callers unitize first. A direction at exactly 30°, such as
            // (0.866, 0, 0.5), is rejected.
            return Math.Abs(dir.Z) < 0.5;
        }

        /// <summary>
        /// True when any endpoint of one line lies within tol of any endpoint of the other, so line
        /// direction does not matter.
        /// </summary>
        public static bool AreLinesConnected(Line a, Line b, double tol = 0.01)
        {
            return a.From.DistanceTo(b.From) < tol || a.From.DistanceTo(b.To) < tol ||
                   a.To.DistanceTo(b.From) < tol || a.To.DistanceTo(b.To) < tol;
        }

        public static List<Line> SelectSawCutLinesBoundingBox(BrepFace baseFace, Brep brep, Brep originalBrep)
        {
            // The face's surface point and normal at the middle of its parameter domain become the
            // origin and normal of the local plane built later.
            double u = baseFace.Domain(0).Mid;
            double v = baseFace.Domain(1).Mid;
            Point3d pt = baseFace.PointAt(u, v);
            Vector3d normal = baseFace.NormalAt(u, v);
            normal.Unitize();

            List<Curve> boundaryCurves = new List<Curve>();

            // The untrimmed surface is scaled 10x about pt so it reaches past the solid.
            // Intersecting it with originalBrep then yields the section curves at this face's
            // surface.
            var jointBrep = baseFace.UnderlyingSurface().ToBrep();
            var scaleXform = Transform.Scale(pt, 10.0);
            jointBrep.Transform(scaleXform);
            if (Rhino.Geometry.Intersect.Intersection.BrepBrep(jointBrep, originalBrep, 0.001, out Curve[] intersectionCurves, out Point3d[] _)
                && intersectionCurves != null && intersectionCurves.Length > 0)
            {
                // The first closed intersection curve is preferred. Otherwise the curves are
                // joined and the first closed result is taken; open results are never used.
                Curve jointCurve = null;
                foreach (var crv in intersectionCurves)
                {
                    if (crv != null && crv.IsClosed)
                    {
                        jointCurve = crv;
                        break;
                    }
                }
                if (jointCurve == null)
                {
                    Curve[] joined = Curve.JoinCurves(intersectionCurves);
                    if (joined != null)
                    {
                        foreach (var jc in joined)
                        {
                            if (jc != null && jc.IsClosed)
                            {
                                jointCurve = jc;
                                break;
                            }
                        }
                    }
                }
                if (jointCurve != null)
                {
                    // The loop is broken into its segments so that the longest-curve search below
                    // compares individual sides, not the whole loop.
                    var segs = jointCurve.DuplicateSegments();
                    if (segs != null && segs.Length > 0)
                        boundaryCurves.AddRange(segs);
                    else
                        boundaryCurves.Add(jointCurve);
                }
            }

            if (boundaryCurves.Count == 0)
            {
                // Fallback: the face's outer-loop edges, looked up in brep by edge index. This
                // assumes brep is the Brep that owns baseFace.
                foreach (var trim in baseFace.OuterLoop.Trims)
                {
                    if (trim.Edge != null)
                    {
                        boundaryCurves.Add(brep.Edges[trim.Edge.EdgeIndex].EdgeCurve);
                    }
                }
            }

            if (boundaryCurves.Count == 0)
            {
                return new List<Line>();
            }

            // The longest boundary curve sets the rectangle's orientation; on a tie, the earliest
            // curve is kept.
            Curve longestCurve = null;
            double maxLen = -1.0;
            foreach (var crv in boundaryCurves)
            {
                double len = crv.GetLength();
                if (len > maxLen)
                {
                    maxLen = len;
                    longestCurve = crv;
                }
            }

            // A closed curve has no chord, so its start tangent is taken instead.
            Vector3d v1 = longestCurve.IsClosed ? longestCurve.TangentAtStart : longestCurve.PointAtEnd - longestCurve.PointAtStart;
            // The component along the face normal is removed to keep the direction in the face
            // plane. For example, v1=(1,0,1) with normal (0,0,1) becomes (1,0,0).
            v1 = v1 - (v1 * normal) * normal;
            v1.Unitize();

            Vector3d dirW, dirL;
            // A straight longest curve sets the W axis and a curved one sets the L axis. In both
            // cases W × L equals the normal, so localPlane faces the same way as the face.
            if (longestCurve.IsLinear())
            {
                dirW = v1;
                dirL = Vector3d.CrossProduct(normal, dirW);
            }
            else
            {
                dirL = v1;
                dirW = Vector3d.CrossProduct(dirL, normal);
            }
            dirW.Unitize();
            dirL.Unitize();

            Plane localPlane = new Plane(pt, dirW, dirL);

            // Each boundary curve is sampled at 33 equal-length fractions and projected into (W,
            // L) coordinates to get the rectangle's extents. Extremes between samples on curved
            // boundaries are not captured.
            double minW = double.MaxValue, maxW = double.MinValue;
            double minL = double.MaxValue, maxL = double.MinValue;
            foreach (var crv in boundaryCurves)
            {
                for (int i = 0; i <= 32; i++)
                {
                    Point3d p = crv.PointAtNormalizedLength(i / 32.0);
                    localPlane.ClosestParameter(p, out double pW, out double pL);
                    if (pW < minW) minW = pW;
                    if (pW > maxW) maxW = pW;
                    if (pL < minL) minL = pL;
                    if (pL > maxL) maxL = pL;
                }
            }

            // Corners go around the rectangle as (minW,minL), (maxW,minL), (maxW,maxL),
            // (minW,maxL). The W lines run along dirW at the min and max L, and the L lines run
            // along dirL.
            Point3d p1 = localPlane.PointAt(minW, minL);
            Point3d p2 = localPlane.PointAt(maxW, minL);
            Point3d p3 = localPlane.PointAt(maxW, maxL);
            Point3d p4 = localPlane.PointAt(minW, maxL);

            Line lineW1 = new Line(p1, p2);
            Line lineW2 = new Line(p4, p3);
            Line lineL1 = new Line(p1, p4);
            Line lineL2 = new Line(p2, p3);

            bool wHoriz = IsEdgeHorizontalWithin30Degrees(dirW);
            bool lHoriz = IsEdgeHorizontalWithin30Degrees(dirL);

            List<Line> selectedLines;
            // When both axes are near-horizontal, as on a near-flat face, the longer pair wins,
            // with ties going to the W pair. When neither axis is near-horizontal, no lines are
            // returned.
            if (wHoriz && lHoriz)
            {
                if (lineW1.Length >= lineL1.Length)
                {
                    selectedLines = new List<Line> { lineW1, lineW2 };
                }
                else
                {
                    selectedLines = new List<Line> { lineL1, lineL2 };
                }
            }
            else if (wHoriz)
            {
                selectedLines = new List<Line> { lineW1, lineW2 };
            }
            else if (lHoriz)
            {
                selectedLines = new List<Line> { lineL1, lineL2 };
            }
            else
            {
                return new List<Line>();
            }

            // This always holds here. The line with the higher midpoint Z is moved to index 0.
            if (selectedLines.Count == 2)
            {
                double z0 = (selectedLines[0].From.Z + selectedLines[0].To.Z) * 0.5;
                double z1 = (selectedLines[1].From.Z + selectedLines[1].To.Z) * 0.5;
                if (z1 > z0)
                {
                    var swap = selectedLines[0];
                    selectedLines[0] = selectedLines[1];
                    selectedLines[1] = swap;
                }
            }

            return selectedLines;
        }

        /// <summary>
        /// Collects the face's straight outer-loop edges that are within 30° of horizontal, taking
        /// the edge objects from brep by index. It returns none, one, or two of them.
        /// </summary>
        public static List<Line> SelectSawCutLines(BrepFace baseFace, Brep brep)
        {
            var loop = baseFace.OuterLoop;
            var horizontalLines = new List<Line>();

            foreach (BrepTrim trim in loop.Trims)
            {
                if (trim.Edge != null)
                {
                    BrepEdge edge = brep.Edges[trim.Edge.EdgeIndex];
                    if (edge.IsLinear())
                    {
                        Line segment = new Line(edge.PointAtStart, edge.PointAtEnd);
                        Vector3d dir = segment.Direction;
                        dir.Unitize();
                        if (IsEdgeHorizontalWithin30Degrees(dir))
                        {
                            horizontalLines.Add(segment);
                        }
                    }
                }
            }

            if (horizontalLines.Count == 0)
            {
                return new List<Line>();
            }

            var selectedLines = new List<Line>();
            if (horizontalLines.Count <= 2)
            {
                // With one or two candidates, all are kept unchecked, so the result may be a
                // single line, or two lines that share a corner.
                selectedLines.AddRange(horizontalLines);
            }
            else
            {
                // Sort by length descending
                horizontalLines.Sort((a, b) => b.Length.CompareTo(a.Length));
                // After sorting longest first, the pair is the longest line plus the first line
                // that shares no endpoint with it within 0.01. If every candidate touches the
                // longest line, only one line is returned.
                Line longest = horizontalLines[0];
                selectedLines.Add(longest);

                // Look for another line not connected to longest
                for (int i = 1; i < horizontalLines.Count; i++)
                {
                    if (!AreLinesConnected(longest, horizontalLines[i]))
                    {
                        selectedLines.Add(horizontalLines[i]);
                        break; // selected 2 lines
                    }
                }
            }

            if (selectedLines.Count == 2)
            {
                // This uses the same ordering as the bounding-box variant: the higher midpoint Z
                // comes first.
                double z0 = (selectedLines[0].From.Z + selectedLines[0].To.Z) * 0.5;
                double z1 = (selectedLines[1].From.Z + selectedLines[1].To.Z) * 0.5;
                if (z1 > z0)
                {
                    var swap = selectedLines[0];
                    selectedLines[0] = selectedLines[1];
                    selectedLines[1] = swap;
                }
            }

            return selectedLines;
        }
    }
}
