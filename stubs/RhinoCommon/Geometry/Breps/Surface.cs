// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Surface, the base of plane and cylinder surfaces and Brep faces.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>
    /// A parametric surface. The stand-in knows planes (PlaneSurface) and cylinders (RevSurface); a BrepFace
    /// answers for its underlying surface.
    /// </summary>
    public abstract class Surface : GeometryBase
    {
        internal Surface()
        {
        }

        /// <summary>Parameter interval in direction 0 (u) or 1 (v).</summary>
        public abstract Interval Domain(int direction);

        public abstract Point3d PointAt(double u, double v);

        /// <summary>Unit normal: the cross product of the u and v derivatives.</summary>
        public abstract Vector3d NormalAt(double u, double v);

        /// <summary>Closest point on the untrimmed surface, as its (u,v) parameters.</summary>
        public abstract bool ClosestPoint(Point3d testPoint, out double u, out double v);

        /// <summary>direction 0: u varies and v is fixed at constantParameter; 1: v varies.</summary>
        public abstract Curve IsoCurve(int direction, double constantParameter);

        public abstract bool IsClosed(int direction);

        public abstract bool GetSurfaceSize(out double width, out double height);

        public virtual bool IsPlanar()
        {
            return TryGetPlane(out _);
        }

        public virtual bool TryGetPlane(out Plane plane)
        {
            plane = Plane.Unset;
            return false;
        }

        public virtual bool TryGetCylinder(out Cylinder cylinder)
        {
            cylinder = Cylinder.Unset;
            return false;
        }

        /// <summary>The stand-in makes no cones, so this is false for every surface it has.</summary>
        public virtual bool TryGetCone(out Cone cone)
        {
            cone = Cone.Unset;
            return false;
        }

        public bool IsCylinder()
        {
            return TryGetCylinder(out _);
        }

        /// <summary>The stand-in makes no spheres, so this is false for every surface it has.</summary>
        public bool IsSphere()
        {
            return false;
        }

        /// <summary>A one-face Brep whose face is this (untrimmed) surface.</summary>
        public virtual Brep ToBrep()
        {
            return Brep.FromSurface(CopySurface());
        }

        public override GeometryBase Duplicate()
        {
            return CopySurface();
        }

        internal abstract Surface CopySurface();

        /// <summary>Reverses the v direction over the same domain, which flips the normal.</summary>
        internal abstract void ReverseV();

        /// <summary>Lengths per unit of u and v, used to measure distances in the parameter plane.</summary>
        internal abstract void MetricScale(out double su, out double sv);

        /// <summary>The 3D curve of a line in the parameter plane (a line or arc in 3D).</summary>
        internal abstract Seg3 MapSegment(Seg2 uv);

        /// <summary>The parameter-plane line or arc of a 3D segment lying on the surface.</summary>
        internal abstract Seg2 PullbackSegment(Seg3 segment);

        /// <summary>
        /// Extrudes a profile along a direction at right angles to it: a line gives a plane surface (u along the
        /// line, v along the direction), a circle or an arc a cylinder (u the angle, v the height). Other
        /// profiles, or a direction not at right angles to the profile, give null.
        /// </summary>
        public static Surface CreateExtrusion(Curve profile, Vector3d direction)
        {
            if (profile == null || !direction.IsValid || direction.IsTiny(RhinoMath.ZeroTolerance))
            {
                return null;
            }
            List<Seg3> segs = Seg3.FromCurve(profile, RhinoMath.ZeroTolerance * 1e3);
            if (segs.Count != 1)
            {
                return null;
            }
            Seg3 s = segs[0];
            double height = direction.Length;
            Vector3d d = direction / height;
            if (!s.IsArc)
            {
                Vector3d x = s.P1 - s.P0;
                double length = x.Length;
                x = x / length;
                if (Math.Abs(x * d) > 1e-9)
                {
                    return null;
                }
                return new PlaneSurface(new Plane(s.P0, x, d), new Interval(0.0, length), new Interval(0.0, height));
            }
            if (Math.Abs(Math.Abs(s.Normal * d) - 1.0) > 1e-9)
            {
                return null;
            }
            return new RevSurface(s.Center, s.X, s.Y, s.Radius, new Interval(0.0, s.Sweep), d, new Interval(0.0, height));
        }
    }
}
