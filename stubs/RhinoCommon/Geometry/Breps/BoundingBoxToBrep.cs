// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.BoundingBox.ToBrep (the rest of BoundingBox is in Geometry/ValueTypes).
namespace Rhino.Geometry
{
    public partial struct BoundingBox
    {
        /// <summary>
        /// The box as a closed Brep with outward normals: faces front (min y), right (max x), back (max y),
        /// left (min x), bottom (min z), top (max z). Null for an invalid or flat box.
        /// </summary>
        public Brep ToBrep()
        {
            if (!IsValid || Min.X >= Max.X || Min.Y >= Max.Y || Min.Z >= Max.Z)
            {
                return null;
            }
            Point3d a = Min, b = Max;
            var x = new Interval(a.X, b.X);
            var y = new Interval(a.Y, b.Y);
            var z = new Interval(a.Z, b.Z);
            var sides = new[]
            {
                new PlaneSurface(new Plane(new Point3d(0, a.Y, 0), Vector3d.XAxis, Vector3d.ZAxis), x, z),
                new PlaneSurface(new Plane(new Point3d(b.X, 0, 0), Vector3d.YAxis, Vector3d.ZAxis), y, z),
                new PlaneSurface(new Plane(new Point3d(0, b.Y, 0), Vector3d.XAxis, Vector3d.ZAxis), x, z),
                new PlaneSurface(new Plane(new Point3d(a.X, 0, 0), Vector3d.YAxis, Vector3d.ZAxis), y, z),
                new PlaneSurface(new Plane(new Point3d(0, 0, a.Z), Vector3d.XAxis, Vector3d.YAxis), x, y),
                new PlaneSurface(new Plane(new Point3d(0, 0, b.Z), Vector3d.XAxis, Vector3d.YAxis), x, y)
            };
            var faces = new Brep[sides.Length];
            for (int i = 0; i < sides.Length; i++)
            {
                faces[i] = sides[i].ToBrep();
            }
            double tolerance = 1e-9 * (1.0 + Diagonal.Length);
            Brep[] joined = Brep.JoinBreps(faces, tolerance);
            return joined != null && joined.Length == 1 ? joined[0] : null;
        }
    }
}
