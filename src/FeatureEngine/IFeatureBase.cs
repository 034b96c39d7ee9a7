/*
 * Common shape of an extracted feature: its index, covered face indices, kind, linked geometry
 * indices, and cloning.
 */
using System;
using System.Collections.Generic;

namespace lornenor.FeatureEngine
{
    public interface IFeatureBase : ICloneable
    {
        int Index { get; set; }

        List<int> FaceIndices { get; set; }

        FeatureType FeatureType { get; set; }

        List<int> ConnectedGeometryIndices { get; set; }
    }
}
