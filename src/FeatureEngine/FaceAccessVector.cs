using Rhino.Geometry;

namespace lornenor.FeatureEngine
{
    /// <summary>
    /// Direction from which a tool reaches a face; bidirectional when it can come from either side.
    /// </summary>
    public class FaceAccessVector
    {
        public Vector3d AccessVector { get; set; }
        public bool isBidirectional { get; set; }

        public override string ToString() => $"{AccessVector} (bidirectional: {isBidirectional})";
    }
}
