/*
 * Models a face contour feature on a Brep and derives its contour type and access direction from
 * its base face. DetermineProperties looks only at the first face of BaseFace. A planar face marks
 * the contour as Planar and cuttable by saw, and when a plane can be extracted it records one
 * one-way access vector opposite to the plane normal. The copy constructor, used by Clone,
 * duplicates the Breps and copies the lists.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace lornenor.FeatureEngine
{
    public class FaceContourFeature : IFeatureBase, ICloneable
    {
        public int Index { get; set; }
        public List<int> FaceIndices { get; set; } = new List<int>(); 
        public FeatureType FeatureType { get; set; } = FeatureType.FaceContour;
        public FaceContourType OuterContourType { get; set; }
        public Brep BaseFace { get; set; }
        /// <summary>
        /// -1 marks that no base face index has been assigned.
        /// </summary>
        public int BaseFaceIndex { get; set; } = -1;
        public List<Brep> AllFaces { get; set; } = new List<Brep>();
        public List<FaceAccessVector > FaceAccessVectors { get; set;} = new List<FaceAccessVector>();
        public BoundingBox BoundingBox { get; set; } = BoundingBox.Empty;
        public List<int> ConnectedGeometryIndices { get; set; } = new List<int>();
        public bool IsCutableBySaw { get; set; }
        public FaceContourFeature() { }

        public FaceContourFeature(FaceContourFeature other)
        {
            Index = other.Index;
            FaceIndices = new List<int>(other.FaceIndices);
            this.FeatureType = other.FeatureType;

            OuterContourType = other.OuterContourType;
            BaseFace = other.BaseFace?.DuplicateBrep();
            BaseFaceIndex = other.BaseFaceIndex;

            AllFaces = new List<Brep>();
            foreach (var b in other.AllFaces) AllFaces.Add(b?.DuplicateBrep());

            // Only the list is new; its entries are taken over as they are.
            FaceAccessVectors = new List<FaceAccessVector>(other.FaceAccessVectors);

            BoundingBox = other.BoundingBox;
            ConnectedGeometryIndices = new List<int>(other.ConnectedGeometryIndices);
            IsCutableBySaw = other.IsCutableBySaw;


        }
        public object Clone()
        {
            return new FaceContourFeature(this);
        }

        public void DetermineProperties()
        {
            // BaseFace must be set before this call, since it is read without a null check; a Brep
            // with no faces leaves every property unchanged.
            if (this.BaseFace.Faces.Count > 0)
            {
                BrepFace face = this.BaseFace.Faces[0];

                // A non-planar first face leaves OuterContourType and IsCutableBySaw as they were
                // and adds no access vector.
                if (face.IsPlanar())
                {
                    this.OuterContourType = FaceContourType.Planar;
                    this.IsCutableBySaw = true;
                  

                    if (face.TryGetPlane(out var plane))
                    {
                        Vector3d inwardNormal = plane.Normal;

                        // The access vector is the negated plane normal, so a face whose plane
                        // normal is +Z stores -Z. Each call appends another vector rather than
                        // replacing the earlier one.
                        this.FaceAccessVectors.Add(new FaceAccessVector() { AccessVector = -inwardNormal, isBidirectional = false });

                    }
                }
            }
        }
    }
}
