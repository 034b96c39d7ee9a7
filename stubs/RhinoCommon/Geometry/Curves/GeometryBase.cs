// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.GeometryBase, the base of curves, surfaces and breps.
namespace Rhino.Geometry
{
    public abstract class GeometryBase
    {
        /// <summary>World-aligned bounding box; exact for the geometry the stand-in supports.</summary>
        public abstract BoundingBox GetBoundingBox(bool accurate);

        /// <summary>The bounding box in the coordinates of the plane (Min/Max are plane coordinates).</summary>
        public virtual BoundingBox GetBoundingBox(Plane plane)
        {
            GeometryBase copy = Duplicate();
            if (!copy.Transform(Rhino.Geometry.Transform.PlaneToPlane(plane, Plane.WorldXY)))
            {
                return BoundingBox.Empty;
            }
            return copy.GetBoundingBox(true);
        }

        public abstract bool Transform(Transform xform);

        public bool Translate(Vector3d translationVector)
        {
            return Transform(Rhino.Geometry.Transform.Translation(translationVector));
        }

        public abstract GeometryBase Duplicate();
    }
}
