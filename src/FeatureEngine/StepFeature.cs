/*
 * Holds a step's faces and works out which face is the base and which are walls. FaceIndices and
 * AllFaces are parallel by position. BaseFaceCandidateIndices and FaceConnectionCounts are filled
 * during detection and read by DetermineProperties. That method chooses base positions, rebuilds
 * the per-base wall maps and access vectors, then sets BaseFace, BaseFaceIndex, Index and
 * WallFaces from the first chosen base. The copy constructor and Clone deep-copy all state.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lornenor.FeatureEngine
{
    public class StepFeature : IFeatureBase, ICloneable
    {
        public int Index { get; set; }
        public List<int> FaceIndices { get; set; } = new List<int>();
        public FeatureType FeatureType { get; set; } = FeatureType.Step;
        public StepType StepType { get; set; } = StepType.None;
        public Brep BaseFace { get; set; }
        public int BaseFaceIndex { get; set; } = -1;
        public List<Brep> WallFaces { get; set; } = new List<Brep>();
        public List<int> WallFacesIndices { get; set; } = new List<int>();
        /// <summary>
        /// DetermineProperties uses the AllFaces objects themselves as keys. In a copy, the keys
        /// are separate duplicates rather than the copy's own AllFaces entries.
        /// </summary>
        public Dictionary<Brep, List<Brep>> BaseAndWallFacesPair { get; set; } = new Dictionary<Brep, List<Brep>>();
        public Dictionary<int, List<int>> BaseAndWallFacesPairIndices { get; set; } = new Dictionary<int, List<int>>();
        /// <summary>
        /// Keyed by face index; DetermineProperties stores the negated base normal here as a
        /// one-way vector.
        /// </summary>
        public Dictionary<int, FaceAccessVector> BaseAccessVectors { get; set; } = new Dictionary<int, FaceAccessVector>();
        public List<int> WallAdjacentFaceIndices { get; set; } = new List<int>();
        public List<Brep> AllFaces { get; set; } = new List<Brep>();
        public Brep FullBrep { get; set; }
        public BoundingBox BoundingBox { get; set; } = BoundingBox.Empty;
        public List<int> ConnectedGeometryIndices { get; set; } = new List<int>();

        // Candidate faces for base identification during step feature detection
        public HashSet<int> BaseFaceCandidateIndices { get; set; } = new HashSet<int>();


        // Track connection counts per face during voting process
        public Dictionary<int, int> FaceConnectionCounts { get; set; } = new Dictionary<int, int>();

        public StepFeature() { }

        public StepFeature(StepFeature other)
        {
            Index = other.Index;
            FaceIndices = new List<int>(other.FaceIndices);
            FeatureType = other.FeatureType;
            StepType = other.StepType;
            BaseFace = other.BaseFace?.DuplicateBrep();
            BaseFaceIndex = other.BaseFaceIndex;
            WallFaces = new List<Brep>();
            foreach (Brep b in other.WallFaces)
            {
                WallFaces.Add(b?.DuplicateBrep());
            }
            WallFacesIndices = new List<int>(other.WallFacesIndices);
            BaseAndWallFacesPair = new Dictionary<Brep, List<Brep>>();
            foreach (var kvp in other.BaseAndWallFacesPair)
            {
                List<Brep> list = new List<Brep>();
                foreach (Brep b in kvp.Value)
                {
                    list.Add(b?.DuplicateBrep());
                }
                BaseAndWallFacesPair[kvp.Key?.DuplicateBrep()] = list;
            }
            BaseAndWallFacesPairIndices = new Dictionary<int, List<int>>();
            foreach (var kvp in other.BaseAndWallFacesPairIndices)
            {
                BaseAndWallFacesPairIndices[kvp.Key] = new List<int>(kvp.Value);
            }
            BaseAccessVectors = new Dictionary<int, FaceAccessVector>();
            foreach (var kvp in other.BaseAccessVectors)
            {
                // Each FaceAccessVector is rebuilt field by field, so the copy gets its own
                // objects.
                BaseAccessVectors[kvp.Key] = new FaceAccessVector
                {
                    AccessVector = kvp.Value.AccessVector,
                    isBidirectional = kvp.Value.isBidirectional
                };
            }
            AllFaces = new List<Brep>();
            foreach (Brep b in other.AllFaces)
            {
                AllFaces.Add(b?.DuplicateBrep());
            }
            FullBrep = other.FullBrep?.DuplicateBrep();
            WallAdjacentFaceIndices = new List<int>(other.WallAdjacentFaceIndices);
            BoundingBox = other.BoundingBox;
            ConnectedGeometryIndices = new List<int>(other.ConnectedGeometryIndices);

            BaseFaceCandidateIndices = new HashSet<int>(other.BaseFaceCandidateIndices);
            FaceConnectionCounts = new Dictionary<int, int>(other.FaceConnectionCounts);
        }

        public object Clone()
        {
            return new StepFeature(this);
        }

        /// <summary>
        /// Once BaseFace is set, later calls change nothing. A step that ends with no chosen base
        /// still has its three maps cleared, and the method runs again on the next call.
        /// </summary>
        public void DetermineProperties()
        {
            // Only run this if we haven't found a base face yet
            if (BaseFace != null || AllFaces.Count == 0)
                return;

            // Step 1: Log all face connection counts for debugging
            foreach (var faceEntry in FaceConnectionCounts)
            {
                // Writes each face's count to the Rhino command line.
                Rhino.RhinoApp.WriteLine($"  Face {faceEntry.Key}: {faceEntry.Value} connections");
            }

            // Step 2: For each brep in the step feature, compare connectivity degree to base candidacy
            List<int> baseCandidatePositions = new List<int>();
            
            // Positions collected here index AllFaces and FaceIndices together, and the loop stops
            // at the shorter list.
            if (BaseFaceCandidateIndices.Count > 0)
            {
                // Find all faces that are listed in BaseFaceCandidateIndices
                for (int i = 0; i < FaceIndices.Count && i < AllFaces.Count; i++)
                {
                    int faceIndex = FaceIndices[i];
                    if (BaseFaceCandidateIndices.Contains(faceIndex))
                    {
                        baseCandidatePositions.Add(i);
                    }
                }
            }
            
            // If no candidates were found, fall back on the face count of the step
            if (baseCandidatePositions.Count == 0)
            {
                // With exactly three faces, the face with the largest area becomes the candidate
                // and ties keep the first. Fewer than three faces with no listed candidates leave
                // the step without a base.
                if (AllFaces.Count == 3)
                {
                    // 3-face L-shaped step: base is the largest face (recessed bed)
                    double maxArea = 0;
                    int maxAreaIndex = -1;
                    for (int i = 0; i < AllFaces.Count; i++)
                    {
                        double area = AllFaces[i].GetArea();
                        if (area > maxArea)
                        {
                            maxArea = area;
                            maxAreaIndex = i;
                        }
                    }
                    if (maxAreaIndex >= 0)
                    {
                        baseCandidatePositions.Add(maxAreaIndex);
                    }
                }
                else if (AllFaces.Count >= 4)
                {
                    // 4+ face step: base is the face with the most connections
                    if (FaceConnectionCounts.Count > 0)
                    {
                        // All faces sharing the highest count become candidates. Example: counts
                        // {12:3, 15:5, 18:5} make the positions of faces 15 and 18 candidates.
                        int maxCount = 0;
                        foreach (var kvp in FaceConnectionCounts)
                        {
                            if (kvp.Value > maxCount)
                            {
                                maxCount = kvp.Value;
                            }
                        }
                        for (int i = 0; i < FaceIndices.Count; i++)
                        {
                            int faceIndex = FaceIndices[i];
                            if (FaceConnectionCounts.TryGetValue(faceIndex, out int count) && count == maxCount)
                            {
                                baseCandidatePositions.Add(i);
                            }
                        }
                    }
                    else
                    {
                        // Handle case with no connection counts - use largest area face
                        double maxArea = 0;
                        int maxAreaIndex = -1;
                        for (int i = 0; i < AllFaces.Count; i++)
                        {
                            double area = AllFaces[i].GetArea();
                            if (area > maxArea)
                            {
                                maxArea = area;
                                maxAreaIndex = i;
                            }
                        }
                        if (maxAreaIndex >= 0)
                        {
                            baseCandidatePositions.Add(maxAreaIndex);
                        }
                    }
                }
            }
            
            // Step 3: Only faces that are BOTH candidates AND have maximum connectivity are legitimate bases
            List<int> finalBasePositions = new List<int>();
            
            // Among the candidates, only those with the highest connection count survive. Example:
            // candidate faces 7 (2 connections) and 9 (4 connections) leave only face 9.
            // Candidates missing from FaceConnectionCounts are dropped, and if none of them
            // appear, no base is chosen.
            if (baseCandidatePositions.Count > 0 && FaceConnectionCounts.Count > 0)
            {
                // Get connection counts for only the candidate faces
                int candidateMaxConnection = 0;
                foreach (int candidateIndex in baseCandidatePositions)
                {
                    int candidateFaceIndex = FaceIndices[candidateIndex];
                    if (FaceConnectionCounts.TryGetValue(candidateFaceIndex, out int count))
                    {
                        if (count > candidateMaxConnection)
                        {
                            candidateMaxConnection = count;
                        }
                    }
                }
                
                // Find all base candidate faces that have this maximum connection count
                foreach (int candidateIndex in baseCandidatePositions)
                {
                    int candidateFaceIndex = FaceIndices[candidateIndex];
                    if (FaceConnectionCounts.TryGetValue(candidateFaceIndex, out int count) && count == candidateMaxConnection)
                    {
                        finalBasePositions.Add(candidateIndex);
                    }
                }
            }
            else
            {
                // No connection counts available, use candidates as is
                finalBasePositions = baseCandidatePositions;
            }
            
            // Clear existing collections before rebuilding
            BaseAndWallFacesPair.Clear();
            BaseAndWallFacesPairIndices.Clear();
            // These maps are emptied even when no base is found, so such a run leaves them empty.
            BaseAccessVectors.Clear();
            
            // Create base-wall mappings for each final base face
            foreach (int baseIndex in finalBasePositions)
            {
                // Each chosen base treats every other face as a wall, including any other chosen
                // bases. Wall indices are added only while j < FaceIndices.Count, so that list can
                // be shorter than wallFaces.
                Brep baseFace = AllFaces[baseIndex];
                int baseFaceIndex = FaceIndices[baseIndex];
                
                // All other faces become wall faces (complete partition)
                List<Brep> wallFaces = new List<Brep>();
                List<int> wallFaceIndices = new List<int>();
                
                for (int j = 0; j < AllFaces.Count; j++)
                {
                    if (j != baseIndex)
                    {
                        wallFaces.Add(AllFaces[j]);
                        if (j < FaceIndices.Count)
                        {
                            wallFaceIndices.Add(FaceIndices[j]);
                        }
                    }
                }
                
                // Calculate access vector as normal of the base face
                Vector3d normal = GeometryCalculations.GetFaceNormal(baseFace);
                // The access vector is the reverse of the base face normal, and it is marked
                // one-way.
                FaceAccessVector accessVector = new FaceAccessVector 
                { 
                    AccessVector = -normal, 
                    isBidirectional = false 
                };
                
                BaseAndWallFacesPair[baseFace] = wallFaces;
                BaseAndWallFacesPairIndices[baseFaceIndex] = wallFaceIndices;
                BaseAccessVectors[baseFaceIndex] = accessVector;
            }
            
            if (finalBasePositions.Count > 0)
            {
                // Positions are gathered in ascending order, so on a tie the base with the lowest
                // position becomes the primary.
                int primaryBaseIndex = finalBasePositions[0];
                
                BaseFace = AllFaces[primaryBaseIndex];
                if (primaryBaseIndex >= 0 && primaryBaseIndex < FaceIndices.Count)
                {
                    BaseFaceIndex = FaceIndices[primaryBaseIndex];
                    // Index is overwritten with the base face's index, but only when the position
                    // is valid in FaceIndices.
                    Index = BaseFaceIndex;
                }
                
                // Update wall faces for the primary base
                WallFaces.Clear();
                // WallFaces is rebuilt to the same partition as the primary base's entry in
                // BaseAndWallFacesPair.
                WallFacesIndices.Clear();
                
                for (int i = 0; i < AllFaces.Count; i++)
                {
                    if (i != primaryBaseIndex)
                    {
                        WallFaces.Add(AllFaces[i]);
                        if (i < FaceIndices.Count)
                        {
                            WallFacesIndices.Add(FaceIndices[i]);
                        }
                    }
                }
            }
        }
    }
}
