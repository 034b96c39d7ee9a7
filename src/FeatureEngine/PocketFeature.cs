/*
 * Holds a recognized pocket's faces and fills in its missing classification from the floor
 * geometry. DetermineProperties runs in a fixed order. For a step pocket with no floor, it first
 * chooses a floor from AllFaces by how closely each face's normal lines up with ParentFace. It
 * then computes shape, type and base shape from BaseFaces[0], each only while that label is still
 * None, so labels set earlier are kept. The type test also reads PocketEdgeLoopCurve. The copy
 * constructor and Clone duplicate every geometry object and list.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lornenor.FeatureEngine
{
    /// <summary>
    /// Recognized pocket on a part: floor faces (BaseFaces), wall faces (OtherFaces) and their
    /// union (AllFaces), plus shape and type labels that DetermineProperties fills in only while
    /// they are still None.
    /// </summary>
    public class PocketFeature : IFeatureBase, ICloneable
    {
        public int Index { get; set; }
        public PocketType PocketType { get; set; } = PocketType.None;
        public PocketBaseShape PocketBaseShape { get; set; } = PocketBaseShape.None;
        public PocketShape PocketShape { get; set; } = PocketShape.None;
        public bool HasIsland { get; set; } = false;
        public double maxDepth { get; set; } = 0;
        public List<int> FaceIndices { get; set; } = new List<int>();
        public Brep ParentFace { get; set; }
        public FeatureType FeatureType { get; set; } = FeatureType.Pocket;
        public List<List<bool>> BaseFaceInnerLoopIsConcave { get; set; } = new List<List<bool>>();
        public List<Brep> BaseFaces { get; set; } = new List<Brep>();
        public List<int> BaseFacesIndices { get; set; } = new List<int>();
        public List<Brep> OtherFaces { get; set; } = new List<Brep>();
        public List<int> OtherFacesIndices { get; set; } = new List<int>();
        public List<Brep> AllFaces { get; set; } = new List<Brep>();
        public BoundingBox BoundingBox { get; set; } = BoundingBox.Empty;
        public List<int> ConnectedGeometryIndices { get; set; } = new List<int>();
        public int ParentFaceIndex { get; set; } = -1;
        public List<int> PocketEdgeLoopIndices = new List<int>();
        /// <summary>
        /// Must be a closed curve for a non-straight pocket to be labelled inclined or tapered;
        /// otherwise its area counts as 0 and the type becomes other.
        /// </summary>
        public Curve PocketEdgeLoopCurve { get; set; }
        public PocketFeature() { }

        /// <summary>
        /// Each Brep and curve is duplicated, with null entries kept as null through ?., and each
        /// list is rebuilt. Changing the copy's geometry or lists therefore does not affect the
        /// source. BoundingBox is a struct, so plain assignment copies it.
        /// </summary>
        public PocketFeature(PocketFeature other)
        {
            Index = other.Index;
            FaceIndices = new List<int>(other.FaceIndices);
            FeatureType = other.FeatureType;
            PocketType = other.PocketType;
            PocketBaseShape = other.PocketBaseShape;
            PocketShape = other.PocketShape;
            HasIsland = other.HasIsland;
            PocketEdgeLoopIndices = new List<int>(other.PocketEdgeLoopIndices);
            BaseFaces = new List<Brep>();
            foreach (Brep b in other.BaseFaces) { BaseFaces.Add(b?.DuplicateBrep()); }
            BaseFacesIndices = new List<int>(other.BaseFacesIndices);
            OtherFaces = new List<Brep>();
            foreach (Brep b in other.OtherFaces) { OtherFaces.Add(b?.DuplicateBrep()); }
            OtherFacesIndices = new List<int>(other.OtherFacesIndices);
            AllFaces = new List<Brep>();
            foreach (Brep b in other.AllFaces) { AllFaces.Add(b?.DuplicateBrep()); }
            BoundingBox = other.BoundingBox;
            ConnectedGeometryIndices = new List<int>(other.ConnectedGeometryIndices);
            maxDepth = other.maxDepth;
            ParentFaceIndex = other.ParentFaceIndex;
            ParentFace = other.ParentFace?.DuplicateBrep();
            PocketEdgeLoopCurve = other.PocketEdgeLoopCurve?.DuplicateCurve();
            BaseFaceInnerLoopIsConcave = new List<List<bool>>();
            foreach (var list in other.BaseFaceInnerLoopIsConcave) { BaseFaceInnerLoopIsConcave.Add(new List<bool>(list)); }
        }

        /// <summary>
        /// Returns object as ICloneable requires, so callers cast the result back to PocketFeature.
        /// </summary>
        public object Clone()
        {
            return new PocketFeature(this);
        }

        /// <summary>
        /// The floor search must run first, because the other three steps all need BaseFaces.Count
        /// &gt; 0. Example: a step pocket with 4 faces in AllFaces and no floor gets 1 BaseFace and
        /// 3 OtherFaces, then receives a shape and a base shape. Its type is left as step because
        /// it is not None.
        /// </summary>
        public void DetermineProperties()
        {
            // For step pockets without a known floor, the floor is found as the face whose
            // normal is best aligned with the parent face normal.
            if (PocketType == PocketType.step && BaseFaces.Count == 0 && AllFaces.Count > 0 && ParentFace != null)
            {
                FindBaseFaceByNormalAngleForStepPocket();
            }

            // Determine shape from floor if available
            if (PocketShape == PocketShape.None && BaseFaces.Count > 0)
            {
                DeterminePocketShape();
            }

            // Determine type from floor and loop geometry if available
            if (PocketType == PocketType.None && BaseFaces.Count > 0 && OtherFaces.Count > 0)
            {
                DeterminePocketType();
            }

            // Determine base shape from floor
            if (PocketBaseShape == PocketBaseShape.None && BaseFaces.Count > 0)
            {
                DeterminePocketBaseShape();
            }
        }

        /// <summary>
        /// Uses the absolute dot product, so a face whose normal points opposite to the parent's
        /// still counts as aligned. Example: parent (0,0,1) against face (0,0,-1) gives angle 0,
        /// while a side face (1,0,0) gives 90°. The strict &lt; keeps the earlier face on a tie.
        /// </summary>
        private void FindBaseFaceByNormalAngleForStepPocket()
        {
            Vector3d parentNormal = GeometryCalculations.GetFaceNormal(ParentFace);
            if (!parentNormal.IsValid) return;

            Brep bestFace = null;
            double minAngle = double.MaxValue;

            foreach (Brep face in AllFaces)
            {
                if (face == null || face.Faces.Count == 0) continue;

                Vector3d faceNormal = GeometryCalculations.GetFaceNormal(face);
                if (!faceNormal.IsValid) continue;

                // Find the face whose normal is most aligned with the parent face normal
                double dotProduct = Math.Abs(Vector3d.Multiply(parentNormal, faceNormal));
                // The clamp keeps a dot product that rounds slightly above 1 from making Math.Acos
                // return NaN, which would fail every comparison.
                double angle = Math.Acos(Math.Min(dotProduct, 1.0));

                if (angle < minAngle)
                {
                    minAngle = angle;
                    bestFace = face;
                }
            }

            if (bestFace != null)
            {
                // The chosen face moves to BaseFaces. The remaining faces are appended to any
                // existing OtherFaces, and AllFaces is rebuilt as the floor followed by the whole
                // OtherFaces list.
                BaseFaces.Add(bestFace);
                AllFaces.Remove(bestFace);
                OtherFaces.AddRange(AllFaces);
                AllFaces.Clear();
                AllFaces.Add(bestFace);
                AllFaces.AddRange(OtherFaces);
            }
        }

        /// <summary>
        /// Only the normal of the first floor face is used. Walls with no faces or with an invalid
        /// normal are skipped and so cannot break the straight test.
        /// </summary>
        private void DeterminePocketType()
        {
            if (BaseFaces.Count == 0 || OtherFaces.Count == 0) return;

            Vector3d baseNormal = GeometryCalculations.GetFaceNormal(BaseFaces[0]);
            if (!baseNormal.IsValid) return;

            // Check if all other faces are perpendicular to base (straight pocket)
            double tolerance = 0.1;
            bool isStraight = true;

            foreach (Brep face in OtherFaces)
            {
                if (face == null || face.Faces.Count == 0) continue;
                Vector3d faceNormal = GeometryCalculations.GetFaceNormal(face);
                if (!faceNormal.IsValid) continue;

                // 0.1 lets a wall lean about 5.7° away from perpendicular to the floor
                // (acos 0.1 ≈ 84.3°).
                double dotProduct = Math.Abs(Vector3d.Multiply(baseNormal, faceNormal));
                // A wall normal of (1,0,0) against a floor normal of (0,0,1) gives 0 and passes.
                // One tilted wall is enough to stop the loop and move on to the area comparison.
                if (dotProduct > tolerance) // Not perpendicular
                {
                    isStraight = false;
                    break;
                }
            }

            if (isStraight)
            {
                PocketType = PocketType.straight;
                return;
            }

            // Compare pocket edge loop area with outer loop area of base face
            // If loop is different from outer loop → tapered
            // If loop area equals base face outer loop area → inclined

            double baseFaceOuterLoopArea = GetBaseFaceOuterLoopArea();
            double pocketEdgeLoopArea = GetPocketEdgeLoopArea();

            // Either area is 0 when the loop is missing, open, or its mass properties fail. Such
            // pockets are labelled other rather than guessed.
            if (baseFaceOuterLoopArea <= 0 || pocketEdgeLoopArea <= 0)
            {
                PocketType = PocketType.other;
                return;
            }

            // Calculate area ratio
            double areaRatio = Math.Min(baseFaceOuterLoopArea, pocketEdgeLoopArea) / Math.Max(baseFaceOuterLoopArea, pocketEdgeLoopArea);
            double areaTolerance = 0.05; // 5% tolerance

            if (areaRatio >= 1.0 - areaTolerance)
            {
                // Areas are similar - inclined pocket
                PocketType = PocketType.inclined;
            }
            else
            {
                // Areas are different - tapered pocket
                PocketType = PocketType.tapered;
            }
        }

        /// <summary>
        /// Reads only the first outer loop of the first face. Each failed step breaks out of the
        /// loop and returns 0, which the caller treats as no area.
        /// </summary>
        private double GetBaseFaceOuterLoopArea()
        {
            if (BaseFaces.Count == 0) return 0;
            Brep baseFace = BaseFaces[0];
            if (baseFace == null || baseFace.Faces.Count == 0) return 0;

            var face = baseFace.Faces[0];
            foreach (var loop in face.Loops)
            {
                if (loop.LoopType == BrepLoopType.Outer)
                {
                    Curve loopCurve = loop.To3dCurve();
                    if (loopCurve == null || !loopCurve.IsClosed) break;
                    AreaMassProperties amp = AreaMassProperties.Compute(loopCurve);
                    if (amp == null) break;
                    return amp.Area;
                }
            }
            return 0;
        }

        private double GetPocketEdgeLoopArea()
        {
            if (PocketEdgeLoopCurve == null || !PocketEdgeLoopCurve.IsClosed) return 0;
            AreaMassProperties amp = AreaMassProperties.Compute(PocketEdgeLoopCurve);
            return amp != null ? amp.Area : 0;
        }

        /// <summary>
        /// Looks at the first face of the first floor Brep only, using IsPlanar with its default
        /// tolerance.
        /// </summary>
        private void DeterminePocketBaseShape()
        {
            if (BaseFaces.Count == 0) return;
            Brep baseFace = BaseFaces[0];
            if (baseFace == null || baseFace.Faces.Count == 0) return;

            // Check if base face is planar
            if (baseFace.Faces[0].IsPlanar())
            {
                PocketBaseShape = PocketBaseShape.Flat;
            }
            else
            {
                PocketBaseShape = PocketBaseShape.Other;
            }
        }

        /// <summary>
        /// Classifies by the edges of the floor's outer loop. Each trim's edge is looked up in
        /// baseFace.Edges through its EdgeIndex.
        /// </summary>
        private void DeterminePocketShape()
        {
            if (BaseFaces.Count == 0) return;
            Brep baseFace = BaseFaces[0];
            if (baseFace == null || baseFace.Faces.Count == 0) return;

            BrepFace face = baseFace.Faces[0];
            BrepLoop outerLoop = null;

            // Find the outer loop
            foreach (var loop in face.Loops)
            {
                if (loop.LoopType == BrepLoopType.Outer)
                {
                    outerLoop = loop;
                    break;
                }
            }

            if (outerLoop == null) return;

            // Analyze trim edges to determine geometry type
            var trims = outerLoop.Trims;
            if (trims.Count == 0) return;

            // Check if it's a single circle (1 trim edge that is a circle)
            if (trims.Count == 1)
            {
                var edge = baseFace.Edges[trims[0].Edge.EdgeIndex];
                Circle circle;
                // With a single trim, only a full circle counts as Circular; every other closed
                // single edge ends as FreeForm.
                if (edge.TryGetCircle(out circle))
                {
                    PocketShape = PocketShape.Circular;
                    return;
                }

                Ellipse ellipse;
                edge.TryGetEllipse(out ellipse);
                // Any other single trim is classified as freeform
                PocketShape = PocketShape.FreeForm;
                return;
            }

            // Multiple trim edges - analyze their types
            int linearCount = 0;
            bool hasFreeform = false;
            bool hasCurve = false;

            foreach (var trim in trims)
            {
                // Trims with no edge are skipped and count toward no category.
                if (trim.Edge == null) continue;

                var edge = baseFace.Edges[trim.Edge.EdgeIndex];

                // Check if linear
                if (edge.IsLinear())
                {
                    linearCount++;
                }
                else
                {
                    // Check if it's a circle or arc
                    Circle circle;
                    Arc arc;
                    // The full-circle test comes first; arcs only reach the second test through
                    // short-circuit evaluation.
                    if (edge.TryGetCircle(out circle) || edge.TryGetArc(out arc))
                    {
                        hasCurve = true;
                        continue;
                    }

                    // Otherwise it's freeform
                    hasFreeform = true;
                }
            }

            // Classify based on trim edge composition
            if (hasFreeform)
            {
                PocketShape = PocketShape.FreeForm;
                return;
            }

            if (hasCurve && linearCount == 0)
            {
                PocketShape = PocketShape.Circular;
                return;
            }

            if (hasCurve && linearCount > 0)
            {
                // Mixed linear and curved - classify as freeform
                PocketShape = PocketShape.FreeForm;
                return;
            }

            // Exactly four straight edges count as Rectangular, with no check on angles or
            // lengths, so any quadrilateral lands here. Three edges, or five or more, fall through
            // to Polygon.
            if (linearCount == 4)
            {
                PocketShape = PocketShape.Rectangular;
                return;
            }

            if (linearCount >= 3)
            {
                PocketShape = PocketShape.Polygon;
                return;
            }

            // Reached with one or two straight edges, or with none when every trim was skipped.
            PocketShape = PocketShape.Other;
        }
    }
}
