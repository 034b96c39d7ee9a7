using System;
using Rhino.Geometry;

namespace lornenor.Utilities
{
    public static class MaterialBoxAnalyzer
    {
        /// <summary>
        /// Maps the world-aligned box's three extents to width, length and thickness, always taking
        /// the smallest extent as thickness.
        /// </summary>
        public static lornenor.DataModels.MaterialDef Analyze(Brep materialBox, int origin = 5)
        {
            if (materialBox == null) throw new System.ArgumentNullException("materialBox");

            BoundingBox bbox = materialBox.GetBoundingBox(true);
            double sizeX = bbox.Max.X - bbox.Min.X;
            double sizeY = bbox.Max.Y - bbox.Min.Y;
            double sizeZ = bbox.Max.Z - bbox.Min.Z;

            double width, thickness, length;
            // With ties, earlier branches win; for example a 600x400x18 box gives width 600,
            // length 400, thickness 18.
            if (sizeZ <= sizeX && sizeZ <= sizeY)
            {
                width = sizeX;
                length = sizeY;
                thickness = sizeZ;
            }
            else if (sizeY <= sizeX && sizeY <= sizeZ)
            {
                width = sizeX;
                length = sizeZ;
                thickness = sizeY;
            }
            else
            {
                // Reached only when X is the strict smallest extent; width then comes from Y and
                // length from Z, regardless of which is larger.
                width = sizeY;
                length = sizeZ;
                thickness = sizeX;
            }

            return new lornenor.DataModels.MaterialDef(width, length, thickness, origin);
        }
    }
}
