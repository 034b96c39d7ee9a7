// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Collections.Point3dList, a growable list of points.
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Collections
{
    public class Point3dList : List<Point3d>
    {
        public Point3dList()
        {
        }

        public Point3dList(int initialCapacity)
            : base(initialCapacity)
        {
        }

        public Point3dList(IEnumerable<Point3d> collection)
            : base(collection)
        {
        }

        public Point3dList(params Point3d[] initialPoints)
            : base(initialPoints)
        {
        }

        /// <summary>First point, or Unset when the list is empty.</summary>
        public Point3d First => Count > 0 ? this[0] : Point3d.Unset;

        /// <summary>Last point, or Unset when the list is empty.</summary>
        public Point3d Last => Count > 0 ? this[Count - 1] : Point3d.Unset;

        public BoundingBox BoundingBox => new BoundingBox(this);

        public void Add(double x, double y, double z)
        {
            Add(new Point3d(x, y, z));
        }

        /// <summary>Index of the point nearest to testPoint, or -1 for an empty list.</summary>
        public int ClosestIndex(Point3d testPoint)
        {
            return ClosestIndexInList(this, testPoint);
        }

        public static int ClosestIndexInList(IList<Point3d> list, Point3d testPoint)
        {
            int best = -1;
            double bestDistance = double.MaxValue;
            for (int i = 0; i < list.Count; i++)
            {
                double d = list[i].DistanceToSquared(testPoint);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = i;
                }
            }
            return best;
        }

        public static Point3d ClosestPointInList(IList<Point3d> list, Point3d testPoint)
        {
            int i = ClosestIndexInList(list, testPoint);
            return i < 0 ? Point3d.Unset : list[i];
        }

        public void Transform(Transform xform)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] = xform * this[i];
            }
        }

        public Point3dList Duplicate()
        {
            return new Point3dList((IEnumerable<Point3d>)this);
        }
    }
}
