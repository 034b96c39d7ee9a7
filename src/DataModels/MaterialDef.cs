using System;

namespace lornenor.DataModels
{
    /// <summary>
    /// Defines the material dimensions, thickness, and origin placement for fabrication.
    /// </summary>
    public class MaterialDef : ICloneable
    {
        public double Width { get; set; } = 500.0;        // X extent (mm)
        public double Length { get; set; } = 500.0;        // Y extent (mm)
        public double Thickness { get; set; } = 24.0;      // Z extent (mm)
        /// <summary>
        /// The origin preset is emitted as PUOS. The default is 5.
        /// </summary>
        public int OriginNumber { get; set; } = 5;          // PUOS origin preset

        public MaterialDef() { }

        public MaterialDef(double width, double length, double thickness, int originNumber = 5)
        {
            Width = width;
            Length = length;
            Thickness = thickness;
            OriginNumber = originNumber;
        }

        public MaterialDef(MaterialDef other)
        {
            Width = other.Width;
            Length = other.Length;
            Thickness = other.Thickness;
            OriginNumber = other.OriginNumber;
        }

        public object Clone() => new MaterialDef(this);

        public override string ToString() => $"Material({Width:F1}x{Length:F1}x{Thickness:F1}mm, PUOS={OriginNumber})";
    }
}
