using System;
using Rhino.Geometry;

namespace lornenor.Utilities
{
    public static class MaterialBoxAnalyzer
    {
        /// <summary>
        /// Maps the world-aligned box's three extents to length, width and thickness, always taking
        /// the smallest extent as thickness.
        /// </summary>
        public static lornenor.DataModels.MaterialDef Analyze(Brep materialBox, int origin = 5)
        {
            if (materialBox == null) throw new System.ArgumentNullException("materialBox");

            BoundingBox bbox = materialBox.GetBoundingBox(true);
            double width = bbox.Max.X - bbox.Min.X;
            double depth = bbox.Max.Y - bbox.Min.Y;
            double height = bbox.Max.Z - bbox.Min.Z;

            double length, thickness, width_actual;
            // With ties, earlier branches win; for example a 600x400x18 box gives length 600,
            // width 400, thickness 18.
            if (height <= width && height <= depth)
            {
                length = width;
                width_actual = depth;
                thickness = height;
            }
            else if (depth <= width && depth <= height)
            {
                length = width;
                width_actual = height;
                thickness = depth;
            }
            else
            {
                // Reached only when X is the strict smallest extent; length then comes from Y and
                // width from Z, regardless of which is larger.
                length = depth;
                width_actual = height;
                thickness = width;
            }

            return new lornenor.DataModels.MaterialDef(length, width_actual, thickness, origin);
        }
    }
}
