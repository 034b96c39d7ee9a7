/*
 * Models a boss found on a Brep: it holds the base face, the wall faces and their index lists, and
 * classifies the boss from them. Callers fill AllFaces with the base face first and the walls
 * after it, set BaseFace, then call DetermineProperties. That method sets BossType by comparing
 * each wall normal with the base normal, and sets BossShape from the wall count and the kind of
 * wall surfaces. The copy constructor, also used by Clone, gives a copy with its own duplicated
 * geometry.
 */
using KUKAprcCore;
using KUKAprcGH;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace lornenor.FeatureEngine
{
    /// <summary>
    /// Represents a boss feature in mechanical design.
    /// </summary>
    public class BossFeature : IFeatureBase, ICloneable
    {
        public int Index { get; set; }
        public List<int> FaceIndices { get; set; } = new List<int>();
        public FeatureType FeatureType { get; set; } = FeatureType.Boss;
        /// <summary>
        /// Type of boss
        /// taperedUp: the wall faces lean the same way as the base face normal
        /// taperedDown: the wall faces lean against the base face normal
        /// straight: all wall faces are perpendicular to the base face
        /// other: any other shape
        /// </summary>
        public BossType BossType {  get; set; }
        /// <summary>
        /// shape of boss
        /// Cylinder, box or other
        /// </summary>
        public BossShape BossShape {  get; set; }

        public Brep BaseFace {  get; set; } = null;
        /// <summary>
        /// -1 marks that no base face index has been assigned.
        /// </summary>
        public int BaseFaceIndex { get; set; } = -1;

        public List<Brep> AllFaces {  get; set; } = new List<Brep>();

        public List<int> WallFacesIndices { get; set; } = new List<int>();  

        public List<Brep> TopFaces {  get; set; } = new List<Brep>();
        public List<int> TopFacesIndices {  get; set; } = new List<int>();


        public Curve BossBaseCurve { get; set; } = null;
        /// <summary>
        /// A public field, not a property. The copy constructor copies its entries into a new
        /// dictionary, so both features then point to the same sibling feature objects.
        /// </summary>
        public IDictionary<int,IFeatureBase> BossSiblingFeatures = new Dictionary<int, IFeatureBase>();

        public BoundingBox BoundingBox { get; set; } = BoundingBox.Empty;
        public List<int> ConnectedGeometryIndices { get; set; } = new List<int>();
        public List<int> ParentFaceIndices { get; set; } = new List<int>();

        public BossFeature() { }

        // Copy constructor
        public BossFeature(BossFeature other)
        {
            Index = other.Index;
            FaceIndices = new List<int>(other.FaceIndices);
            this.FeatureType = other.FeatureType;
            BossType = other.BossType;
            BossShape = other.BossShape;
            // Breps and the base curve are duplicated, so edits to the copy's geometry leave the
            // source untouched; null entries stay null.
            BaseFace = other.BaseFace?.DuplicateBrep();
            BaseFaceIndex = other.BaseFaceIndex;

            AllFaces = new List<Brep>();
            foreach (var b in other.AllFaces) AllFaces.Add(b?.DuplicateBrep());

            WallFacesIndices = new List<int>(other.WallFacesIndices);

            TopFaces = new List<Brep>();
            foreach (var c in other.TopFaces) TopFaces.Add(c?.DuplicateBrep());

            TopFacesIndices = new List<int>(other.TopFacesIndices);

            BossBaseCurve = other.BossBaseCurve?.DuplicateCurve();
            BossSiblingFeatures = new Dictionary<int, IFeatureBase>(other.BossSiblingFeatures);

           
            BoundingBox = other.BoundingBox;
            ConnectedGeometryIndices = new List<int>(other.ConnectedGeometryIndices);
            ParentFaceIndices = new List<int>(other.ParentFaceIndices);
        }

        public object Clone()
        {
            return new BossFeature(this);
        }

        /// <summary>
        /// Determines the boss type and shape.
        /// </summary>
        public void DetermineProperties()
        {
            // Needs a base face and at least one wall face; otherwise BossType and BossShape keep
            // their current values.
            if (this.BaseFace == null || this.AllFaces.Count < 2) return;

            Vector3d baseNormal = GeometryCalculations.GetFaceNormal(this.BaseFace);
            // An invalid base normal also leaves both properties unchanged.
            if(!baseNormal.IsValid) return;

            bool isStraight = true;
            bool isTapered = false;
            bool isInverted = false;

            // AllFaces[0] is treated as the base face, so every face from index 1 on is a wall
            // face.
            int wallFaceCount = this.AllFaces.Count - 1;
            for (int i = 1; i < this.AllFaces.Count; i++)
            {
                Vector3d currentNormal = GeometryCalculations.GetFaceNormal(this.AllFaces[i]);
                // Walls whose normal cannot be found are skipped, so if every wall is skipped the
                // boss is still classed as straight.
                if (!currentNormal.IsValid) continue;

                // The dot product is near 0 for a wall perpendicular to the base; its sign tells
                // which way the wall leans relative to the base normal.
                double dotProduct = Vector3d.Multiply(baseNormal, currentNormal);

                const double PARALLEL_TOLERANCE = 0.05;
                // Values within ±0.05 count as perpendicular. A dot of 0.03 keeps the wall
                // straight, -0.2 sets isTapered (leaning against the base normal) and 0.2 sets
                // isInverted (leaning with it).
                if (Math.Abs(dotProduct) > PARALLEL_TOLERANCE) 
                {
                    isStraight = false;

                    if (dotProduct < 0)
                    {
                        isTapered = true;
                    }
                    else
                    {
                        isInverted = true;
                    }
                }
            }

            if (isStraight)
            {
                this.BossType = BossType.straight; 
            }
            else if (isTapered && !isInverted)
            {
                this.BossType = BossType.taperedDown;
            }
            else if (isInverted && !isTapered)
            {
                this.BossType = BossType.taperedUp;
            }
            else
            {
                this.BossType = BossType.other;
            }

            // The guard above makes wallFaceCount at least 1 here.
            if(wallFaceCount == 1)
            {
                Brep wallFace = this.AllFaces[1]; // Index 1 is the first contour face
                bool isCylindrical = false;

                if (wallFace != null && wallFace.Faces.Count > 0)
                {
                    // Only the surface under the wall's first face is tested; a single cylindrical
                    // wall makes the boss circular.
                    var surface = wallFace.Surfaces[wallFace.Faces[0].SurfaceIndex];
                    if (surface != null && surface.TryGetCylinder(out Cylinder cylinder))
                    {
                        isCylindrical = true;
                    }
                }

                this.BossShape = isCylindrical ? BossShape.Circular : BossShape.Other;
            }
            else if(wallFaceCount == 2)
            {
                // Two walls are never classed as circular or polygonal.
                this.BossShape = BossShape.Other;
            }
            else if(wallFaceCount >2)
            {
                // With three or more walls, the boss is polygonal only when each wall's first face
                // is planar; the first null, empty or curved wall ends the check. For example, the
                // four planar walls of a rectangular boss give Polygonal.
                bool isBox = true;
                for (int i = 1; i < AllFaces.Count; i++)
                {
                    Brep wallFace = this.AllFaces[i];

                    if (wallFace == null || wallFace.Faces.Count == 0 || !wallFace.Faces[0].IsPlanar())
                    {
                        isBox = false;
                        break;
                    }
                }

                this.BossShape = isBox ? BossShape.Polygonal : BossShape.Other;
            }

           

        }

    }
}
