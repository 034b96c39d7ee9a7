/*
 * Holds a recognized slot's type, faces, bounds and connected geometry indices. The copy
 * constructor and Clone duplicate its geometry so a copy can be changed independently.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace lornenor.FeatureEngine
{
    public class SlotFeature : IFeatureBase, ICloneable
    {
        public int Index { get; set; }
        public List<int> FaceIndices { get; set; } = new List<int>();
        public FeatureType FeatureType { get; set; } = FeatureType.Slot;
        public SlotType SlotType { get; set; }
        public Brep BaseFace { get; set; }
        public List<Brep> AllFaces { get; set; } = new List<Brep>();
        public BoundingBox BoundingBox { get; set; } = BoundingBox.Empty;
        public List<int> ConnectedGeometryIndices { get; set; } = new List<int>();
        public SlotFeature() { }

        /// <summary>
        /// BaseFace is duplicated through ?., but each AllFaces entry is duplicated without a null
        /// check, so AllFaces must hold no null entries when copied.
        /// </summary>
        public SlotFeature(SlotFeature other)
        {
            Index = other.Index;
            FaceIndices = new List<int>(other.FaceIndices);
            FeatureType = other.FeatureType;
            SlotType = other.SlotType;
            BaseFace = other.BaseFace?.DuplicateBrep();
            AllFaces = new List<Brep>();
            foreach (Brep b in other.AllFaces)
            {
                AllFaces.Add(b.DuplicateBrep());
            }
            BoundingBox = other.BoundingBox;
            ConnectedGeometryIndices = new List<int>(other.ConnectedGeometryIndices);
        }

        public object Clone()
        {
            return new SlotFeature(this);
        }
    }
}
