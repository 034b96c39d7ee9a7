/*
 * Turns machining features found on a brep into ordered robot target planes, tool path curves and
 * tool IDs, grouped in one data tree branch per machined feature. SolveInstance reads the inputs
 * and drops contour faces that point downwards. It matches each feature to a tool and sorts the
 * features by tool priority, then by the distance of the feature's center from the robot home,
 * then by feature type. For each feature it finds a home plane, builds moves from the previous
 * home, runs the generator for that feature type and appends tool change, move and cutting planes
 * to the branch. The running list of processed faces, the last tool ID and the last home plane
 * carry across iterations. A final return move is added and consecutive planes are checked for
 * large rotations.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Geometry;
using Grasshopper;
using lornenor.ToolPathGenerator;
using lornenor.AllConfig;
using lornenor.DataModels;
using lornenor.FeatureEngine;
using lornenor.Params;

namespace lornenor.Components.Path
{
    /// <summary>
    /// Grasshopper component whose work all happens in SolveInstance; every helper below is static
    /// and keeps nothing between solutions.
    /// </summary>
    public class PlaneListComponent : GH_Component
    {
        /// <summary>
        /// Registers the name, the nickname and the description, under category "TalvidorRobot" and
        /// subcategory "03 Path".
        /// </summary>
        public PlaneListComponent() : base("Create KUKA Plane List", "KPL", "Create KUKA tool paths and plane list from given brep features",
                                           "TalvidorRobot", "03 Path")
        { }

        /// <summary>
        /// Registration order sets the indices 0 to 5 that the Optional flags below use.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // SolveInstance reads these inputs by name ("Features", "Tools", "OriginalBrep",
            // "RobotHome", "Path Config", "ToolChangePaths"), so a renamed parameter must be
            // renamed there as well.
            pManager.AddParameter(new Param_Feature(), "Features", "Fs", "Features of Brep\n角材の特徴", GH_ParamAccess.list);
            pManager.AddParameter(new Param_ToolDefinition(), "Tools", "T", "List of Tools\nツール", GH_ParamAccess.list);
            pManager.AddBrepParameter("OriginalBrep", "OB", "Original Brep\n加工前の角材", GH_ParamAccess.item);
            pManager.AddPointParameter("RobotHome", "RH", "Robot's Home Position", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Config(), "Path Config", "PC", "Path Config", GH_ParamAccess.item); // Optional
            pManager.AddParameter(new Param_ToolPathPlane(), "ToolChangePaths", "TCP", "Tool Change Path as List", GH_ParamAccess.list); // Optional

            // Indices 1, 4 and 5 are Tools, Path Config and ToolChangePaths; reordering the inputs
            // above means updating these.
            pManager[1].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        /// <summary>
        /// SolveInstance writes outputs by index 0 to 4, so this order must match the SetData calls
        /// at its end.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Logs", "L", "Logs during plane extraction", GH_ParamAccess.list);
            pManager.AddParameter(new Param_ToolPathPlane(), "ToolPathPlanes", "TPP", "Tool Path Planes", GH_ParamAccess.tree);
            pManager.AddPlaneParameter("PlaneList", "PL", "Plane Lists", GH_ParamAccess.tree);
            pManager.AddCurveParameter("ToolPathCurves", "TPC", "All Tool Path Curves for plane cretion", GH_ParamAccess.tree);
            pManager.AddTextParameter("ToolIDs", "TID", "All Tools ID Used", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // An unlicensed run shows the reason as an error and produces no output at all.
            if (!License.LicenseManager.IsLicensed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, License.LicenseManager.InvalidReason);
                return;
            }

            // --- 1) GATHER INPUT ---
            List<FeatureEngine.IFeatureBase> inputFeatures = new List<FeatureEngine.IFeatureBase>();
            // With no features there is nothing to order, so the solve stops with a warning.
            if (!DA.GetDataList("Features", inputFeatures) || inputFeatures == null || inputFeatures.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No features provided");
                return;
            }

            List<ToolDataModels.ToolDefinition> tools = new List<ToolDataModels.ToolDefinition>();
            // Missing tools only warn; the solve goes on with an empty tool list, which is then
            // handed to every MatchTool call and every generator.
            if (!DA.GetDataList("Tools", tools) || tools == null || tools.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No tools provided");
            }
            Brep originalBrep = null;
            // Downstream code needs the unmachined brep for home searches and face moves, so the
            // solve stops without it.
            if (!DA.GetData("OriginalBrep", ref originalBrep) || originalBrep == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No Original Brep provided");
                return;
            }

            Point3d robotHomePoint = Point3d.Unset;
            // Point3d.Unset is the sentinel for "no point given"; without a home point there is no
            // start or end plane.
            if (!DA.GetData("RobotHome", ref robotHomePoint) || robotHomePoint == Point3d.Unset)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No Robot Home Point provided");
                return;
            }

            // Optional inputs
            bool addToolChangePath = false;
            List<ToolPathPlaneModel> toolChangePathModel = new List<ToolPathPlaneModel>();
            // The flag is set only when GetDataList reports success; tool change planes are also
            // guarded by the list count further down.
            if (DA.GetDataList("ToolChangePaths", toolChangePathModel))
            {
                addToolChangePath = true;
            }

            PathConfig pathConfig = null;
            // The success result is ignored on purpose because the input is optional; a null
            // config is replaced with the defaults below.
            DA.GetData("Path Config", ref pathConfig);

            // Use default path config if none is given
            if (pathConfig == null)
            {
                pathConfig = new PathConfig();
            }

            // This one list instance is assigned to every generator, so all generators see the
            // same path configuration.
            List<IConfigBase> allConfigs = new List<IConfigBase> { pathConfig };

            // This offset is passed to the home plane search for every feature.
            double faceOffset = pathConfig.HomePositionOffset; // Optional home position z coordinate offset

            // --- Set Robot's Home position as a plane -----------------------------------------
            Plane robotHomePosition = new Plane(robotHomePoint, Vector3d.ZAxis);
            // The robot home plane is the start of the first approach, the end of the final return
            // and the reference plane for tool change paths.
            robotHomePosition = ToolPathUtility.OrientHomePlane(robotHomePosition);

            // --- 2) TYPE-SPECIFIC LISTS ---
            var faces        = inputFeatures.OfType<FaceContourFeature>().ToList();
            // Only these five feature types are ordered and processed; features of any other type
            // in the input are silently left out.
            var pockets         = inputFeatures.OfType<PocketFeature>().ToList();
            var holes           = inputFeatures.OfType<HoleFeature>().ToList();
            var bosses          = inputFeatures.OfType<BossFeature>().ToList();
            var steps           = inputFeatures.OfType<StepFeature>().ToList();
            // --- 3) LOGS LIST FOR COLLECTED INFO ---
            List<string> logs = new List<string>();

            // --- DATATREES FOR OUTPUT EN BLOCS ---
            var planeListTree = new DataTree<Plane>();
            var toolPathCurveTree = new DataTree<Curve>();
            var toolPathPlaneModelTree = new DataTree<ToolPathPlaneModel>();
            var toolIDsTree = new DataTree<string>();

            var toolDefinitions = new List<ToolDataModels.ToolDefinition>();

            // When tools are given, the input list instance itself becomes toolDefinitions;
            // otherwise it stays an empty list.
            if (tools.Count > 0)
            {
                toolDefinitions = tools;
            }

            // Faces already processed by previous generators
            var currentProcessedFaces = new List<int>();
            // path index counter
            int gh_path_index = 0;
            // Remove faces pointing downwards (bottom faces)
            faces.RemoveAll(f =>
            {
                // The check uses the first face of the feature's base brep and takes its normal at
                // the middle of its UV domain.
                var baseFace = f.BaseFace.Faces[0];
                var normal = baseFace.NormalAt(baseFace.Domain(0).Mid, baseFace.Domain(1).Mid);
                normal.Unitize();
                // A dot product below -0.866 (cos 150°) means the normal lies within 30° of
                // straight down. For example, normal (0,0,-1) gives -1 and is removed, while
                // (0,0.6,-0.8) gives -0.8 (about 143°) and is kept.
                return normal * Vector3d.ZAxis < -0.866;
            });

            // ToDictionary throws on a duplicate BaseFaceIndex, so each remaining contour face
            // needs a distinct index. The map holds only faces that passed the downward filter, so
            // holes and pockets whose parent is a bottom face find no entry here.
            var validContourFaceMap = faces.ToDictionary(f => f.BaseFaceIndex, f => f);

            // --- 4) ORDER FEATURES BY TOOL -> NEAREST TO HOME POSITION + FEATURE TYPE PRIORITY ---
            // Create list with all features and their best matching tools
            var orderedFeaturesList = new List<(FeatureEngine.IFeatureBase Feature, DataModels.ToolType Tool, Point3d Center)>();

            foreach (var f in faces)
            {
                // Each type uses its own generator's MatchTool; the tool is used only for sorting,
                // and each generator picks its tool again when it runs.
                orderedFeaturesList.Add((f, ContourToolPathGenerator.MatchTool(f, toolDefinitions), GetFeatureCenter(f, validContourFaceMap)));
            }
            foreach (var p in pockets)
            {
                orderedFeaturesList.Add((p, PocketToolPathGenerator.MatchTool(p, toolDefinitions), GetFeatureCenter(p, validContourFaceMap)));
            }
            foreach (var h in holes)
            {
                orderedFeaturesList.Add((h, HoleToolPathGenerator.MatchTool(h, toolDefinitions), GetFeatureCenter(h, validContourFaceMap)));
            }
            foreach (var b in bosses)
            {
                orderedFeaturesList.Add((b, BossToolPathGenerator.MatchTool(b, toolDefinitions), GetFeatureCenter(b, validContourFaceMap)));
            }
            foreach (var s in steps)
            {
                orderedFeaturesList.Add((s, StepToolPathGenerator.MatchTool(s, toolDefinitions), GetFeatureCenter(s, validContourFaceMap)));
            }

            // Sort keys apply in order: tool priority, then distance to home, then feature type.
            // For example, Saw features at 100 and 50 and a Router feature at 10 come out as Saw
            // 50, Saw 100, Router 10. LINQ OrderBy is stable, so full ties keep the input order
            // (faces, pockets, holes, bosses, steps).
            var orderedFeatures = orderedFeaturesList
                .OrderBy(x => GetToolPriority(x.Tool))
                .ThenBy(x => x.Center.DistanceTo(robotHomePosition.Origin))
                .ThenBy(x => GetFeatureTypePriority(x.Feature.FeatureType))
                .ToList();


            // --- 5) MAIN LOOP: PATH + PLANE EXTRACTION PER FEATURE ---
            Plane lastHomePosition = robotHomePosition;
            // Starting as the text "none" rather than null means the first feature that produces
            // planes is compared with "none", so it gets tool change planes whenever a matching
            // tool change path exists.
            string lastToolIDUsed = "none";
            string toolIDUsed = "none";
            for (int i = 0; i < orderedFeatures.Count; i++)
            {
                // The tool and center in the tuple served only the ordering and are discarded
                // here.
                var (feat, _, _) = orderedFeatures[i];
                // (a) Determine Home plane for this feature
                var home = GetHomePositionForFeature(feat, originalBrep, faceOffset, validContourFaceMap);
                // Feature home planes are oriented the same way as the robot home plane, so moves
                // between them compare like frames.
                home = ToolPathUtility.OrientHomePlane(home);

                // (b) Generate home movement planes as a list
                List<Plane> homeMovePlaneLists = new List<Plane>();

                // Don't compare the first feature
                if (i == 0)
                {
                    // The first feature has no previous feature home, so a single approach plane
                    // from the robot home is used.
                    homeMovePlaneLists = new List<Plane> { MovePathUtility.GetApproachPlane(robotHomePosition, home) };
                }
                else
                {
                    // Use index + face ref
                    if (faces.Count > 0)
                    {
                        // The index of this feature's own face in the face list, or -1 when the
                        // feature is no face contour, so that no candidate face is left out.
                        var faceIndex = faces.IndexOf(feat as FaceContourFeature);
                        // With contour faces present, the move from the previous feature home is
                        // routed using the face list and the brep, so it can yield several planes.
                        homeMovePlaneLists = MovePathUtility.FaceHomeToFaceHomeSmoothMovement(lastHomePosition, home, faceIndex, originalBrep, faces);
                    }
                    // Move to home position directly
                    else
                    {
                        // Without contour faces there is no face geometry to route along, so the
                        // move is a single approach plane.
                        homeMovePlaneLists = new List<Plane> { MovePathUtility.GetApproachPlane(lastHomePosition, home) };
                    }
                }

                // Create Data Tree Home location
                var homeMovePath = new GH_Path(gh_path_index++);
                // The branch index has already been taken whether or not this feature produces
                // planes, so a feature without output leaves a gap in branch numbering. Each move
                // plane is tagged as a Move with the label "Move".
                var homeToolPathPlaneModelList = new List<ToolPathPlaneModel>();
                foreach (var p in homeMovePlaneLists)
                {
                    homeToolPathPlaneModelList.Add(new ToolPathPlaneModel(p, ToolPathType.Move, "Move"));
                }

                // (c) Dispatch to specific generator
                bool isFeatureAdded = false;
                // All five branches follow the same sequence: generate, report errors, append the
                // output if there are planes, then merge the processed faces. Only the contour,
                // boss and step generators also receive the original brep.
                if (feat is FaceContourFeature fc)
                {
                    // The generator receives the faces already handled by earlier features; what
                    // it handles itself is read back from gen.currentProcessedFaces after it runs.
                    var gen = new ContourToolPathGenerator(fc, toolDefinitions, currentProcessedFaces, home, originalBrep);
                    gen.allConfigs = allConfigs;
                    gen.GenerateToolPath();

                    // Generator errors become runtime errors but do not stop the loop; the later
                    // features are still processed.
                    foreach (var err in gen.errorMessages)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, err);
                    // A feature counts only if it produced planes. Otherwise its move planes are
                    // discarded and lastHomePosition stays unchanged, so the next feature moves
                    // from the earlier home.
                    if (gen.planeList.Count > 0)
                    {
                        isFeatureAdded = true;
                        toolIDUsed = gen.toolIDUsed;

                        // --- ADD TOOL CHANGE PLANES IF TOOL IN LISTS ARE DIFFERENT ---
                        if (toolChangePathModel.Count > 0)
                        {
                            // Tool change planes go in before the move planes in the same branch,
                            // so each branch reads as tool change, move to home, then cutting
                            // planes.
                            AddToolChangePlanesIfNeeded(toolIDUsed, lastToolIDUsed, addToolChangePath,
                                toolChangePathModel, robotHomePosition, homeMovePath,
                                planeListTree, toolPathPlaneModelTree);
                        }

                        // Add Home locations data tree
                        planeListTree.AddRange(homeMovePlaneLists, homeMovePath);
                        toolPathPlaneModelTree.AddRange(homeToolPathPlaneModelList, homeMovePath);

                        // Add features
                        planeListTree.AddRange(gen.planeList, homeMovePath);
                        // Only generator curves go into the curve tree; move and tool change
                        // segments have no curves.
                        toolPathCurveTree.AddRange(gen.toolPathCurve, homeMovePath);
                        toolPathPlaneModelTree.AddRange(gen.toolPathPlaneModels, homeMovePath);
                    }
                    // Processed faces are merged even when the generator produced no planes.
                    currentProcessedFaces.AddRange(gen.currentProcessedFaces);
                }
                else if (feat is PocketFeature pf)
                {
                    // Unlike the contour generator, the pocket generator is built without the
                    // original brep.
                    var gen = new PocketToolPathGenerator(pf, toolDefinitions, currentProcessedFaces, home);
                    gen.allConfigs = allConfigs;
                    gen.GenerateToolPath();

                    foreach (var err in gen.errorMessages)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, err);
                    if (gen.planeList.Count > 0)
                    {
                        isFeatureAdded = true;
                        toolIDUsed = gen.toolIDUsed;

                        // --- ADD TOOL CHANGE PLANES IF TOOL IN LISTS ARE DIFFERENT ---
                        if (toolChangePathModel.Count > 0)
                        {
                            AddToolChangePlanesIfNeeded(toolIDUsed, lastToolIDUsed, addToolChangePath,
                                toolChangePathModel, robotHomePosition, homeMovePath,
                                planeListTree, toolPathPlaneModelTree);
                        }

                        // Add Home locations data tree
                        planeListTree.AddRange(homeMovePlaneLists, homeMovePath);
                        toolPathPlaneModelTree.AddRange(homeToolPathPlaneModelList, homeMovePath);

                        // Add features
                        planeListTree.AddRange(gen.planeList, homeMovePath);
                        toolPathCurveTree.AddRange(gen.toolPathCurve, homeMovePath);
                        toolPathPlaneModelTree.AddRange(gen.toolPathPlaneModels, homeMovePath);
                    }
                    currentProcessedFaces.AddRange(gen.currentProcessedFaces);
                }
                else if (feat is HoleFeature hf)
                {
                    // The hole generator is also built without the original brep; apart from that,
                    // it follows the same sequence as the other feature types.
                    var gen = new HoleToolPathGenerator(hf, toolDefinitions, currentProcessedFaces, home);
                    gen.allConfigs = allConfigs;
                    gen.GenerateToolPath();

                    foreach (var err in gen.errorMessages)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, err);
                    if (gen.planeList.Count > 0)
                    {
                        isFeatureAdded = true;
                        toolIDUsed = gen.toolIDUsed;

                        // --- ADD TOOL CHANGE PLANES IF TOOL IN LISTS ARE DIFFERENT ---
                        if (toolChangePathModel.Count > 0)
                        {
                            AddToolChangePlanesIfNeeded(toolIDUsed, lastToolIDUsed, addToolChangePath,
                                toolChangePathModel, robotHomePosition, homeMovePath,
                                planeListTree, toolPathPlaneModelTree);
                        }

                        // Add Home locations data tree
                        planeListTree.AddRange(homeMovePlaneLists, homeMovePath);
                        toolPathPlaneModelTree.AddRange(homeToolPathPlaneModelList, homeMovePath);

                        // Add features
                        planeListTree.AddRange(gen.planeList, homeMovePath);
                        toolPathCurveTree.AddRange(gen.toolPathCurve, homeMovePath);
                        toolPathPlaneModelTree.AddRange(gen.toolPathPlaneModels, homeMovePath);
                    }
                    currentProcessedFaces.AddRange(gen.currentProcessedFaces);
                }
                else if (feat is BossFeature bf)
                {
                    var gen = new BossToolPathGenerator(bf, toolDefinitions, currentProcessedFaces, home, originalBrep);
                    gen.allConfigs = allConfigs;
                    gen.GenerateToolPath();

                    foreach (var err in gen.errorMessages)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, err);
                    if (gen.planeList.Count > 0)
                    {
                        isFeatureAdded = true;
                        toolIDUsed = gen.toolIDUsed;

                        // --- ADD TOOL CHANGE PLANES IF TOOL IN LISTS ARE DIFFERENT ---
                        if (toolChangePathModel.Count > 0)
                        {
                            AddToolChangePlanesIfNeeded(toolIDUsed, lastToolIDUsed, addToolChangePath,
                                toolChangePathModel, robotHomePosition, homeMovePath,
                                planeListTree, toolPathPlaneModelTree);
                        }

                        // Add Home locations data tree
                        planeListTree.AddRange(homeMovePlaneLists, homeMovePath);
                        toolPathPlaneModelTree.AddRange(homeToolPathPlaneModelList, homeMovePath);

                        // Add features
                        planeListTree.AddRange(gen.planeList, homeMovePath);
                        toolPathCurveTree.AddRange(gen.toolPathCurve, homeMovePath);
                        toolPathPlaneModelTree.AddRange(gen.toolPathPlaneModels, homeMovePath);
                    }
                    currentProcessedFaces.AddRange(gen.currentProcessedFaces);
                }
                else if (feat is StepFeature sf)
                {
                    var gen = new StepToolPathGenerator(sf, toolDefinitions, currentProcessedFaces, home, originalBrep);
                    gen.allConfigs = allConfigs;
                    gen.GenerateToolPath();

                    foreach (var err in gen.errorMessages)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, err);
                    if (gen.planeList.Count > 0)
                    {
                        isFeatureAdded = true;
                        toolIDUsed = gen.toolIDUsed;

                        // --- ADD TOOL CHANGE PLANES IF TOOL IN LISTS ARE DIFFERENT ---
                        if (toolChangePathModel.Count > 0)
                        {
                            AddToolChangePlanesIfNeeded(toolIDUsed, lastToolIDUsed, addToolChangePath,
                                toolChangePathModel, robotHomePosition, homeMovePath,
                                planeListTree, toolPathPlaneModelTree);
                        }

                        // Add Home locations data tree
                        planeListTree.AddRange(homeMovePlaneLists, homeMovePath);
                        toolPathPlaneModelTree.AddRange(homeToolPathPlaneModelList, homeMovePath);

                        // Add features
                        planeListTree.AddRange(gen.planeList, homeMovePath);
                        toolPathCurveTree.AddRange(gen.toolPathCurve, homeMovePath);
                        toolPathPlaneModelTree.AddRange(gen.toolPathPlaneModels, homeMovePath);
                    }
                    currentProcessedFaces.AddRange(gen.currentProcessedFaces);
                }

                // Copy current data to last one for comparison
                if (isFeatureAdded)
                {
                    // Each producing feature adds exactly one tool ID to its own branch, so branch
                    // paths line up across the output trees.
                    toolIDsTree.Add(toolIDUsed, homeMovePath);
                    lastToolIDUsed = toolIDUsed;
                    // The next feature's move starts from this feature's home plane.
                    lastHomePosition = home;
                }
            }

            // --- LAST HOME POSITION ADDITION (MOVE TO APPROACH PLANE FOR HOME POS) ---
            var lastHomeMovePath = new GH_Path(gh_path_index++);
            // The final branch holds one approach plane between the robot home and the last
            // feature home; if no feature produced planes, both are the robot home plane. It is
            // tagged as a Move with tool ID "none" and has no curve.
            var lastHomeMovePlane = MovePathUtility.GetApproachPlane(robotHomePosition, lastHomePosition);
            planeListTree.Add(lastHomeMovePlane, lastHomeMovePath);
            toolPathPlaneModelTree.Add(new ToolPathPlaneModel(lastHomeMovePlane, ToolPathType.Move, "none"), lastHomeMovePath);
            toolIDsTree.Add("NONE (Move)", lastHomeMovePath);


            // Check orientation of each plane
            CheckPlaneTransitions(planeListTree, this);


            // --- 6) OUTPUT LIST AND DATATREE ---
            DA.SetDataList(0, logs);
            // Output indices follow the registration order in RegisterOutputParams.
            DA.SetDataTree(1, toolPathPlaneModelTree);
            DA.SetDataTree(2, planeListTree);
            DA.SetDataTree(3, toolPathCurveTree);
            DA.SetDataTree(4, toolIDsTree);
        }
        /// <summary>
        /// Primary exposure places the component in the first group of its subcategory tab.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon
        {
            get
            {
                // The icon comes from an embedded resource; when the resource is missing, the
                // getter returns null instead of throwing.
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-tp.png");
                return stream == null ? null : new Bitmap(stream);
            }
        }
        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this GUID, so changing it breaks saved
            // definitions that use it.
            get { return new Guid("d888370d-ed1b-4bee-959a-9437afa1558c"); }
        }

        #region Tool Change Functions


        /// <summary>
        /// Adds a tool change sequence into a feature's branch when the tool differs from the
        /// previous one. The ID comparison ignores case, and Find takes the first tool change path
        /// whose ToolID matches the new tool.
        /// </summary>
        private static void AddToolChangePlanesIfNeeded(string toolIDUsed, string lastToolIDUsed,
                                                        bool addToolChangePath,
                                                        List<ToolPathPlaneModel> toolChangePathModel,
                                                        Plane robotHomePosition,
                                                        GH_Path featurePath,
                                                        DataTree<Plane> planeListTree,
                                                        DataTree<ToolPathPlaneModel> toolPathPlaneListTree)
        {
            // Can't add tool change because of no tool change paths are given
            if (!addToolChangePath) return;
            // Can't add tool change because of empty tool used
            if (lastToolIDUsed == null) return;
            // Can't add tool change because tool ids are same
            if (string.Equals(toolIDUsed, lastToolIDUsed, StringComparison.OrdinalIgnoreCase)) return;

            // This current ToolID is used -> get corresponding Tool Change Path
            var toolChangePath = toolChangePathModel.Find(m =>
                string.Equals(m.ToolID, toolIDUsed, StringComparison.OrdinalIgnoreCase));
            // A new tool with no matching tool change path gets no tool change planes, and nothing
            // is reported.
            if (toolChangePath == null) return;

            // Build Tool Change plane branch
            var changePlanes = BuildToolChangePlanes(robotHomePosition, toolChangePath);

            // Add these planes to the current branch for the new tool
            foreach (var plane in changePlanes)
            {
                // Both trees receive the same planes in the same order, which keeps the model tree
                // and the bare plane tree aligned.
                toolPathPlaneListTree.Add(plane, featurePath);
                planeListTree.Add(plane.ToolPathPlane, featurePath);
            }
        }


        /// <summary>
        /// Rotates v0 toward v1 by fraction t of the angle between them, assuming unit inputs. The
        /// dot product is clamped so that rounding cannot push Acos out of its domain and return
        /// NaN. rel is the unit part of v1 orthogonal to v0. For example, v0=X, v1=Y and t=0.5 give
        /// omega=π/4 and the result (0.707,0.707,0). For parallel or opposite vectors rel is zero,
        /// and v0 is returned for any t.
        /// </summary>
        private static Vector3d SlerpVec(Vector3d v0, Vector3d v1, double t)
        {
            double dot = Math.Max(-1.0, Math.Min(1.0, v0 * v1));
            double omega = Math.Acos(dot) * t;
            Vector3d rel = v1 - v0 * dot;
            if (!rel.Unitize()) return v0; // parallel → just return start
            return v0 * Math.Cos(omega) + rel * Math.Sin(omega);
        }

        /// <summary>
        /// Builds an orientation part way between two planes at a given origin. Z and X are
        /// interpolated separately, then rebuilt as an orthonormal frame with Y = Z×X and X = Y×Z,
        /// so the resulting plane's normal follows the interpolated Z. The position comes only from
        /// origin, not from t.
        /// </summary>
        private static Plane SlerpPlane(Plane from, Plane to, double t, Point3d origin)
        {
            // Slerp Z-axis (primary drive), then reconstruct X and Y orthogonally
            Vector3d z = SlerpVec(from.ZAxis, to.ZAxis, t);
            Vector3d x = SlerpVec(from.XAxis, to.XAxis, t);
            // Only Z is unitized before the cross product; Y is unitized after it, and X is
            // rebuilt from the two unit vectors.
            z.Unitize();
            // Re-orthogonalise X against new Z
            Vector3d y = Vector3d.CrossProduct(z, x);
            if (!y.Unitize()) y = from.YAxis; // degenerate fallback
            x = Vector3d.CrossProduct(y, z);
            x.Unitize();
            return new Plane(origin, x, y);
        }

        /// <summary>
        /// Builds an 11-plane tool change sequence. It goes out from the home plane P1 through Q1
        /// to Q3 to P2, which has the tool orientation above the tool, then to the tool plane P3,
        /// and back the same way to P1.
        /// </summary>
        private static List<ToolPathPlaneModel> BuildToolChangePlanes(
            Plane homePosition,
            ToolPathPlaneModel toolChangePath)
        {
            Plane toolPlane = toolChangePath.ToolPathPlane;
            string toolID   = toolChangePath.ToolID;

            // --- Project tool plane origin onto home plane ---
            Plane P1 = homePosition;
            // Projects the tool plane origin onto the home plane. P1 keeps the home origin; the
            // projected point p1 serves only as P2's origin and as the end of the arc.
            P1.ClosestParameter(toolPlane.Origin, out double s, out double t);
            Point3d p1 = P1.PointAt(s, t);

            // --- P2 = same parametric position as p1, but with the tool plane's orientation ---
            Plane P2 = new Plane(p1, toolPlane.XAxis, toolPlane.YAxis);

            // --- P3 = tool plane as-is ---
            Plane P3 = toolPlane;

            // --- Define intermediate transition points along P1→P2, displaced along an arc ---
            Point3d mid0 = homePosition.Origin;
            // midVec runs from the home origin to the projected point. For example, home at
            // (0,0,0) and p1 at (1000,0,0) give midVec (1000,0,0).
            Vector3d midVec = p1 - mid0;
            Vector3d arcDir = Vector3d.YAxis;          // arc displacement direction
            // The arc bows sideways by at most 15% of that distance, always along world Y whatever
            // the home plane's orientation; the example above gives 150.
            double arcRadius = midVec.Length * 0.15;           // max displacement

            // The points sit at 25%, 50% and 75% along midVec, pushed sideways by sin(tπ) times
            // the radius: 0.707r, r and 0.707r. With the example values, this gives (250,106.1,0),
            // (500,150,0) and (750,106.1,0).
            Point3d mid1 = mid0 + 0.25 * midVec + Math.Sin(0.25 * Math.PI) * arcRadius * arcDir;
            Point3d mid2 = mid0 + 0.50 * midVec + Math.Sin(0.50 * Math.PI) * arcRadius * arcDir;
            Point3d mid3 = mid0 + 0.75 * midVec + Math.Sin(0.75 * Math.PI) * arcRadius * arcDir;

            // Slerp plane at each parameter → intermediate planes with interpolated orientation + position
            Plane Q1 = SlerpPlane(P1, P2, 0.25, mid1);
            Plane Q2 = SlerpPlane(P1, P2, 0.50, mid2);
            Plane Q3 = SlerpPlane(P1, P2, 0.75, mid3);

            // The return path mirrors the approach, so the robot leaves the tool plane along the
            // same arc it came in on.
            return new List<ToolPathPlaneModel>
            {
                // Tool change approach
                new ToolPathPlaneModel(P1,         ToolPathType.ToolChange, toolID),
                new ToolPathPlaneModel(Q1,         ToolPathType.ToolChange, toolID),
                new ToolPathPlaneModel(Q2,         ToolPathType.ToolChange, toolID),
                new ToolPathPlaneModel(Q3,         ToolPathType.ToolChange, toolID),
                new ToolPathPlaneModel(P2,         ToolPathType.ToolChange, toolID),

                // Tool change to tool plane
                new ToolPathPlaneModel(P3,         ToolPathType.ToolChange, toolID),

                // Tool change departure
                new ToolPathPlaneModel(P2,         ToolPathType.ToolChange, toolID),
                new ToolPathPlaneModel(Q3,         ToolPathType.ToolChange, toolID),
                new ToolPathPlaneModel(Q2,         ToolPathType.ToolChange, toolID),
                new ToolPathPlaneModel(Q1,         ToolPathType.ToolChange, toolID),
                new ToolPathPlaneModel(P1,         ToolPathType.ToolChange, toolID),
            };
        }

        #endregion


        #region Placen Min Diff Assist Functions

        /// <summary>
        /// Computes the geometric center/centroid of a feature for nearest-neighbor sorting.
        /// Uses the feature's base face or its parent contour face to determine location.
        /// </summary>
        static Point3d GetFeatureCenter(FeatureEngine.IFeatureBase feature, Dictionary<int, FeatureEngine.FaceContourFeature> validContourFaceMap)
        {

            // --- HoleFeature: parent contour face centroid ---
            if (feature is FeatureEngine.HoleFeature holeF
                && holeF.ParentFaceIndices?.Count > 0)
            {
                // The first parent index found in the contour map wins. When a hole's parents are
                // all missing from the map, for example bottom faces removed by the filter, the
                // hole is placed at the world origin for sorting.
                foreach (int parentIndex in holeF.ParentFaceIndices)
                {
                    if (validContourFaceMap.TryGetValue(parentIndex, out var contourF) && contourF.BaseFace is not null)
                    {
                        var areaProps = AreaMassProperties.Compute(contourF.BaseFace);
                        // When AreaMassProperties.Compute returns null, the bounding box center of
                        // the face brep is used instead.
                        return areaProps?.Centroid ?? contourF.BaseFace.GetBoundingBox(false).Center;
                    }
                }
                return Point3d.Origin;
            }

            // --- PocketFeature: parent contour face then base faces ---
            if (feature is FeatureEngine.PocketFeature pocketF)
            {
                // A pocket first uses its parent contour face, then its first base face. If it has
                // neither, the later type checks do not match a pocket, and the method ends at the
                // origin.
                if (pocketF.ParentFaceIndex >= 0
                    && validContourFaceMap.TryGetValue(pocketF.ParentFaceIndex, out var contourF) && contourF.BaseFace is not null)
                {
                    var areaProps = AreaMassProperties.Compute(contourF.BaseFace);
                    return areaProps?.Centroid ?? contourF.BaseFace.GetBoundingBox(false).Center;
                }

                if (pocketF.BaseFaces.Count > 0)
                {
                    var areaProps = AreaMassProperties.Compute(pocketF.BaseFaces[0]);
                    return areaProps?.Centroid ?? pocketF.BaseFaces[0].GetBoundingBox(false).Center;
                }
            }

            // --- BossFeature: base face centroid ---
            if (feature is FeatureEngine.BossFeature bossF && bossF.BaseFace is not null)
            {
                // Boss, step and contour features use the same centroid-or-box-center rule on
                // their own base face.
                var areaProps = AreaMassProperties.Compute(bossF.BaseFace);
                return areaProps?.Centroid ?? bossF.BaseFace.GetBoundingBox(false).Center;
            }

            // --- StepFeature: base face centroid ---
            if (feature is FeatureEngine.StepFeature stepF && stepF.BaseFace is not null)
            {
                var areaProps = AreaMassProperties.Compute(stepF.BaseFace);
                return areaProps?.Centroid ?? stepF.BaseFace.GetBoundingBox(false).Center;
            }

            // --- FaceContourFeature: base face centroid ---
            if (feature is FeatureEngine.FaceContourFeature contourF2 && contourF2.BaseFace is not null)
            {
                var areaProps = AreaMassProperties.Compute(contourF2.BaseFace);
                return areaProps?.Centroid ?? contourF2.BaseFace.GetBoundingBox(false).Center;
            }

            // Fallback to origin if no geometry found
            return Point3d.Origin;
        }

        /// <summary>
        /// Determines the home position plane for a given feature by searching for
        /// the nearest safe face (not invalid ones like top/bottom planes),
        /// then applying the configured Z offset.
        /// </summary>
        static Plane GetHomePositionForFeature(FeatureEngine.IFeatureBase feature, Brep originalBrep, double faceOffset, Dictionary<int, FeatureEngine.FaceContourFeature> validContourFaceMap)
        {
            // --- 1. RESOLVE BASE FACE ---
            BrepFace baseFace = null;

            // Each branch takes the first face of a brep. For pockets and holes this is the parent
            // contour face when it can be found, so a pocket or hole shares a home plane with its
            // parent face.
            if (feature is FeatureEngine.FaceContourFeature contourFeature && contourFeature.BaseFace is not null)
            {
                baseFace = contourFeature.BaseFace.Faces[0];
            }
            else if (feature is FeatureEngine.PocketFeature pocketF)
            {
                if (pocketF.ParentFaceIndex >= 0
                    && validContourFaceMap.TryGetValue(pocketF.ParentFaceIndex, out var contourF) && contourF.BaseFace is not null)
                {
                    baseFace = contourF.BaseFace.Faces[0];
                }
                else if (pocketF.BaseFaces.Count > 0)
                {
                    baseFace = pocketF.BaseFaces[0].Faces[0];
                }
            }
            // HoleFeature: resolve via the parent contour faces (ParentFaceIndices).
            else if (feature is FeatureEngine.HoleFeature holeFeature)
            {
                if (holeFeature.ParentFaceIndices?.Count > 0)
                {
                    foreach (int parentIndex in holeFeature.ParentFaceIndices)
                    {
                        // This writes each parent index it tries to the Rhino command line.
                        RhinoApp.WriteLine("face hole for searching home is : " + parentIndex.ToString());
                        if (validContourFaceMap.TryGetValue(parentIndex, out var contourF) && contourF.BaseFace is not null)
                        {
                            baseFace = contourF.BaseFace.Faces[0];
                            break;
                        }
                    }
                }
            }
            else if (feature is FeatureEngine.BossFeature bossF && bossF.BaseFace is not null)
            {
                baseFace = bossF.BaseFace.Faces[0];
            }
            else if (feature is FeatureEngine.StepFeature stepF && stepF.BaseFace is not null)
            {
                baseFace = stepF.BaseFace.Faces[0];
            }

            // When no face can be resolved, the home plane is world XY; the caller then applies
            // OrientHomePlane to it like any other home plane.
            if (baseFace == null)
                return Plane.WorldXY;

            // --- 2. SEARCH NEAREST SAFE FACE (using MovePathUtility) ---
            var homePlane = MovePathUtility.SearchHomePositionForFace(baseFace, originalBrep, faceOffset);

            // if hole, write the searched home position for Debug
            if (feature is FeatureEngine.HoleFeature) RhinoApp.WriteLine("Searched Home positions: " + homePlane.Origin.ToString());
            // --- 3. RETURN BASE HOME-POSITION ---
            return MovePathUtility.SearchHomePositionForFace(baseFace, originalBrep, faceOffset);
        }

        /// <summary>
        /// Scans the output plane list tree for abrupt orientation shifts between consecutive planes.
        /// Emits a warning when consecutive planes have significantly different X or Z axis directions.
        /// </summary>
        private static void CheckPlaneTransitions(DataTree<Plane> planeListTree, GH_Component component)
        {
            // lastPlane and planeIndex carry across branches, so the comparison also covers the
            // jump from the last plane of one branch to the first plane of the next. The indices
            // count planes over the whole tree in path order.
            Plane? lastPlane = null;
            int planeIndex = 0;

            foreach (var path in planeListTree.Paths)
            {
                var branch = planeListTree.Branch(path);
                foreach (var plane in branch)
                {
                    if (lastPlane != null)
                    {
                        var prev = lastPlane.Value;

                        // 90-Grad-Regel / Sehr starke Rotation (Flip des Flansches oder Achsen-Sprung)
                        int prevIndex = planeIndex - 1;
                        int currIndex = planeIndex;

                        // Berechnung der Achsen-Abweichung (Winkel zwischen x-Achsen und z-Achsen)
                        double xCos = Rhino.Geometry.Vector3d.Multiply(prev.XAxis, plane.XAxis);
                        xCos = Math.Max(-1.0, Math.Min(1.0, xCos));
                        // For example, X axes (1,0,0) and (-1,0,0) give 180° and trigger the wrist
                        // flip warning.
                        double xAngleDeg = Math.Acos(xCos) * (180.0 / Math.PI);

                        double zCos = Rhino.Geometry.Vector3d.Multiply(prev.ZAxis, plane.ZAxis);
                        zCos = Math.Max(-1.0, Math.Min(1.0, zCos));
                        // For example, Z axes (0,0,1) and (0,0.8,0.6) give about 53.1° with no
                        // warning, while (0,1,0) gives 90° and warns.
                        double zAngleDeg = Math.Acos(zCos) * (180.0 / Math.PI);

                        // KUKA-Warnung bei hartem Flip um mehr als 90 Grad
                        if (xAngleDeg > 90.0)
                        {
                            // These checks only add warnings; the output trees stay unchanged.
                            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Wrist flip: plane {prevIndex} → {currIndex} (X-axis rotates {xAngleDeg:F1}°)");
                        }

                        // Normale Kippung warnen
                        if (zAngleDeg > 60.0)
                        {
                            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Large tilt change: plane {prevIndex} → {currIndex} (Z-axis changes {zAngleDeg:F1}°)");
                        }
                    }

                    // Every plane becomes the reference for the next one, including planes that
                    // just triggered a warning.
                    lastPlane = plane;
                    planeIndex++;
                }
            }
        }

        /// <summary>
        /// Returns priority index for tool type (lower = higher priority).
        /// </summary>
        private static int GetToolPriority(DataModels.ToolType toolType)
        {
            // A lower value sorts first, so Saw work comes before Router, Ari, Endmill and then
            // Drill; any other tool type sorts last with 5.
            return toolType switch
            {
                DataModels.ToolType.Saw => 0,
                DataModels.ToolType.Router => 1,
                DataModels.ToolType.Ari => 2,
                DataModels.ToolType.Endmill => 3,
                DataModels.ToolType.Drill => 4,
                _ => 5 // Unknown
            };
        }

        /// <summary>
        /// Returns priority index for feature type (lower = higher priority).
        /// </summary>
        private static int GetFeatureTypePriority(FeatureEngine.FeatureType featureType)
        {
            // Only breaks ties between features with the same tool priority and the same distance:
            // contour faces come first, holes last, and any other feature type sorts after all of
            // them.
            return featureType switch
            {
                FeatureEngine.FeatureType.FaceContour => 0,
                FeatureEngine.FeatureType.Step => 1,
                FeatureEngine.FeatureType.Boss => 2,
                FeatureEngine.FeatureType.Pocket => 3,
                FeatureEngine.FeatureType.Hole => 4,
                _ => 5
            };
        }

        #endregion
    }
}
