using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Geometry;

namespace lornenor.Tests
{
    /// <summary>
    /// What the tests share: the shipped tool library and the test part, a 100 x 60 x 40 block
    /// scripted as a Rhino user would (CreatePlanarBreps, CreateExtrusion, JoinBreps): a drilled
    /// through hole, a blind rectangular pocket, a round boss on top and a step along the front top
    /// edge.
    /// </summary>
    public static class TestPart
    {
        public const double Tol = 0.001;

        public static string ToolsFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools");

        // The step removes y 0..15, z 25..40. Hole: centre (85, 45), radius 4. Pocket: x 20..45,
        // y 25..50, floor at z 25. Boss: centre (60, 32), radius 8, top at z 50.
        // Faces: 0,1 sides, 2 bottom, 3 back, 4 front, 5 step floor, 6 step wall, 7 top, 8 hole,
        // 9-12 pocket walls, 13 pocket floor, 14 boss wall, 15 boss top.
        public static Brep MakeBlock()
        {
            var pieces = new List<Brep>();
            var holeCentre = new Point3d(85, 45, 0);
            var bossCentre = new Point3d(60, 32, 40);

            foreach (double x in new[] { 0.0, 100.0 })
                pieces.AddRange(Planar(Poly(P(x, 0, 0), P(x, 60, 0), P(x, 60, 40), P(x, 15, 40), P(x, 15, 25), P(x, 0, 25))));
            pieces.AddRange(Planar(Poly(P(0, 0, 0), P(100, 0, 0), P(100, 60, 0), P(0, 60, 0)), CircleAt(holeCentre, 4)));
            pieces.AddRange(Planar(Poly(P(0, 60, 0), P(100, 60, 0), P(100, 60, 40), P(0, 60, 40))));
            pieces.AddRange(Planar(Poly(P(0, 0, 0), P(100, 0, 0), P(100, 0, 25), P(0, 0, 25))));
            pieces.AddRange(Planar(Poly(P(0, 0, 25), P(100, 0, 25), P(100, 15, 25), P(0, 15, 25))));
            pieces.Add(Surface.CreateExtrusion(new LineCurve(P(0, 15, 25), P(100, 15, 25)), new Vector3d(0, 0, 15)).ToBrep());
            pieces.AddRange(Planar(
                Poly(P(0, 15, 40), P(100, 15, 40), P(100, 60, 40), P(0, 60, 40)),
                CircleAt(new Point3d(85, 45, 40), 4),
                Poly(P(20, 25, 40), P(45, 25, 40), P(45, 50, 40), P(20, 50, 40)),
                CircleAt(bossCentre, 8)));
            pieces.Add(Surface.CreateExtrusion(CircleAt(holeCentre, 4), new Vector3d(0, 0, 40)).ToBrep());
            Point3d[] floor = { P(20, 25, 25), P(45, 25, 25), P(45, 50, 25), P(20, 50, 25) };
            for (int i = 0; i < 4; i++)
                pieces.Add(Surface.CreateExtrusion(new LineCurve(floor[i], floor[(i + 1) % 4]), new Vector3d(0, 0, 15)).ToBrep());
            pieces.AddRange(Planar(Poly(floor)));
            pieces.Add(Surface.CreateExtrusion(CircleAt(bossCentre, 8), new Vector3d(0, 0, 10)).ToBrep());
            pieces.AddRange(Planar(CircleAt(bossCentre + new Vector3d(0, 0, 10), 8)));

            Brep[] joined = Brep.JoinBreps(pieces, Tol);
            return joined != null && joined.Length == 1 ? joined[0] : null;
        }

        private static Point3d P(double x, double y, double z) => new Point3d(x, y, z);

        private static Curve Poly(params Point3d[] corners) => new PolylineCurve(corners.Concat(new[] { corners[0] }));

        private static Curve CircleAt(Point3d centre, double radius) => new ArcCurve(new Circle(new Plane(centre, Vector3d.ZAxis), radius));

        private static Brep[] Planar(params Curve[] loops) => Brep.CreatePlanarBreps(loops, Tol);
    }
}
