using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Collections;

namespace lornenor.FeatureEngine
{
    /// <summary>
    /// Walks a BrepGraph of face nodes and claims faces into features by setting IsAssigned; every
    /// pass skips assigned faces, so the order of passes in ExtractFeatures decides which feature
    /// wins a shared face.
    /// </summary>
    public class FeatureEngine
    {

        private Brep _inputBrep;
        /// <summary>
        /// Stored by the two-argument constructor; no method here reads it.
        /// </summary>
        private Brep _originalBrep;
        private BrepGraph _brepGraph;
        public List<IFeatureBase> ExtractedFeatures => _extractedFeatures;

        // Logging
        public List<string> Logs { get; } = new List<string>();
        
        private void Log(string message)
        {
            Logs.Add(message);
        }
        
        /// <summary>
        /// Features are appended in discovery order; FindFeatureByFaceIndex returns the first
        /// match, so order matters when a face appears in more than one feature.
        /// </summary>
        private List<IFeatureBase> _extractedFeatures = new List<IFeatureBase>();
        /// <summary>
        /// Guards SearchForInnerFeatures against visiting a face twice; the recursion through base,
        /// wall and top faces would otherwise loop on faces that share inner loops.
        /// </summary>
        private HashSet<int> _processedInnerFeatureFaces = new HashSet<int>();

        public FeatureEngine(Brep inputBrep)
        {
            _inputBrep = inputBrep;
        }

        public FeatureEngine(Brep inputBrep, Brep originalBrep)
        {
            _inputBrep = inputBrep;
            _originalBrep = originalBrep;
        }

        public void ExtractFeatures()
        {
            // A null input leaves Logs and ExtractedFeatures empty; no graph is built.
            if (_inputBrep == null) return;

            // Step 1: Build graph
            _brepGraph = BrepGraph.Build(_inputBrep, Logs);
            
            // Clear processed inner feature tracking
            _processedInnerFeatureFaces.Clear();

            // Step 2: First search all inner loops of surface contours for holes, pockets, bosses
            ProcessInnerLoops();

            // Step 3: Then search for remaining surface contours (including non-planar ones)
            SearchSurfaceContours();

            // Runs after contours so only faces not claimed by holes, pockets, bosses or contours
            // reach the reverse-pocket and step passes.
            ProcessRemainingUnassignedFaces();

            RecheckSurfaceContours();
        }

        private void SearchForPlanarSurfaceContours()
        {
            Log("-------------------------");
            Log("Starting SearchForPlanarSurfaceContours");

            //* search from Planar faces
            int count = 0;
            // Largest faces are visited first, so large planar faces claim the contour role before
            // smaller neighbours.
            foreach (var faceNode in _brepGraph.GetNodesByAreaDescending())
            {
                if (!faceNode.IsAssigned &&  FaceNode.IsSurfaceContour(faceNode))
                {
                    if(faceNode.IsPlanar)
                    {
                        count++;
                        // Create FaceContour
                        ProcessAsSurfaceContour(faceNode,FaceContourType.Planar);

                    }
                    
                }
            }
            Log($"Total Planar Surface Contours Found: {count}");
            Log("Ending SearchForPlanarSurfaceContours");
            Log("-------------------------");
        }

        /// <summary>
        /// Process inner loops of all surface contours for holes, pockets, and bosses
        /// This should be done BEFORE searching for more surface contours
        /// </summary>
        private void ProcessInnerLoops()
        {
            Log("-------------------------");
            Log("Starting ProcessInnerLoopsOfContours");

            // Iterate through all faces to find surface contours with inner loops
            foreach (var faceNode in _brepGraph.GetNodesByAreaDescending())
            {
                // Every face with inner loops is visited here, assigned or not; only the per-face
                // guard in SearchForInnerFeatures stops repeats.
                if (faceNode.HasInnerLoops)
                {
                    int faceIndex = faceNode.FaceIndex;
                    Log($"Processing inner loops of FaceContour {faceIndex}");
                    
                    // Search for all inner loop features (pockets, holes, bosses)
                    // isRecursiveCall = true allows us to explore deeper levels
                    SearchForInnerFeatures(faceNode, true);
                }
            }

            Log("Ending ProcessInnerLoopsOfContours");
            Log("-------------------------");
        }

        /// <summary>
        /// Search for surface contours in the brep
        /// A surface contour is an outer loop of a face shared with at least one other face
        /// Process planar contours first, then non-planar contours
        /// </summary>
        private void SearchSurfaceContours()
        {
            Log("-------------------------");
            Log("Starting SearchSurfaceContours");

            int nonPlanarCount = 0;
            int planarCount = 0;
            
            // Search from largest faces down (largest faces likely to be surface contours first)
            foreach (var faceNode in _brepGraph.GetNodesByAreaDescending())
            {
                // Planar and non-planar faces are handled in the same area-ordered sweep, not in
                // two separate sweeps.
                if (!faceNode.IsAssigned && FaceNode.IsSurfaceContour(faceNode))
                {
                    // Two-pass processing: process planar contours first
                    if (faceNode.IsPlanar)
                    {
                        planarCount++;
                        ProcessAsSurfaceContour(faceNode, FaceContourType.Planar);
                    }
                    else
                    {
                        nonPlanarCount++;
                        ProcessAsSurfaceContour(faceNode, FaceContourType.NonPlanar);
                    }
                }
            }

            Log($"Total Planar Surface Contours Found: {planarCount}");
            Log($"Total Non-Planar Surface Contours Found: {nonPlanarCount}");
            Log("Ending SearchSurfaceContours");
            Log("-------------------------");
        }

        private void RecheckSurfaceContours()
        {
        }

        /// <summary>
        /// Process a surface contour - searches for inner loops and creates SurfaceContour feature
        /// </summary>
        private void ProcessAsSurfaceContour(FaceNode faceNode, FaceContourType contourType)
        {
            int faceIndex = faceNode.FaceIndex;
            
            Log($"Face {faceIndex} is a SurfaceContour ({contourType})");

            // Check if it has inner loops (holes, pockets)
            if (faceNode.HasInnerLoops)
            {
                Log($"Face {faceIndex} has inner loops - will search for Holes and Pockets");
                SearchForHolesAndPockets(faceNode, false);
            }

            // Create SurfaceContour feature (always bound by innerloops before)
            CreateSurfaceContour(faceNode,contourType);
        }

        /// <summary>
        /// Final pass: Process remaining unassigned faces - search for pockets from all remaining faces
        /// including step features and reverse pocket patterns
        /// </summary>
        private void ProcessRemainingUnassignedFaces()
        {
            Log("-------------------------");
            Log("Starting ProcessRemainingUnassignedFaces");

            // First pass: Try reverse search for pockets (from base faces outward)
            foreach (var faceNode in _brepGraph.GetNodesByAreaDescending())
            {
                if (!faceNode.IsAssigned)
                {
                    int faceIndex = faceNode.FaceIndex;
                    Log($"Searching for Pockets using Reverse Search for Face {faceIndex}");

                    ReverseSearchForPockets(faceNode);
                }
            }

            // Second pass: Search for step features and other remaining connected faces
            foreach (var faceNode in _brepGraph.GetNodesByAreaDescending())
            {
                if (!faceNode.IsAssigned)
                {
                    // Look for any connected unassigned faces that form a feature
                    List<FaceNode> connectedFaces = GetConnectedUnassignedFaces(faceNode);

                   
                    // Always true, since GetConnectedUnassignedFaces includes the start node
                    // itself.
                    if (connectedFaces.Count>0)
                    {
                        Log($"Found {connectedFaces.Count} connected unassigned faces starting from Face {faceNode.FaceIndex}");
                        // Debug: Show the starting face's edge types
                        Log($"Primary face {faceNode.FaceIndex} has {faceNode.ConvexEdgeIndices.Count} convex edges, {faceNode.ConcaveEdgeIndices.Count} concave edges");

                        // Faces not picked up by a concave group stay unassigned; nothing later in
                        // this class claims them.
                        DivideStepFeatures(connectedFaces);
                        
                    }
                        
                }
            }
            Log("Ending ProcessRemainingUnassignedFaces");
            Log("-------------------------");
        }

        private void ReverseSearchForPockets(FaceNode faceNode)
        {
            Log($"Reverse searching for Pockets connected to Face {faceNode.FaceIndex}");
            
            if (faceNode.IsAssigned)
                return;

            // not assigned faces with all concave outer loops
            bool includesConvex = false;            
            // An empty outer loop leaves includesConvex false, so such a face is still tried as a
            // pocket base.
            foreach (int edge in faceNode.OuterLoopEdgeIndices)
            {
                if (faceNode.ConvexEdgeIndices.Contains(edge))
                {
                    includesConvex = true;
                    break;
                }
            }

            // if all edges are concave, proceed
            if (!includesConvex)
            {
                Log($"Face {faceNode.FaceIndex} might be a Pocket (all outer loop edges are concave)");

                // Search type 2 skips convex edges, which none of these loop edges are, so every
                // outer loop edge contributes its neighbours.
                List<FaceNode> wallFaces =
                                GetWallFacesFromEdges(faceNode, faceNode.OuterLoopEdgeIndices, faceNode.FaceIndex, 2);

                // The IsAssigned check repeats the guard above; walls already claimed by another
                // feature leave the face alone, as for inner loops.
                if (wallFaces.Count > 0 && !faceNode.IsAssigned && !wallFaces.Any(w => w.IsAssigned))
                {
                    Log($"Found {wallFaces.Count} wall faces connected to Face {faceNode.FaceIndex} via outer loop edges");

                    // Use the CreatePocket overload made for reverse pockets
                    PocketFeature pocket = CreatePocket(faceNode, wallFaces);
                    pocket.DetermineProperties();

                    // CreatePocket already sets this flag on the base face.
                    faceNode.IsAssigned = true;
                    _extractedFeatures.Add(pocket);
                }

            }

        }

        /// <summary>
        /// Returns only the feature from the last inner loop that produced one; earlier loops'
        /// features are still added to _extractedFeatures.
        /// </summary>
        private IFeatureBase SearchForInnerFeatures(FaceNode faceNode, bool isRecursiveCall)
        {
            IFeatureBase innerFeature = null;
            // Check if this face has already been processed for inner features
            if (_processedInnerFeatureFaces.Contains(faceNode.FaceIndex))
            {
                Log($"Face {faceNode.FaceIndex} already processed for inner features, skipping");
                return innerFeature;
            }

            // Mark this face as processed to avoid duplicate processing
            _processedInnerFeatureFaces.Add(faceNode.FaceIndex);

            int loopNumber = 0;

            Log($"Face {faceNode.FaceIndex} has {faceNode.InnerLoopEdgeIndices.Count} inner loops");

            // Loops of mixed convexity get type 3 and fall through the switch without creating a
            // feature.
            foreach (var innerLoop in faceNode.InnerLoopEdgeIndices)
            {
                loopNumber++;
                int type = 0;
                // get internal wallFaces
                List<FaceNode> wallFaces =
                GetWallFacesAndTypeFromEdges(faceNode, innerLoop, faceNode.FaceIndex, ref type);

                // A loop touching any already assigned wall face is left alone, so a feature is
                // never rebuilt from partly claimed walls.
                if ( wallFaces.Any(w => w.IsAssigned))
                {
                    Log($"Inner loop number {loopNumber} skipped - wall faces already assigned");
                    continue;
                }

                Log($"Inner loop number {loopNumber} is being processed");
                switch (type)
                {
                    case 1:
                        Log($"Inner loop number {loopNumber} is POCKET/HOLE");
                        innerFeature = SearchHolesAndPocketsFromWallFaces(faceNode, wallFaces, innerLoop, isRecursiveCall);
                        break;
                    case 2:
                        Log($"Inner loop number {loopNumber} is BOSS");
                        innerFeature = SearchForBossFromWallFaces(faceNode, wallFaces, innerLoop,isRecursiveCall);
                 
                        break;
            
                }
            }

            return innerFeature;
        }

        private IFeatureBase SearchHolesAndPocketsFromWallFaces(FaceNode faceNode, List<FaceNode> wallFaces, List<int> innerLoop, bool isRecursiveCall)
        {
            IFeatureBase innerFeature = null;
            // Within wallFaces, we need to determine which are parents and which are children
            // to look for hole or pocket features
            // Identify base faces - loop edges with at least one corrsponding concave inner wall face         
            List<FaceNode> baseFaces = new();
            List<FaceNode> nonBaseFaces = new();


            // Base faces lie past the walls and meet them on at least one concave edge; other far
            // faces, including contour faces, become non-base faces.
            FindBaseFaces(wallFaces,faceNode.FaceIndex,innerLoop, ref baseFaces, ref nonBaseFaces);

            if (baseFaces.Count > 0)
            {
                // If any base face is assigned no pocket is made, but the recursion into base
                // faces below still runs.
                if (!baseFaces.Any(face => face.IsAssigned))
                {
                    foreach (var baseFace in baseFaces)
                    {
                        if (baseFace.HasInnerLoops)
                        {
                            // Find concave inner wall faces of base faces to make sure directionality is correct
                            List<FaceNode> innerWallFaces = GetConcaveInnerWallFacesFromBaseFace(baseFace);

                            if (innerWallFaces.Count > 0)
                            {
                                Log($"Found {innerWallFaces.Count} inner wall faces from base face {baseFace.FaceIndex}");
                                // Walls of concave inner loops on the base are merged into this
                                // pocket; wallFaces is the caller's list, so the later wall-face
                                // recursion also visits them.
                                wallFaces.AddRange(innerWallFaces);
                            }
                        }
                    }

                    Log("-------------------------");
                    Log($"Inner loop creates a Pocket with {baseFaces.Count} base face(s) and {wallFaces.Count} wall face(s)");

                    // Debug: Log base face details including their inner loop counts
                    Log($"Base Faces: {string.Join(", ", baseFaces.Select(f => f.FaceIndex))}");

                    Log($"Wall Faces: {string.Join(", ", wallFaces.Select(f => f.FaceIndex))}");
                    Log("-------------------------");

                    PocketFeature pocket = CreatePocket(faceNode, baseFaces, innerLoop,wallFaces);
                    pocket.DetermineProperties();
                    _extractedFeatures.Add(pocket);
                    innerFeature = pocket;
                }

                foreach (FaceNode bf in baseFaces)
                {
                    // Non-short-circuit & on two bools; both sides are evaluated but the result
                    // matches &&.
                    if (bf.HasInnerLoops & isRecursiveCall)
                    {
                        Log($"Recursively searching base face {bf.FaceIndex} for nested features");
                        SearchForInnerFeatures(bf, true);
                    }
                }
            }
            else if (nonBaseFaces.Count == 0)
            {
                // No base faces and no non-base faces - this is a step feature (walls form a closed loop)
                if (!baseFaces.Any(face => face.IsAssigned))
                {
                    Log("-------------------------");
                    Log($"Inner loop creates a Step Pocket (no base, walls closed) with {wallFaces.Count} wall face(s)");
                    Log($"Wall Faces: {string.Join(", ", wallFaces.Select(f => f.FaceIndex))}");
                    Log("-------------------------");

                    PocketFeature pocket = CreatePocket(faceNode, baseFaces, innerLoop, wallFaces);
                    pocket.PocketType = PocketType.step;  // Explicitly mark as step
                    pocket.DetermineProperties();
                    _extractedFeatures.Add(pocket);
                    innerFeature = pocket;
                }
            }
            else
            {
                // Inner loops are connected to other features - this is a hole
                // First, search inner walls of nonBaseFaces recursively
                foreach (FaceNode nbf in nonBaseFaces)
                {
                    if (nbf.HasInnerLoops & isRecursiveCall)
                    {
                        Log($"Recursively searching base face {nbf.FaceIndex} for nested features");
                        SearchForInnerFeatures(nbf, true);
                    }
                }

             
                // Only handle if no wall face has been assigned yet
                if ( !wallFaces.Any(face => face.IsAssigned) )
                {
                    Log("-------------------------");
                    Log($"Inner loop creates a Hole (walls connect to {nonBaseFaces.Count} other surface(s))");
                    Log($"NonBase Faces: {string.Join(", ", nonBaseFaces.Select(f => f.FaceIndex))}");
                    Log($"Wall Faces: {string.Join(", ", wallFaces.Select(f => f.FaceIndex))}");
                    Log("-------------------------");

                    HoleFeature hole = CreateHole(faceNode, wallFaces, innerLoop);
                    hole.DetermineProperties();
                    _extractedFeatures.Add(hole);
                    innerFeature = hole;
                }
            }

            // Then search inside wall faces for nested features
            foreach (FaceNode wallFace in wallFaces)
            {
                if (wallFace.HasInnerLoops & isRecursiveCall)
                {
                    SearchForInnerFeatures(wallFace, isRecursiveCall);
                }
            }

            return innerFeature;
        }


        /// <summary>
        /// Builds the boss for one inner loop, then inspects the face's other inner loops and links
        /// what it finds as siblings keyed by loop position.
        /// </summary>
        private IFeatureBase SearchForBossFromWallFaces(FaceNode faceNode, List<FaceNode> wallFaces,
            List<int> innerLoop, bool isRecursiveCall)
        {
            // create boss
            Log($"Face {faceNode.FaceIndex} creates a Boss with {wallFaces.Count} wall face(s)");

            List<FaceNode> topFaces = FindBossTop(faceNode, wallFaces);
            BossFeature boss = CreateBoss(faceNode, wallFaces, topFaces, innerLoop);
            boss.DetermineProperties();
            _extractedFeatures.Add(boss);

            // Search local inner loop neighbors of the main face and link them as bossSibling features
            // Locally search other inner loops of the main face for holes/pockets/bosses and link
            // the returned features as siblings for the boss's corresponding inner loop.
            // Exclude the inner loop that belongs to this boss (we don't want it to be its own sibling).
            var bossWallFaceIndices = new HashSet<int>(wallFaces.Select(w => w.FaceIndex));
            // Index i is the position of the loop in InnerLoopEdgeIndices and becomes the key in
            // BossSiblingFeatures.
            for (int i = 0; i < faceNode.InnerLoopEdgeIndices.Count; i++)
            {
                var otherInnerLoop = faceNode.InnerLoopEdgeIndices[i];
                int localType = 0;
                var localWallFaces = GetWallFacesAndTypeFromEdges(faceNode, otherInnerLoop, faceNode.FaceIndex, ref localType);

                // If this inner loop is the same boss's loop (adjacent to this boss wall faces), skip it
                if (localWallFaces.Any(w => bossWallFaceIndices.Contains(w.FaceIndex)))
                    continue;

                IFeatureBase siblingFeature = null;

                // Walls already claimed mean the feature exists; it is looked up rather than
                // rebuilt.
                if (localWallFaces.Any(w => w.IsAssigned))
                {
                    // try to locate an already-extracted feature that involves these wall faces
                    foreach (var wf in localWallFaces)
                    {
                        if (!wf.IsAssigned) continue;
                        siblingFeature = FindFeatureByFaceIndex(wf.FaceIndex);
                        if (siblingFeature != null) break;
                    }
                }
                else
                {
                    switch (localType)
                    {
                        case 1:
                            // These calls bypass _processedInnerFeatureFaces, so a sibling can be
                            // built here and its loop then skipped by the caller as already
                            // assigned.
                            siblingFeature = SearchHolesAndPocketsFromWallFaces(faceNode, localWallFaces, otherInnerLoop, isRecursiveCall);
                            break;
                        case 2:
                            // Recursion into another boss on the same face; that boss skips this
                            // one's loop because its walls are now assigned, but it re-inspects
                            // every other loop.
                            siblingFeature = SearchForBossFromWallFaces(faceNode, localWallFaces, otherInnerLoop, isRecursiveCall);
                            break;
                    }
                }

                if (siblingFeature != null)
                {
                    // store sibling feature indexed by the local inner loop index
                    boss.BossSiblingFeatures[i] = siblingFeature;
                    Log($"Boss on face {faceNode.FaceIndex}: sibling at inner loop {i} is {siblingFeature.FeatureType}");
                }
            }

            // Search from top faces
            foreach (FaceNode tf in topFaces)
            {
                if (tf.HasInnerLoops & isRecursiveCall)
                {
                    SearchForInnerFeatures(tf, isRecursiveCall);
                }
            }

            // Search internal wall faces
            foreach (FaceNode wf in wallFaces)
            {
                if (wf.HasInnerLoops  & isRecursiveCall)
                {
                    SearchForInnerFeatures(wf, isRecursiveCall);
                }
            }

            return boss;
        }


        //* find first extracted feature containing a face index
        private IFeatureBase FindFeatureByFaceIndex(int faceIndex)
        {
            foreach (var f in _extractedFeatures)
            {
                // Linear scan over all features and their face lists; cost grows with feature
                // count.
                if (f.FaceIndices.Contains(faceIndex)) return f;
            }
            return null;
        }

        // Find top faces of a boss by looking for faces adjacent to wall faces but not the boss base face
        private List<FaceNode> FindBossTop(FaceNode bossBaseFace, List<FaceNode> wallFaces)
        {
            List<FaceNode> topFaces = new();
            HashSet<int> topFaceIndicesSet = new HashSet<int>();
            HashSet<int> wallFaceIndicesSet = new HashSet<int>(wallFaces.Select(w => w.FaceIndex));
            // Faces touching the base face are excluded so neighbours on the base side are not
            // taken as tops.
            HashSet<int> bossBaseConnectedFaces = new HashSet<int>(bossBaseFace.ConnectedFaceIndices);

            // For each wall face, find edges that are not adjacent to the boss base face
            foreach (FaceNode wallFace in wallFaces)
            {
                foreach (int edgeIdx in wallFace.EdgeIndices)
                {
                    // Get faces adjacent to this edge
                    int[] adjacentFaceIndices = _inputBrep.Edges[edgeIdx].AdjacentFaces();

                    foreach (int adjFaceIdx in adjacentFaceIndices)
                    {
                        // Skip if it's the wall face itself, boss base face, or already added
                        if (adjFaceIdx == wallFace.FaceIndex ||
                            topFaceIndicesSet.Contains(adjFaceIdx) ||
                            wallFaceIndicesSet.Contains(adjFaceIdx) ||
                            adjFaceIdx == bossBaseFace.FaceIndex ||
                            bossBaseConnectedFaces.Contains(adjFaceIdx))
                            continue;

                        // This is a potential top face
                        if (_brepGraph.NodesByIndex.TryGetValue(adjFaceIdx, out FaceNode adjNode))
                        {
                            topFaceIndicesSet.Add(adjFaceIdx);
                            topFaces.Add(adjNode);
                            Log($"Found boss top face: {adjFaceIdx}");
                        }
                    }
                }
            }

            Log($"FindBossTop: Found {topFaces.Count} top face(s) for boss with base face {bossBaseFace.FaceIndex}");
            return topFaces;
        }
        /// <summary>
        /// Older single-level variant used by ProcessAsSurfaceContour; unlike
        /// SearchForInnerFeatures it ignores loop convexity and has no boss branch.
        /// </summary>
        private void SearchForHolesAndPockets(FaceNode faceNode, bool isRecursiveCall)
        {


            Log($"Face {faceNode.FaceIndex} has {faceNode.InnerLoopEdgeIndices.Count} inner loops");

            // Process each inner loop separately to support multiple holes/pockets
            foreach (var innerLoop in faceNode.InnerLoopEdgeIndices)
            {
                // Find faces connected to this inner loop
                List<FaceNode> wallFaces = GetWallFacesFromEdges(faceNode, innerLoop, faceNode.FaceIndex, 0);

                // We need to know which are walls and assign face that is parent or child
                // Identify base faces - loop edges with at least one corrsponding concave inner wall face
                List<FaceNode> baseFaces = new();
                List<FaceNode> nonBaseFaces = new();

                FindBaseFaces(wallFaces,faceNode.FaceIndex, innerLoop, ref baseFaces, ref nonBaseFaces);

                if (baseFaces.Count > 0)
                {
                    if (!baseFaces.Any(face => face.IsAssigned))
                    {
                        // Find concave inner wall faces of base faces to make sure directionality is correct
                        foreach (var baseFace in baseFaces)
                        {
                            if (baseFace.HasInnerLoops)
                            {
                                List<FaceNode> innerWallFaces = GetConcaveInnerWallFacesFromBaseFace(baseFace);

                                if (innerWallFaces.Count > 0)
                                {
                                    Log($"Found {innerWallFaces.Count} inner wall faces from base face {baseFace.FaceIndex}");
                                    wallFaces.AddRange(innerWallFaces);
                                }
                            }
                        }

                        Log("-------------------------");
                        Log($"Inner loop creates a Pocket with {baseFaces.Count} base face(s) and {wallFaces.Count} wall face(s)");

                        // Debug: Log base face details including their inner loop counts
                        Log($"Base Faces: {string.Join(", ", baseFaces.Select(f => f.FaceIndex))}");

                        Log($"Wall Faces: {string.Join(", ", wallFaces.Select(f => f.FaceIndex))}");
                        Log("-------------------------");

                        PocketFeature pocket = CreatePocket(faceNode, baseFaces, innerLoop, wallFaces);
                        pocket.DetermineProperties();
                        _extractedFeatures.Add(pocket);
                    }

                    foreach (FaceNode bf in baseFaces)
                    {
                        if (bf.HasInnerLoops & isRecursiveCall)
                        {
                            Log($"Recursively searching base face {bf.FaceIndex} for nested features");
                            // Recursion goes only into base faces; the isRecursiveCall argument is
                            // false from ProcessAsSurfaceContour, so this branch is not reached
                            // from there.
                            SearchForHolesAndPockets(bf, true);
                        }
                    }
                }
                else if (nonBaseFaces.Count == 0)
                {
                    // No base faces and no non-base faces - this is a step feature (walls form a closed loop)
                    if (!wallFaces.Any(face => face.IsAssigned))
                    {
                        Log("-------------------------");
                        Log($"Inner loop creates a Step Pocket (no base, walls closed) with {wallFaces.Count} wall face(s)");
                        Log($"Wall Faces: {string.Join(", ", wallFaces.Select(f => f.FaceIndex))}");
                        Log("-------------------------");

                        PocketFeature pocket = CreatePocket(faceNode, baseFaces, innerLoop, wallFaces);
                        pocket.PocketType = PocketType.step;  // Explicitly mark as step
                        pocket.DetermineProperties();
                        _extractedFeatures.Add(pocket);
                    }
                }
                else
                {
                    // Inner loops are connected to other features - this is a hole
                    if (!wallFaces.Any(face => face.IsAssigned))
                    {
                        Log("-------------------------");
                        Log($"Inner loop creates a Hole (walls connect to {nonBaseFaces.Count} other surface(s))");
                        Log($"NonBase Faces: {string.Join(", ", nonBaseFaces.Select(f => f.FaceIndex))}");
                        Log($"Wall Faces: {string.Join(", ", wallFaces.Select(f => f.FaceIndex))}");
                        Log("-------------------------");

                        HoleFeature hole = CreateHole(faceNode, wallFaces, innerLoop);
                        hole.DetermineProperties();
                        _extractedFeatures.Add(hole);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Not called; builds one boss per face from all inner loops with no
        /// top faces.
        /// </summary>
        private void SearchForBoss(FaceNode faceNode)
        {
            // Aggregate wall faces across all inner loops - create ONE boss per face
            List<FaceNode> allWallFaces = new();
            List<int> allConvexEdges = new();

            foreach (var innerLoop in faceNode.InnerLoopEdgeIndices)
            {
                List<FaceNode> loopWallFaces = GetWallFacesFromEdges(faceNode, innerLoop, faceNode.FaceIndex, 1);
                if (loopWallFaces.Count > 0)
                {
                    allWallFaces.AddRange(loopWallFaces);
                    allConvexEdges.AddRange(innerLoop);
                }
            }

            // Create ONE boss feature per face with all loop edges and wall faces
            if (allWallFaces.Count > 0 && !faceNode.IsAssigned)
            {
                Log($"Face {faceNode.FaceIndex} creates a Boss with {allWallFaces.Count} wall face(s)");

                List<FaceNode> topFaces = new();

                BossFeature boss = CreateBoss(faceNode, allWallFaces, topFaces, allConvexEdges);
                boss.DetermineProperties();
                _extractedFeatures.Add(boss);
            }
        }

        /// <summary>
        /// Splits one connected set of unassigned faces into steps, one per group linked by concave
        /// edges.
        /// </summary>
        private void DivideStepFeatures(List<FaceNode> connectedFaces)
        {
            Log($"DivideStepFeatures: Processing {connectedFaces.Count} connected faces");
            
            // Track which faces we've assigned in this pass
            HashSet<int> processedFaces = new();
            
            // Iterate through faces and create step features
            // DO NOT filter by concave edges - this creates partial steps!
            // Instead, find ALL faces in a connected concave group from each starting face
            foreach (var faceNode in connectedFaces)
            {
                // processedFaces prevents a face from seeding a second group after being pulled
                // into an earlier one.
                if (!faceNode.IsAssigned && !processedFaces.Contains(faceNode.FaceIndex))
                {
                    // Find ALL faces connected via concave edges starting from this node
                    // Note: Concave connections may not bidirectional (edge may appear in ConcaveEdgeIndices
                    // on Face A but not on Face B due to face direction), so we iterate pairwise
                    List<FaceNode> concaveConnectedGroup = GetConcavelyConnectedFaces(faceNode, connectedFaces, processedFaces);
                    
                    if (concaveConnectedGroup.Count > 0)
                    {
                        Log($"Found concave group with {concaveConnectedGroup.Count} faces: [{string.Join(", ", concaveConnectedGroup.Select(f => f.FaceIndex))}]");
                        
                        StepFeature step = CreateStep(concaveConnectedGroup);
                        _extractedFeatures.Add(step);
                    }
                }
            }
        }

        /// <summary>
        /// Breadth-first flood over the face adjacency graph through unassigned faces; the result
        /// always contains startNode first, even if it is assigned.
        /// </summary>
        private List<FaceNode> GetConnectedUnassignedFaces(FaceNode startNode)
        {
            List<FaceNode> connectedFaces = new List<FaceNode>();
            HashSet<int> visited = new HashSet<int>();
            Queue<FaceNode> queue = new Queue<FaceNode>();

            queue.Enqueue(startNode);
            visited.Add(startNode.FaceIndex);

            while (queue.Count > 0)
            {
                FaceNode current = queue.Dequeue();
                connectedFaces.Add(current);

                // Add connected unassigned faces
                foreach (int connIdx in current.ConnectedFaceIndices)
                {
                    if (!visited.Contains(connIdx) &&
                        _brepGraph.NodesByIndex.TryGetValue(connIdx, out FaceNode connNode) &&
                        !connNode.IsAssigned)
                    { 
                        visited.Add(connIdx);
                        queue.Enqueue(connNode);
                    }
                }
            }
            

            return connectedFaces;
        }

        /// <summary>
        /// type is set to 1 when every counted loop edge is convex, 2 when every one is concave,
        /// and 3 when mixed or when no edge is marked either way (e.g. an empty loop).
        /// </summary>
        private List<FaceNode> GetWallFacesAndTypeFromEdges(FaceNode faceNode, List<int> loopEdges, int contourFaceIndex, ref int type)
        {
            List<FaceNode> wallFaces = new List<FaceNode>();
            HashSet<int> visited = new HashSet<int>();
            int concaveCount = 0;
            int convexCount = 0;
            // Convexity is read from faceNode's own edge sets, which may differ from the
            // neighbour's view of the same edge.
            foreach (var edgeIndex in loopEdges)
            {
                bool isConcave = faceNode.ConcaveEdgeIndices.Contains(edgeIndex);
                bool isConvex = faceNode.ConvexEdgeIndices.Contains(edgeIndex);
                if (isConcave) concaveCount++;
                if (isConvex) convexCount++;

                var adjacentFaces = _inputBrep.Edges[edgeIndex].AdjacentFaces();
                foreach (int faceIdx in adjacentFaces)
                {
                    // The visited set keeps each wall face once even if it shares several loop
                    // edges.
                    if (faceIdx != contourFaceIndex && !visited.Contains(faceIdx) && _brepGraph.NodesByIndex.TryGetValue(faceIdx, out FaceNode wallFace))
                    {
                        wallFaces.Add(wallFace);
                        visited.Add(faceIdx);
                    }
                }
            }
            // Classification: all concave -> 2 (Boss), all convex -> 1 (Pocket/Hole), mixed -> 3
            if (concaveCount > 0 && convexCount == 0)
                type = 2;
            else if (convexCount > 0 && concaveCount == 0)
                type = 1;
            else
                type = 3;
            return wallFaces;
        }

        /// <summary>
        /// Types 1 and 2 apply the same filter; both drop convex edges. Any other value filters
        /// nothing.
        /// </summary>
        private List<FaceNode> GetWallFacesFromEdges(FaceNode faceNode,List<int> loopEdges, int contourFaceIndex, int searchType = 0)
        {
            // 0 = skip concave loop edges
            // 1 = skip convex loop edges
            // 2 = skip convex loop edges
            List<FaceNode> wallFaces = new List<FaceNode>();
            HashSet<int> visited = new HashSet<int>();

            foreach (var edgeIndex in loopEdges)
            {
                if
                (
                    (searchType != 0 || !faceNode.ConcaveEdgeIndices.Contains(edgeIndex))
                    &&
                    (searchType != 1 || !faceNode.ConvexEdgeIndices.Contains(edgeIndex))
                    &&
                    (searchType != 2 || !faceNode.ConvexEdgeIndices.Contains(edgeIndex))
                )
                {
                    var adjacentFaces = _inputBrep.Edges[edgeIndex].AdjacentFaces();
                    foreach (int faceIdx in adjacentFaces)
                    {
                        if (faceIdx != contourFaceIndex && !visited.Contains(faceIdx) && _brepGraph.NodesByIndex.TryGetValue(faceIdx, out FaceNode wallFace))
                        { 
                            wallFaces.Add(wallFace);
                            visited.Add(faceIdx);
                        }
                    }
                }

            }
            return wallFaces;
        }

        /// <summary>
        /// For each edge of the wall faces that is not on the inner loop, find adjacent faces
        /// that are neither wall faces nor the major face (contourFaceIndex).
        /// If found, classify as base face or non-base face and lookup the corresponding FaceNode
        /// </summary>
        private void FindBaseFaces(
            List<FaceNode> wallFaces,
            int contourFaceIndex,
            List<int> innerLoopEdges,
            ref List<FaceNode> baseFaces,
            ref List<FaceNode> nonBaseFaces)
        {
            List<FaceNode> candidateBaseFaces = new();
            List<FaceNode> convexNonBaseFaces = new();  // Track non-base faces that are convex contours
            HashSet<int> wallFaceIndicesSet = new HashSet<int>(wallFaces.Select(w => w.FaceIndex));
            HashSet<int> foundFaceIndices = new HashSet<int>();

            // For each wall face
            // for each edge not in innerLoopEdges
            // find faces adjacent to minor face
            // if not the major face
            // then classify as base face candidate
            // get corresponding FaceNode and add to list
            foreach (FaceNode wallFace in wallFaces)
            {
                foreach (int wallEdgeIdx in wallFace.EdgeIndices)
                {
                    // Only consider connecting wall edges (edges NOT on the inner loop boundary).
                    // Inner loop edges connect contour->wall and should never substitute for base faces.
                    if (innerLoopEdges.Contains(wallEdgeIdx))
                        continue;

                    // Get the faces adjacent to this edge
                    var adjacentFaces = _inputBrep.Edges[wallEdgeIdx].AdjacentFaces();

                    // Find faces adjacent to this edge that are NOT the wall face or other wall faces
                    foreach (int adjFaceIdx in adjacentFaces)
                    {
                        // Skip if it's the wall face itself
                        if (adjFaceIdx == wallFace.FaceIndex)
                            continue;

                        // Skip if it's another wall face
                        if (wallFaceIndicesSet.Contains(adjFaceIdx))
                            continue;

                        // Skip if it's the contour face itself
                        if (adjFaceIdx == contourFaceIndex)
                            continue;

                        // Already processed
                        if (foundFaceIndices.Contains(adjFaceIdx))
                            continue;

                        // Look up the FaceNode in _brepGraph by face index
                        if (_brepGraph.NodesByIndex.TryGetValue(adjFaceIdx, out FaceNode adjFaceNode))
                        {
                            // Each far face is classified once, from the first wall edge that
                            // reaches it.
                            foundFaceIndices.Add(adjFaceIdx);
                            
                            // Contour faces are never pocket/hole base faces
                            if (adjFaceNode.FeatureType != FeatureType.FaceContour)
                            {
                                // Check if ALL its connecting edges (to wall faces) are convex
                                // These become convex contour bosses instead of non-base faces
                                var connectingEdges = adjFaceNode.OuterLoopEdgeIndices
                                    .Where(e => wallFaces.Any(w => w.EdgeIndices.Contains(e)))
                                    .ToList();
                                
                                bool hasConcaveConnection = false;
                                foreach (int connEdge in connectingEdges)
                                {
                                    if (adjFaceNode.ConcaveEdgeIndices.Contains(connEdge))
                                    {
                                        hasConcaveConnection = true;
                                        break;
                                    }
                                }
                                
                                Log($"Candidate face {adjFaceIdx}: connecting edges to walls = [{string.Join(", ", connectingEdges)}]");
                                
                                if (hasConcaveConnection)
                                {
                                    // At least one connecting edge is concave - this is a potential base face
                                    Log($"Candidate base face {adjFaceNode.FaceIndex} added (has concave connecting edges)");
                                    candidateBaseFaces.Add(adjFaceNode);
                                }
                                else
                                {
                                    // ALL connecting edges are convex - this is a convex contour/boss, NOT a base face
                                    Log($"Candidate face {adjFaceNode.FaceIndex} is nonBaseFace (all connecting edges convex)");
                                    convexNonBaseFaces.Add(adjFaceNode);
                                }
                            }
                            else
                            {
                                convexNonBaseFaces.Add(adjFaceNode);
                            }
                        }
                    }
                }
            }

            // Replaces the caller's lists rather than appending, so any earlier content is
            // dropped.
            baseFaces = candidateBaseFaces;
            nonBaseFaces = convexNonBaseFaces;
        }

        /// <summary>
        /// Get wall faces that are concave towards an already identified base face
        /// Only considers wall faces connected via inner loop edges (not base face's outer boundary)
        /// </summary>
        private List<FaceNode> GetConcaveInnerWallFacesFromBaseFace(FaceNode baseFace)
        {
            List<FaceNode> concaveInnerWallFaces = new();
            HashSet<int> addedFaceIndices = new();

            // Check each inner loop of the base face
            foreach (var innerLoop in baseFace.InnerLoopEdgeIndices)
            {
                // Check if all edges in this loop are concave
                bool isClosedConcaveLoop = true;
                foreach (int edgeIdx in innerLoop)
                {
                    // Convexity is taken from the base face's own concave set; an empty loop
                    // counts as concave and adds nothing.
                    if (!baseFace.ConcaveEdgeIndices.Contains(edgeIdx))
                    {
                        isClosedConcaveLoop = false;
                        break;
                    }
                }

                // Only process closed concave inner loops
                if (isClosedConcaveLoop)
                {
                    // Find wall faces bordering this inner loop
                    foreach (int edgeIdx in innerLoop)
                    {
                        var adjacentFaces = _inputBrep.Edges[edgeIdx].AdjacentFaces();

                        foreach (int faceIdx in adjacentFaces)
                        {
                            // Skip if it's the base face itself
                            if (faceIdx == baseFace.FaceIndex)
                                continue;

                            // Skip if already added
                            if (addedFaceIndices.Contains(faceIdx))
                                continue;

                            // Look up the wall FaceNode
                            if (_brepGraph.NodesByIndex.TryGetValue(faceIdx, out FaceNode wallFaceNode))
                            {
                                concaveInnerWallFaces.Add(wallFaceNode);
                                addedFaceIndices.Add(faceIdx);
                            }
                        }
                    }
                }
            }

            return concaveInnerWallFaces;
        }

        /// <summary>
        /// Find all faces connected via concave edges in both directions
        /// Checks if neighboring faces have the connecting edge marked as concave
        /// This is more reliable than checking if a face has FeatureType since it's available for all faces
        /// </summary>
        private List<FaceNode> GetConcavelyConnectedFaces(FaceNode startNode, List<FaceNode> availableFaces, HashSet<int> processedFaces)
        {
            // Grows only through the current face's own concave edges; a face whose shared edge is
            // concave only from the neighbour's side is reached only from that neighbour.
            List<FaceNode> concaveConnectedGroup = new();
            HashSet<int> visited = new();
            Queue<FaceNode> queue = new();

            // Create a quick lookup for available faces
            HashSet<int> availableIndices = new(availableFaces.Select(f => f.FaceIndex));

            queue.Enqueue(startNode);
            visited.Add(startNode.FaceIndex);

            while (queue.Count > 0)
            {
                FaceNode current = queue.Dequeue();
                concaveConnectedGroup.Add(current);
                // Writes into the caller's processedFaces so DivideStepFeatures skips grouped
                // faces.
                processedFaces.Add(current.FaceIndex);

                // For each concave edge this face has
                foreach (int edgeIdx in current.ConcaveEdgeIndices)
                {
                    // Get faces adjacent to this edge
                    var adjacentFaceIndices = _inputBrep.Edges[edgeIdx].AdjacentFaces();

                    foreach (int faceIdx in adjacentFaceIndices)
                    {
                        // Skip self
                        if (faceIdx == current.FaceIndex)
                            continue;

                        // Skip if already visited
                        if (visited.Contains(faceIdx))
                            continue;

                        // Only consider faces that are in our available set (from GetConnectedUnassignedFaces)
                        if (!availableIndices.Contains(faceIdx))
                            continue;

                        // Get the neighboring face node
                        if (_brepGraph.NodesByIndex.TryGetValue(faceIdx, out FaceNode neighbor))
                        {
                            // Skip if already assigned to another feature
                            if (neighbor.IsAssigned)
                                continue;

                            // Add this neighbor - it's connected via concave edge and available for grouping
                            visited.Add(faceIdx);
                            queue.Enqueue(neighbor);
                        }
                    }
                }
            }

            return concaveConnectedGroup;
        }

        // Create SurfaceContour feature from a planar face with 1+ inner loops
        private FaceContourFeature CreateSurfaceContour(FaceNode faceNode, FaceContourType faceContourType = FaceContourType.None)
        {
            Log($"Creating SurfaceContour feature from face {faceNode.FaceIndex}");

            int faceIndex = faceNode.FaceIndex;
            BrepFace face = _inputBrep.Faces[faceIndex];

            // Create the SurfaceContour feature
            FaceContourFeature contour = new FaceContourFeature
            {
                Index = faceIndex,
                FaceIndices = new List<int> { faceIndex },
                OuterContourType = faceContourType,
                BaseFace = face.DuplicateFace(false),
                BaseFaceIndex = faceIndex,
                AllFaces = new List<Brep> { face.DuplicateFace(false) },
                BoundingBox = face.GetBoundingBox(true),
                ConnectedGeometryIndices = faceNode.ConnectedFaceIndices,
                IsCutableBySaw = false
            };

            // Determine properties
            contour.DetermineProperties();

            // Mark face as assigned
            faceNode.IsAssigned = true;
            // Recording FaceContour here lets FindBaseFaces treat this face as a non-base face
            // later.
            faceNode.FeatureType = contour.FeatureType;

            _extractedFeatures.Add(contour);

            return contour;
        }

        private HoleFeature CreateHole(FaceNode contourFace, List<FaceNode> wallFaces, List<int> innerLoop)
        {
            Log($"Creating Hole feature from contour face {contourFace.FaceIndex} and {wallFaces.Count} wall faces");

            // Mark faces as assigned
            wallFaces.ForEach(face => face.IsAssigned = true);

            List<int> wallFacesIndices = wallFaces.Select(f => f.FaceIndex).ToList();

            // Get inner loop curve from contour face
            Curve holeStartCurve = BuildCurveFromEdgeIndices(innerLoop);

            // Get outer loop curve (other wall face edges not in innerLoop)
            HashSet<int> innerLoopSet = new(innerLoop);
            HashSet<int> wallFacesSet = new(wallFacesIndices);

            List<int> outerLoopEdges = new();
            // The contour face always counts as a parent even though it contributes no end-curve
            // edges.
            HashSet<int> parentFaceIndicesSet = new() { contourFace.FaceIndex };

            // Identify parent faces adjacent to wallFaces that are NOT in wallFacesIndices
            foreach (FaceNode wf in wallFaces)
            {
                foreach (int edgeIdx in wf.EdgeIndices)
                {
                    if (!innerLoopSet.Contains(edgeIdx))
                    {
                        var adjacentFaceIndices = _inputBrep.Edges[edgeIdx].AdjacentFaces();
                        foreach (int faceIdx in adjacentFaceIndices)
                        {
                            if (faceIdx != wf.FaceIndex && !wallFacesSet.Contains(faceIdx))
                            {
                                parentFaceIndicesSet.Add(faceIdx);
                                // Edges facing the contour face are kept out, so the end curve
                                // traces only the far rim of the hole.
                                if (faceIdx != contourFace.FaceIndex && !outerLoopEdges.Contains(edgeIdx))
                                    outerLoopEdges.Add(edgeIdx);
                            }
                        }
                    }
                }
            }

            Curve holeEndCurve = BuildCurveFromEdgeIndices(outerLoopEdges);

            Log($"Hole parent faces: [{string.Join(", ", parentFaceIndicesSet)}]");

            // Create hole feature with all wall faces bundled
            HoleFeature hole = new HoleFeature
            {
                Index = wallFaces.Count > 0 ? wallFaces[0].FaceIndex : contourFace.FaceIndex,
                FaceIndices = wallFacesIndices,
                FeatureType = FeatureType.Hole,
                HoleType = HoleType.None, // Will be determined by DetermineProperties
                HoleShape = HoleShape.None,
                BaseFace = null,
                BaseFaceIndex = -1,
                AllFaces = wallFaces.Select(f => _inputBrep.Faces[f.FaceIndex].DuplicateFace(false)).ToList(),
                WallFacesIndices = wallFacesIndices,
                BoundingBox = BoundingBox.Empty,
                ConnectedGeometryIndices = wallFacesIndices,
                ParentFaceIndices = parentFaceIndicesSet.ToList(),
                HoleStartCurve = holeStartCurve,
                HoleEndCurve = holeEndCurve
            };

            // Determine hole properties
            hole.DetermineProperties();

            return hole;
        }

        private PocketFeature CreatePocket(FaceNode contourFace, List<FaceNode> baseFaces, List<int> innerLoop, List<FaceNode> wallFaces)
        {
            Log($"Creating Pocket feature from contour face {contourFace.FaceIndex}, {baseFaces.Count} base faces and {wallFaces.Count} wall faces");

            baseFaces.ForEach(face => face.IsAssigned = true);
            wallFaces.ForEach(face => face.IsAssigned = true);

            List<int> baseFacesIndices = baseFaces.Select(f => f.FaceIndex).ToList();
            List<int> wallFacesIndices = wallFaces.Select(f => f.FaceIndex).ToList();

            // Index prefers the first base face, then the first wall, then the contour face; e.g.
            // no base and walls [7, 9] gives 7.
            int featureIndex = baseFaces.Count > 0 ? baseFaces[0].FaceIndex : 
                              wallFaces.Count > 0 ? wallFaces[0].FaceIndex : contourFace.FaceIndex;

            Curve pocketEdgeLoopCurve = BuildCurveFromEdgeIndices(innerLoop);

            // Create pocket feature with base and wall faces bundled
            PocketFeature pocket = new PocketFeature
            {
                Index = featureIndex,
                FaceIndices = baseFacesIndices.Concat(wallFacesIndices).ToList(),
                FeatureType = FeatureType.Pocket,
                PocketType = PocketType.None,
                PocketBaseShape = PocketBaseShape.None,
                BaseFaces = baseFaces.Select(f => _inputBrep.Faces[f.FaceIndex].DuplicateFace(false)).ToList(),
                BaseFacesIndices = baseFacesIndices,
                PocketEdgeLoopIndices = innerLoop,
                PocketEdgeLoopCurve = pocketEdgeLoopCurve,
                OtherFaces = wallFaces.Select(f => _inputBrep.Faces[f.FaceIndex].DuplicateFace(false)).ToList(),
                OtherFacesIndices = wallFacesIndices,
                AllFaces = baseFaces.Concat(wallFaces).Select(f => _inputBrep.Faces[f.FaceIndex].DuplicateFace(false)).ToList(),
                BoundingBox = BoundingBox.Empty,
                ConnectedGeometryIndices = baseFacesIndices.Concat(wallFacesIndices).ToList(),
                maxDepth = 0,
                ParentFaceIndex = contourFace.FaceIndex,
                ParentFace = _inputBrep.Faces[contourFace.FaceIndex].DuplicateFace(false)
            };

            // Compute BaseFaceInnerLoopIsConcave per base face, per inner loop
            foreach (var baseFaceNode in baseFaces)
            {
                var perFaceInner = new List<bool>();
                foreach (var edgeLoop in baseFaceNode.InnerLoopEdgeIndices)
                {
                    // An empty loop is recorded as not concave, unlike
                    // GetConcaveInnerWallFacesFromBaseFace which treats it as concave.
                    bool allConcave = edgeLoop.Count > 0 && edgeLoop.All(e => baseFaceNode.ConcaveEdgeIndices.Contains(e));
                    perFaceInner.Add(allConcave);
                }
                // One list per base face, in the same order as BaseFaces and BaseFacesIndices.
                pocket.BaseFaceInnerLoopIsConcave.Add(perFaceInner);
            }

            return pocket;
        }

        private Curve BuildCurveFromEdgeIndices(List<int> edgeIndices)
        {
            if (edgeIndices == null || edgeIndices.Count == 0)
                return null;

            List<Curve> curves = new List<Curve>();
            foreach (int edgeIdx in edgeIndices)
            {
                // Indices outside the brep's edge range are dropped without a log.
                if (edgeIdx >= 0 && edgeIdx < _inputBrep.Edges.Count)
                {
                    Curve edgeCurve = _inputBrep.Edges[edgeIdx].DuplicateCurve();
                    if (edgeCurve != null) curves.Add(edgeCurve);
                }
            }

            if (curves.Count == 0)
                return null;

            Curve[] joined = Curve.JoinCurves(curves);
            // JoinCurves can give several pieces when edges do not chain; only the first is kept
            // and the rest discarded.
            return joined != null && joined.Length > 0 ? joined[0] : null;
        }

        /// <summary>
        /// ParentFaceIndex is -1 because the reverse search starts from the base and has no contour
        /// face; PocketEdgeLoopIndices stays unset.
        /// </summary>
        private PocketFeature CreatePocket(FaceNode baseFace, List<FaceNode> wallFaces)
        {
            // Overload for reverse pockets - it is pocket only
            Log($"Creating Reverse Pocket feature without knowing contour face with 1 base face and {wallFaces.Count} wall faces");

            baseFace.IsAssigned = true;
            wallFaces.ForEach(face => face.IsAssigned = true);

            int featureIndex = baseFace.FaceIndex;
            List<int> baseFaceIndices = new List<int> { baseFace.FaceIndex };
            List<int> wallFaceIndices = wallFaces.Select(f => f.FaceIndex).ToList();

            PocketFeature pocket = new PocketFeature
            {
                Index = featureIndex,
                FaceIndices = baseFaceIndices.Concat(wallFaceIndices).ToList(),
                FeatureType = FeatureType.Pocket,
                PocketType = PocketType.None,
                PocketBaseShape = PocketBaseShape.None,
                BaseFaces = new List<Brep> { _inputBrep.Faces[baseFace.FaceIndex].DuplicateFace(false) },
                BaseFacesIndices = baseFaceIndices,
                OtherFaces = wallFaces.Select(f => _inputBrep.Faces[f.FaceIndex].DuplicateFace(false)).ToList(),
                OtherFacesIndices = wallFaceIndices,
                AllFaces = new List<Brep> { _inputBrep.Faces[baseFace.FaceIndex].DuplicateFace(false) }
                    .Concat(wallFaces.Select(f => _inputBrep.Faces[f.FaceIndex].DuplicateFace(false))).ToList(),
                BoundingBox = BoundingBox.Empty,
                ConnectedGeometryIndices = baseFaceIndices.Concat(wallFaceIndices).ToList(),
                maxDepth = 0,
                ParentFaceIndex = -1
            };

            // Compute BaseFaceInnerLoopIsConcave for the base face
            var innerLoopConcavity = new List<bool>();
            foreach (var edgeLoop in baseFace.InnerLoopEdgeIndices)
            {
                bool allConcave = edgeLoop.Count > 0 && edgeLoop.All(e => baseFace.ConcaveEdgeIndices.Contains(e));
                innerLoopConcavity.Add(allConcave);
            }
            pocket.BaseFaceInnerLoopIsConcave.Add(innerLoopConcavity);

            return pocket;
        }

        /// <summary>
        /// The main face is marked assigned too, so a face carrying a boss cannot become a surface
        /// contour later.
        /// </summary>
        private BossFeature CreateBoss(FaceNode mainFace , List<FaceNode> wallFaces, List<FaceNode> topFaces, List<int> innerLoop = null)
        {
            Log($"Creating Boss feature from main face {mainFace.FaceIndex} and {wallFaces.Count} wall faces");

            // Mark faces as assigned
            mainFace.IsAssigned = true;
            wallFaces.ForEach(face => face.IsAssigned = true);

            List<int> wallFacesIndices = wallFaces.Select(f => f.FaceIndex).ToList();
            List<int> topFacesIndices = topFaces.Select(f => f.FaceIndex).ToList();

            // Create boss curve from inner loop if provided
            Curve bossBaseCurve = innerLoop != null ? BuildCurveFromEdgeIndices(innerLoop) : null;

            // Create boss feature with main and wall faces bundled
            BossFeature boss = new BossFeature
            {
                Index = mainFace.FaceIndex,
                FaceIndices = new List<int> { mainFace.FaceIndex }.Concat(wallFacesIndices).ToList(),
                FeatureType = FeatureType.Boss,
                BossType = BossType.None, // Will be determined by DetermineProperties
                BaseFace = _inputBrep.Faces[mainFace.FaceIndex].DuplicateFace(false),
                BaseFaceIndex = mainFace.FaceIndex,
                AllFaces = new List<Brep> { _inputBrep.Faces[mainFace.FaceIndex].DuplicateFace(false) }
                    .Concat(wallFaces.Select(f => _inputBrep.Faces[f.FaceIndex].DuplicateFace(false))).ToList(),
                WallFacesIndices = wallFacesIndices,
                TopFaces = topFaces.Select(f => _inputBrep.Faces[f.FaceIndex].DuplicateFace(false)).ToList(),
                TopFacesIndices = topFacesIndices,
                ParentFaceIndices = topFacesIndices,
                BossBaseCurve = bossBaseCurve,
                BoundingBox = BoundingBox.Empty,
                ConnectedGeometryIndices = new List<int> { mainFace.FaceIndex }.Concat(wallFacesIndices).ToList()
            };

            return boss;
        }

        private StepFeature CreateStep(List<FaceNode> connectedFaces)
        {
            // Mark all faces as assigned
            connectedFaces.ForEach(face => face.IsAssigned = true);

            // Create step feature with all connected faces bundled
            // Set initial index for sorting - uses first face index
            FaceNode firstFace = connectedFaces[0];
            List<int> faceIndices = connectedFaces.Select(f => f.FaceIndex).ToList();

            // Create HashSet for faster lookup of faces in this step
            HashSet<int> stepFaceIndices = new HashSet<int>(faceIndices);

            // Duplicate all faces in the step
            List<Brep> allFaces = connectedFaces.Select(f => _inputBrep.Faces[f.FaceIndex].DuplicateFace(false)).ToList();

            // Find base face candidates: step faces connected to faces that don't belong to the step
            // Collect these from all edges of the step faces
            HashSet<int> baseFaceCandidateIndices = new HashSet<int>();
            List<int> adjacentFeatureFaceIndices = new List<int>();
            Dictionary<int, int> faceConnectionCounts = new Dictionary<int, int>();
            HashSet<int> allAdjacentFaces = new HashSet<int>();

            // Analyze each face in the step and count internal connections
            foreach (FaceNode stepFace in connectedFaces)
            {
                int internalConnectionCount = 0;

                // Count connections to faces within the step
                foreach (int connectedFaceIdx in stepFace.ConnectedFaceIndices)
                {
                    if (stepFaceIndices.Contains(connectedFaceIdx))
                    {
                        internalConnectionCount++;
                    }
                }

                faceConnectionCounts[stepFace.FaceIndex] = internalConnectionCount;

                // Find faces adjacent to this step face that are NOT in the step
                foreach (int edgeIdx in stepFace.EdgeIndices)
                {
                    var adjacentFaceIndices = _inputBrep.Edges[edgeIdx].AdjacentFaces();
                    foreach (int adjFaceIdx in adjacentFaceIndices)
                    {
                        if (adjFaceIdx != stepFace.FaceIndex && !stepFaceIndices.Contains(adjFaceIdx))
                        {
                            allAdjacentFaces.Add(adjFaceIdx);

                            // Get the FaceNode and check if it's a feature (not none type)
                            if (_brepGraph.NodesByIndex.TryGetValue(adjFaceIdx, out FaceNode adjNode))
                            {
                                // A face is a base face if assigned ( extracted feature) or type is not none
                                if (adjNode.IsAssigned || adjNode.FeatureType != FeatureType.None)
                                {
                                    // This face has become a feature, so it's a base face candidate for this step
                                    baseFaceCandidateIndices.Add(stepFace.FaceIndex);

                                    if (!adjacentFeatureFaceIndices.Contains(adjFaceIdx))
                                    {
                                        adjacentFeatureFaceIndices.Add(adjFaceIdx);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            Log($"Creating StepFeature with {connectedFaces.Count} connected faces: [{string.Join(", ", faceIndices)}]");
            Log($"Base face candidates (connected to other features): [{string.Join(", ", baseFaceCandidateIndices)}]");
            Log($"Face connection counts: {string.Join(", ", faceConnectionCounts.Select(kvp => $"{kvp.Key}:{kvp.Value}"))}");

            StepFeature step = new StepFeature
            {
                Index = firstFace.FaceIndex,
                FaceIndices = faceIndices,
                FeatureType = FeatureType.Step,
                StepType = StepType.None, // Will be determined by DetermineProperties
                BaseFace = null,
                AllFaces = allFaces,
                FullBrep = _inputBrep.DuplicateBrep(),
                WallAdjacentFaceIndices = allAdjacentFaces.ToList(),
                BoundingBox = BoundingBox.Empty,
                ConnectedGeometryIndices = adjacentFeatureFaceIndices,
                BaseFaceCandidateIndices = baseFaceCandidateIndices,
                FaceConnectionCounts = faceConnectionCounts
            };

            // Determine step properties
            step.DetermineProperties();

            return step;
        }
    }
}
