// Stand-in for RhinoCommon (Rhino's SDK): Rhino.RhinoDoc, the active document and its model tolerances.
namespace Rhino
{
    public sealed class RhinoDoc
    {
        private static readonly RhinoDoc s_active = new RhinoDoc();

        private RhinoDoc()
        {
        }

        /// <summary>The document the host works in: a millimetre model with tolerance 0.001.</summary>
        public static RhinoDoc ActiveDoc => s_active;

        public double ModelAbsoluteTolerance { get; } = 0.001;
    }
}
