// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.AreaMassProperties of surfaces, faces and Breps
// (the curve case is in Geometry/Curves/AreaMassProperties.cs).
namespace Rhino.Geometry
{
    public sealed partial class AreaMassProperties
    {
        /// <summary>Area and centroid of a trimmed face, or of a whole untrimmed surface; exact for planes and cylinders.</summary>
        public static AreaMassProperties Compute(Surface surface)
        {
            if (surface == null)
            {
                return null;
            }
            BrepFace face = surface as BrepFace ?? Brep.FromSurface(surface.CopySurface()).m_faces[0];
            if (!BrepMass.FaceMass(face, out double area, out Point3d centroid, out _))
            {
                return null;
            }
            return new AreaMassProperties(area, centroid);
        }

        /// <summary>Total area of the Brep's faces and their area centroid.</summary>
        public static AreaMassProperties Compute(Brep brep)
        {
            if (brep == null)
            {
                return null;
            }
            double total = 0.0;
            var moment = new Vector3d(0, 0, 0);
            foreach (BrepFace face in brep.m_faces)
            {
                if (BrepMass.FaceMass(face, out double area, out Point3d centroid, out _))
                {
                    total += area;
                    moment += ((Vector3d)centroid) * area;
                }
            }
            if (!(total > 0.0))
            {
                return null;
            }
            return new AreaMassProperties(total, (Point3d)(moment / total));
        }
    }
}
