/*
 * Builds robot tool paths for one pocket feature whose type is straight or inclined and whose
 * floor is flat, using only the first face of the first base Brep. GenerateToolPath is the entry
 * point. It skips pockets whose base faces were all handled before, sorts the tools, and then
 * either pecks the floor with a drill that FindMatchingDrill pairs with the floor outline or
 * clears it with an end mill in inward offset contours stacked at StepDown depths. Every segment
 * is appended to both toolPathCurve and toolPathModels. Those segments then become planes in
 * planeList and toolPathPlaneModels, get approach moves, and are oriented against homePosition,
 * and the base face indices are recorded in currentProcessedFaces. All results build up in the
 * public lists, so a second call appends to what the first call left there.
 */
using lornenor.AllConfig;
using lornenor.DataModels;
using lornenor.FeatureEngine;
using lornenor.ToolDataModels;
using lornenor.Utilities;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lornenor.ToolPathGenerator
{
    /// <summary>
    /// ポケット加工処理を担当するクラス
    /// Straight/Inclined で底面が Flat の場合のみ経路を生成する
    /// </summary>
    public class PocketToolPathGenerator
    {
        // --- プロパティ ---
        public List<IConfigBase> allConfigs { get; set; } = new List<IConfigBase>();

        // --- 指定値 ---
        private PocketFeature pocketFeature;
        /// <summary>
        /// The full tool list given to the constructor; each run sorts it into drillTools and
        /// endMillTools, and GenerateToolPath returns at once when it is empty.
        /// </summary>
        private List<ToolDefinition> tools = new List<ToolDefinition>();
        /// <summary>
        /// Passed to the approach-path and orientation steps only after all segments exist.
        /// </summary>
        private Plane homePosition = Plane.Unset;

        // --- 加工回数計算用 ---
        private List<ToolDefinition> endMillTools = new List<ToolDefinition>();
        /// <summary>
        /// Both lists are replaced by the out parameters of ClassifyTools on each run; only the
        /// first end mill is ever used, while the drills are searched for a match.
        /// </summary>
        private List<ToolDefinition> drillTools = new List<ToolDefinition>();
        /// <summary>
        /// Spacing handed to GeneratePlanesFromToolPathModels when curves become planes; its name
        /// is in the list passed to ConfigGetter, so allConfigs may change it before use.
        /// </summary>
        private double PlaneInterval = 5;
        /// <summary>
        /// Minimum absolute enclosed area for an offset contour to be kept, and the stop condition
        /// of the offsetting loops; with the default 100, a 16 by 6 contour (area 96) is dropped.
        /// </summary>
        public double SmallestArea = 100;

        /// <summary>
        /// Filled from toolPathModels by GeneratePlanesFromCurves, then extended by
        /// AddApproachPaths and passed to OrientPlanesForRobot.
        /// </summary>
        public List<ToolPathPlaneModel> toolPathPlaneModels = new List<ToolPathPlaneModel>();
        public List<Plane> planeList = new List<Plane>();

        // ToolPathCurveModelベースの生成用フィールド
        public List<ToolPathCurveModel> toolPathModels = new List<ToolPathCurveModel>();
        /// <summary>
        /// Parallel to toolPathModels: every segment this class creates is added to both lists in
        /// the same order.
        /// </summary>
        public List<Curve> toolPathCurve = new List<Curve>();

        /// <summary>
        /// Id of the tool last chosen; the end mill path sets it before its depth check, so it can
        /// hold an id even when that check stops generation, while the drill path sets it only
        /// after its check passes.
        /// </summary>
        public string toolIDUsed = string.Empty;
        /// <summary>
        /// Output list: this pocket's base face indices, added without duplicates at the end of
        /// GenerateToolPath.
        /// </summary>
        public List<int> currentProcessedFaces = new List<int>();
        /// <summary>
        /// Input read only for the skip test at the start of GenerateToolPath; it refers to the
        /// caller's list, not a copy.
        /// </summary>
        public List<int> previouslyProcessedFaces = new List<int>();
        /// <summary>
        /// Distance along the pocket axis above the start of the first depth layer where the end
        /// mill travels between layers.
        /// </summary>
        public double pocketTopOffset = 10; // ポケット上部オフセット

        /// <summary>
        /// Receives a message when the pocket is deeper than the chosen tool's TotalLength; that
        /// tool then adds no segments.
        /// </summary>
        public List<string> errorMessages = new List<string>();
        public List<string> warningMessages = new List<string>();

        /// <summary>
        /// Only stores the arguments; a null _processedFaces is replaced with an empty list when
        /// GenerateToolPath runs.
        /// </summary>
        public PocketToolPathGenerator(
            PocketFeature _pocketFeature,
            List<ToolDefinition> _tools,
            List<int> _processedFaces,
            Plane _homePosition)
        {
            pocketFeature = _pocketFeature;
            tools = _tools;
            previouslyProcessedFaces = _processedFaces;
            homePosition = _homePosition;
        }

        /// <summary>
        /// ポケット加工パスを生成する
        /// Straight/Inclined で底面が Flat の場合のみ経路を生成する
        /// </summary>
        public void GenerateToolPath()
        {
            // With no feature or no tools nothing is generated, and currentProcessedFaces stays
            // empty, so these faces are not marked.
            if (pocketFeature == null || tools.Count == 0) { return; }
            if (previouslyProcessedFaces == null) { previouslyProcessedFaces = new List<int>(); }

            // 1. 全ての基底面が処理済みならスキップ
            if (pocketFeature.BaseFacesIndices.Count > 0 &&
                pocketFeature.BaseFacesIndices.All(fi => previouslyProcessedFaces.Contains(fi)))
            {
                // Returns before configuration or marking. The Count > 0 test matters because All
                // is true for an empty list, so without it every pocket with no base face indices
                // would be skipped.
                return;
            }

            // 設定値を適用
            if (allConfigs.Count > 0)
            {
                // Only these two names are passed, so other settings in allConfigs do not reach
                // this class through this call.
                var propertiesToApply = new List<string>()
                {
                    "PlaneInterval",
                   "SmallestArea",
                };
                ConfigGetter.ApplyConfigs(this, allConfigs, propertiesToApply);
            }

            // 工具を分類
            PocketUtility.ClassifyTools(tools, out drillTools, out endMillTools);
            // If the tools contain neither kind, the run ends here and the faces are not marked.
            if (endMillTools.Count == 0 && drillTools.Count == 0) { return; }


            // 2. 基底面（Brep）の情報を取得
            var baseFaces = pocketFeature.BaseFaces;

            

            // 3. Straight or Inclinedパターンの判定
            if (pocketFeature.PocketType == PocketType.straight || pocketFeature.PocketType == PocketType.inclined)
            {
                // Other pocket types or floor shapes produce no segments, but steps 4 to 6 still
                // run on the empty lists and the base faces are still marked as processed.
                if (pocketFeature.PocketBaseShape == PocketBaseShape.Flat)
                {
                    // エンドミルによるポケット加工経路生成 + 必要に応じてドリル座標生成
                    GeneratePlaneListForStraightAndInclinedFlatPocket(baseFaces);
                }
            }
   

            // 4. アプローチパスを追加
            AddApproachPaths();

            // 5. プロジェクションによる向きの正規化
            ToolPathUtility.OrientPlanesForRobot(homePosition, planeList, toolPathPlaneModels);

            // 6. 処理済みマーク
            MarkFacesAsProcessed();
        }

        /// <summary>
        /// ポケット特徴に適用する工具種別（ドリル or エンドミル）を判定する
        /// </summary>
        public static ToolType MatchTool(PocketFeature feature, List<ToolDefinition> tools)
        {
            // Static and independent of any instance; it applies the same choice as the generator
            // (first face of the first base Brep, drill when FindMatchingDrill finds one), so its
            // answer agrees with generation for the same tools. A null feature or null tool list
            // gives Endmill.
            if (feature == null || tools == null) { return ToolType.Endmill; }

            // Straight/Inclined かつ Flat 以外はエンドミル
            if ((feature.PocketType != PocketType.straight && feature.PocketType != PocketType.inclined) ||
                feature.PocketBaseShape != PocketBaseShape.Flat)
            {
                return ToolType.Endmill;
            }

            // Without a usable first face there is nothing to match against, so the default
            // Endmill is returned.
            if (feature.BaseFaces == null || feature.BaseFaces.Count == 0) { return ToolType.Endmill; }
            var baseFace = feature.BaseFaces[0];
            if (baseFace == null || baseFace.Faces.Count == 0) { return ToolType.Endmill; }

            // 工具を分類し、ドリルが適用できるか判別
            PocketUtility.ClassifyTools(tools, out List<ToolDefinition> drills, out List<ToolDefinition> endMills);
            if (drills.Count > 0)
            {
                var face0 = baseFace.Faces[0];
                // The center out value is thrown away here; only whether a drill matched matters.
                if (PocketUtility.FindMatchingDrill(face0.OuterLoop.To3dCurve(), face0, drills, out Point3d center) != null)
                {
                    return ToolType.Drill;
                }
            }

            return ToolType.Endmill;
        }

        /// <summary>
        /// ポケットをStraight/Inclinedのエンドミル or ドリル加工パスを生成
        /// </summary>
        private void GeneratePlaneListForStraightAndInclinedFlatPocket(List<Brep> baseFaces)
        {
            // Only baseFaces[0].Faces[0] gets a path, though MarkFacesAsProcessed later marks
            // every base face index of the feature.
            if (baseFaces.Count == 0) { return; }
            var baseFace = baseFaces[0];
            if (baseFace == null || baseFace.Faces.Count == 0) { return; }
            var face0 = baseFace.Faces[0];

            // 基準面を取得
            var faceNormal = face0.NormalAt(face0.Domain(0).Mid, face0.Domain(1).Mid);
            // The normal is taken at the middle of the face domain. When the face is not exactly
            // planar, a plane is built from the midpoint and that normal, so facePlane always
            // exists for the offsets that follow.
            if (!face0.TryGetPlane(out Plane facePlane))
            {
                var faceStartPoint = face0.PointAt(face0.Domain(0).Mid, face0.Domain(1).Mid);
                facePlane = new Plane(faceStartPoint, faceNormal);
            }
            var outerCurve = face0.OuterLoop.To3dCurve();

            // ポケット深さを計算
            var pocketAxis = PocketUtility.ComputePocketAxis(faceNormal, face0, pocketFeature.PocketEdgeLoopCurve);
            // The same axis is computed again from the same inputs in GeneratePlanesFromCurves.
            double totalDepth = PocketUtility.ComputePocketDepth(face0, pocketFeature.PocketEdgeLoopCurve);

            // ドリルが適用できる状況かどうかを判別
            var matchingDrill = PocketUtility.FindMatchingDrill(outerCurve, face0, drillTools, out Point3d circleCenter);

            // A matching drill takes priority over any end mill, and only one of the two paths is
            // generated.
            if (matchingDrill!= null) 
            {
                // ドリル加工パスを生成
                GenerateDrillPeckingPath(matchingDrill, circleCenter, pocketAxis, totalDepth);
            }
            else
            {
                // エンドミル加工パスを生成
                GenerateEndMillPocketPath(face0, outerCurve, facePlane, pocketAxis, totalDepth);
            }

            // toolPathModels から planeList と toolPathPlaneModels を生成
            GeneratePlanesFromCurves(faceNormal, face0);
        }

        

        /// <summary>
        /// エンドミルによるポケット加工パスを生成（深さ方向の分割対応、toolPathModels使用）
        /// </summary>
        private void GenerateEndMillPocketPath(BrepFace baseFace, Curve outerCurve, Plane facePlane, Vector3d pocketAxis, double totalDepth)
        {
            if (endMillTools.Count == 0) { return; }

            // Only the first end mill from ClassifyTools is used, whatever the sizes of the
            // others.
            var endMillTool = endMillTools[0];
            toolIDUsed = endMillTool.ToolId;
            double toolRadius = endMillTool.Physical.Diameter / 2.0;
            // StepOver is a fraction of the diameter: a diameter of 10 with StepOver 0.4 gives
            // contours 4 apart and a toolRadius of 5 for the boundary offsets.
            double stepOver = endMillTool.Physical.Diameter * endMillTool.Defaults.StepOver;

            // 外周をオフセット（ツール半径分内側へ）
            var offsetOuterBoundary = CurveUtility.OffsetCurveInward(outerCurve, facePlane, toolRadius);
            if (offsetOuterBoundary == null) { return; }

            // 内周をオフセット（エンドミルのポケット加工パスを作るときは、ポケットの保持部より内側を加工するため、穴・アイランドは「内側（材料側）に」オフセットする。
            var offsetInnerBoundaries = OffsetInnerBoundaries(baseFace, facePlane, toolRadius);

            // 等高線生成
            var isoCurves = BuildIsoCurves(baseFace, offsetOuterBoundary, offsetInnerBoundaries, facePlane, stepOver);
            // An empty list means no boundary or contour exists, so no end mill segments are
            // added.
            if (isoCurves.Count == 0) { return; }
            // BuildIsoCurves adds the offset outer and inner boundaries before the generated
            // inward contours, so this reverses that build order for cutting.
            isoCurves.Reverse(); // 逆方向（ISO加工）に切り替え

            // 深さチェック
            if (totalDepth > endMillTool.Physical.TotalLength)
            {
                // The check comes after the contours are built, but nothing has been added to the
                // path lists yet, so a failure leaves them untouched.
                errorMessages.Add($"ポケットの深さ {totalDepth} はエンドミルの深さ {endMillTool.Physical.TotalLength} より大きい場合があります。");
                return;
            }

            // 深さレイヤー生成
            var depthLayers = BuildDepthLayers(isoCurves, endMillTool, pocketAxis, totalDepth);
            // Zero layers means totalDepth or StepDown was not positive, so the contours are cut
            // once at the floor, where they were built. One layer means the whole depth fits
            // within one StepDown.
            if (depthLayers.Count <= 1)
            {
                if (depthLayers.Count == 1)
                {
                    toolPathCurve.AddRange(depthLayers[0]);
                    foreach (var curve in depthLayers[0])
                    {
                        toolPathModels.Add(new ToolPathCurveModel(curve, ToolPathType.LineCut, endMillTool.ToolId));
                    }
                }
                else
                {
                    toolPathCurve.AddRange(isoCurves);
                    foreach (var curve in isoCurves)
                    {
                        toolPathModels.Add(new ToolPathCurveModel(curve, ToolPathType.LineCut, endMillTool.ToolId));
                    }
                }
                return;
            }
            // マルチレイヤー処理: アプローチ線を追加
            var topCurves = depthLayers[0];
            // Approach height: the start of the first contour of the top layer, raised
            // pocketTopOffset along the axis; with the default 10, it sits 10 axis units above
            // that layer.
            var firstTopPoint = topCurves[0].PointAtStart + pocketAxis * this.pocketTopOffset;

            // アプローチ面を作成（ポケット開口部と平行）
            var approachPlane = new Plane(firstTopPoint, pocketAxis);
            // Starts on the approach plane, so the link into the second layer always begins from a
            // point on that plane.
            Point3d prevLayerEnd = firstTopPoint;

            for (int i = 0; i < depthLayers.Count; i++)
            {
                var layer = depthLayers[i];

                // Every layer after the first gets a traverse across the approach plane and a
                // plunge to its start; the first layer gets no lead-in here.
                if (i > 0)
                {
                    // レイヤー開始点
                    var layerStart = layer[0].PointAtStart;

                    // 移動経路を計算（アプローチ面上を移動）
                    var approachPoint = approachPlane.ClosestPoint(layerStart);

                    // 前のレイヤーからアプローチ面まで
                    if (prevLayerEnd.DistanceTo(approachPoint) > 0.001)
                    {
                        // The traverse is added only when the retract point and the point above
                        // the next layer start are more than 0.001 apart.
                        var connectToApproach = new LineCurve(prevLayerEnd, approachPoint);
                        toolPathCurve.Add(connectToApproach);
                        toolPathModels.Add(new ToolPathCurveModel(connectToApproach, ToolPathType.LineCut, endMillTool.ToolId));
                    }

                    // アプローチ面からレイヤー開始点まで
                    var finalApproach = new LineCurve(approachPoint, layerStart);
                    // Plunge straight from the approach plane to the first contour start of this
                    // layer.
                    toolPathCurve.Add(finalApproach);
                    toolPathModels.Add(new ToolPathCurveModel(finalApproach, ToolPathType.LineCut, endMillTool.ToolId));
                }

                // レイヤーカーブを追加
                toolPathCurve.AddRange(layer);
                foreach (var curve in layer)
                {
                    toolPathModels.Add(new ToolPathCurveModel(curve, ToolPathType.LineCut, endMillTool.ToolId));
                }

                // 前のレイヤー終了点を記録
                if (i < depthLayers.Count - 1)
                {
                    // 次のレイヤーへの接続線を追加
                    var layerEnd = layer[layer.Count - 1].PointAtEnd;
                    // After every layer except the last, a retract line goes from the end of its
                    // last contour to the closest point on the approach plane.
                    var nextLayerApproach = approachPlane.ClosestPoint(layerEnd);
                    var nextApproach = new LineCurve(layerEnd, nextLayerApproach);
                    toolPathCurve.Add(nextApproach);
                    toolPathModels.Add(new ToolPathCurveModel(nextApproach, ToolPathType.LineCut, endMillTool.ToolId));
                    // The traverse in the next iteration starts from this retract point.
                    prevLayerEnd = nextLayerApproach;
                }
            }
        }

       

        // ======== 内部ユーティリティ ========

        /// <summary>
        /// 処理済みの面をマークする
        /// </summary>
        private void MarkFacesAsProcessed()
        {
            // 新しく処理した面を記録
            foreach (var faceIndex in pocketFeature.BaseFacesIndices)
            {
                // Duplicates are skipped, so repeated indices in the feature are recorded once.
                if (!currentProcessedFaces.Contains(faceIndex))
                {
                    currentProcessedFaces.Add(faceIndex);
                }
            }
        }

        /// <summary>
        /// planeListとtoolPathPlaneModelsにアプローチパスを追加
        /// </summary>
        private void AddApproachPaths()
        {
            // Runs after GeneratePlanesFromCurves has filled the plane lists and before
            // OrientPlanesForRobot, as GenerateToolPath calls them.
            ToolPathUtility.AddApproachPaths(
                planeList, toolPathPlaneModels, toolPathCurve, toolPathModels, homePosition, false);
        }

        /// <summary>
        /// ドリルによるピッキングパスを生成（toolPathModelsを使用）
        /// </summary>
        private void GenerateDrillPeckingPath(ToolDefinition drillTool, Point3d circleCenter, Vector3d pocketAxis, double totalDepth)
        {
            // A non-positive depth or StepDown leaves no drill path, and toolIDUsed is not set.
            if (totalDepth <= 0 || drillTool.Defaults.StepDown <= 0) { return; }

            // 深さチェック
            if (totalDepth > drillTool.Physical.TotalLength)
            {
                errorMessages.Add($"ポケットの深さ {totalDepth} はドリルの深さ {drillTool.Physical.TotalLength} より大きい場合があります。");
                return;
            }

            // Set only once the depth check has passed.
            toolIDUsed = drillTool.ToolId;

            // スタート点（開口部側）
            var topPoint = circleCenter + pocketAxis * totalDepth;

            // ピッキングパス生成
            var currentPoint = topPoint;
            // Depth 12 with StepDown 5 gives 3 layers: pecks to 5 and 10, then the final line from
            // 10 to 12. Depth 3 gives 1 layer: no pecks, only one line from 0 to 3.
            int layers = (int)Math.Ceiling(totalDepth / drillTool.Defaults.StepDown);

            for (int i = 1; i < layers; i++)
            {
                double currentDepth = i * drillTool.Defaults.StepDown;
                // Guards against i * StepDown reaching totalDepth through rounding, so the full
                // depth is always reached by the final line.
                if (currentDepth >= totalDepth) { break; }

                // Depths are measured from topPoint back toward circleCenter along the negative
                // axis.
                var targetPoint = topPoint + (-pocketAxis * currentDepth);

                // 下降線
                var peckingLine = new LineCurve(currentPoint, targetPoint);
                toolPathCurve.Add(peckingLine);
                toolPathModels.Add(new ToolPathCurveModel(peckingLine, ToolPathType.LineCut, drillTool.ToolId));

                // リトラクト（素早く上に戻る）
                if (drillTool.Defaults.RetractRate > 0)
                {
                    // Retracts RetractRate along the axis; the next descent line still starts from
                    // targetPoint, not from retractPoint.
                    var retractPoint = targetPoint + pocketAxis * drillTool.Defaults.RetractRate;
                    var retractLine = new LineCurve(targetPoint, retractPoint);
                    toolPathCurve.Add(retractLine);
                    toolPathModels.Add(new ToolPathCurveModel(retractLine, ToolPathType.LineCut, drillTool.ToolId));
                }

                currentPoint = targetPoint;
            }

            // 最終パス
            var bottomPoint = topPoint + (-pocketAxis * totalDepth);
            // Goes from the last peck depth, or from topPoint when there were no pecks, down to
            // totalDepth.
            var finalLine = new LineCurve(currentPoint, bottomPoint);
            toolPathCurve.Add(finalLine);
            toolPathModels.Add(new ToolPathCurveModel(finalLine, ToolPathType.LineCut, drillTool.ToolId));
        }

        /// <summary>
        /// 内側の境界をオフセットする
        /// </summary>
        private List<Curve> OffsetInnerBoundaries(BrepFace baseFace, Plane facePlane, double toolRadius)
        {
            var offsetInnerBoundaries = new List<Curve>();
            
            // 凹構造情報を取得（最初の面の情報）
            List<bool> innerLoopConcaveInfo = null;
            // Only the first entry of BaseFaceInnerLoopIsConcave is read, which matches using only
            // the first base face.
            if (pocketFeature.BaseFaceInnerLoopIsConcave != null && pocketFeature.BaseFaceInnerLoopIsConcave.Count > 0)
            {
                innerLoopConcaveInfo = pocketFeature.BaseFaceInnerLoopIsConcave[0];
            }
            
            // Counts inner loops only, and also advances when To3dCurve returns null, so it stays
            // aligned with the concave flags.
            int innerLoopIndex = 0;
            foreach (var loop in baseFace.Loops)
            {
                // LoopType.Inner の場合のみオフセット（穴・アイランド）
                if (loop.LoopType == BrepLoopType.Inner)
                {
                    var innerCurve = loop.To3dCurve();
                    if (innerCurve != null)
                    {
                        // A loop whose edges are all concave is the foot of an island, which stays and
                        // is offset; other inner loops are holes in the floor, with nothing to keep.
                        bool shouldOffset = true;
                        // A loop with no flag at its index keeps the default and is offset.
                        if (innerLoopConcaveInfo != null && innerLoopIndex < innerLoopConcaveInfo.Count)
                        {
                            shouldOffset = innerLoopConcaveInfo[innerLoopIndex];
                        }
                        
                        if (shouldOffset)
                        {
                            // 内側の境界は外向きに大きくしたい（アイランドを小さくする）
                            var orientation = innerCurve.ClosedCurveOrientation(facePlane);
                            // Flips the sign for clockwise loops so the offset side does not
                            // depend on the loop's winding; only the first result of Offset, with
                            // tolerance 0.001 and sharp corners, is kept.
                            double distance = orientation == CurveOrientation.Clockwise ? -toolRadius : toolRadius;
                            var offsetResult = innerCurve.Offset(facePlane, distance, 0.001, CurveOffsetCornerStyle.Sharp);
                            if (offsetResult != null && offsetResult.Length > 0)
                            {
                                offsetInnerBoundaries.Add(offsetResult[0]);
                            }
                        }
                        // shouldOffset == false: a hole in the floor, nothing to keep
                    }

                    innerLoopIndex++;
                }
            }
            return offsetInnerBoundaries;
        }

        /// <summary>
        /// 深さ方向のレイヤーを構築する（isoCurveのコンテナを生成）
        /// 各レイヤーで isoCurves を StepDown ずつ下げる
        /// </summary>
        private List<List<Curve>> BuildDepthLayers(List<Curve> isoCurves, ToolDefinition endMillTool, Vector3d pocketAxis, double totalDepth)
        {
            var layers = new List<List<Curve>>();

            // The empty list is what the caller treats as zero layers.
            if (totalDepth <= 0 || endMillTool.Defaults.StepDown <= 0) { return layers; }

            var pocketDepthVector = pocketAxis * totalDepth;
            // Depth 12 with StepDown 5 gives 3 layers at depths 5, 10 and 12 (the last one
            // clamped), so the floor contours are moved 7, 2 and 0 times pocketAxis and the last
            // layer lies on the floor.
            int layerCount = (int)Math.Ceiling(totalDepth / endMillTool.Defaults.StepDown);

            // isoCurves を深さ方向に配置して追加
            for (int i = 1; i <= layerCount; i++)
            {
                double currentDepth = (i * endMillTool.Defaults.StepDown);
                if (currentDepth > totalDepth) { currentDepth = totalDepth; }

                // The contours were built on the floor, so adding totalDepth and then subtracting
                // currentDepth along the axis places each layer at its depth below the opening.
                var layerVector = pocketDepthVector + (-pocketAxis * currentDepth);
                var loweredCurves = new List<Curve>();

                foreach (var isoCurve in isoCurves)
                {
                    // Copying lets each layer own its curves and leaves isoCurves unchanged for
                    // the next layer.
                    var loweredCurve = isoCurve.DuplicateCurve();
                    loweredCurve.Translate(layerVector);
                    loweredCurves.Add(loweredCurve);
                }

                layers.Add(loweredCurves);
            }

            return layers;
        }

        /// <summary>
        /// 等高線（ISO）をオフセットベースで生成する
        /// </summary>
        private List<Curve> GenerateIsoCurvesByOffsetting(
            BrepFace baseFace,
            Curve     offsetOuterBoundary,
            List<Curve> offsetInnerBoundaries,
            Plane     facePlane,
            double    stepOver,
            ref bool  success)
        {
            var isoCurves = new List<Curve>();
            // Success only reports that all curves are planar; a planar floor too small for even
            // one contour still returns true with an empty list, and the fallback is then not
            // tried.
            success = false;

            if (!baseFace.IsPlanar()) { return isoCurves; }
            if (!offsetOuterBoundary.IsPlanar()) { return isoCurves; }
            if (offsetInnerBoundaries.Any(c => !c.IsPlanar())) { return isoCurves; }

            success = true;

            // ケース1: 穴や残り要素なし
            if (offsetInnerBoundaries.Count == 0)
            {
                // 外周オフセットから開始
                var currentCurve = offsetOuterBoundary;
                // The cap of 1000 bounds the loop even if offsets never shrink below SmallestArea.
                int iterations = 0;
                const int maxIterations = 1000;

                while (iterations < maxIterations)
                {
                    // 新しいオフセット曲線を生成（内向きにstepOverずつ小さく）
                    var newCurve = CurveUtility.OffsetCurveInward(currentCurve, facePlane, stepOver);
                    // Stops at the first failed offset; earlier contours are kept.
                    if (newCurve == null) { break; }

                    // 小さすぎる場合は終了
                    var amp = AreaMassProperties.Compute(newCurve);
                    // If each offset shrinks every side by stepOver, a 40 by 30 boundary with
                    // stepOver 4 gives 32 by 22 (704) and 24 by 14 (336), then stops at 16 by 6
                    // (96).
                    if (amp == null || Math.Abs(amp.Area) < this.SmallestArea) { break; }

                    isoCurves.Add(newCurve);
                    currentCurve = newCurve;
                    iterations++;
                }
            }
            else // ケース2: 穴や残り要素あり
            {
                // 外周から開始
                var currentCurves = new List<Curve> { offsetOuterBoundary };
                // Same cap as above, and the loop also ends once no piece survives a round.
                int iterations = 0;
                const int maxIterations = 1000;

                // 繰り返しオフセット曲線を生成
                while (iterations < maxIterations && currentCurves.Count > 0)
                {
                    // Each round offsets every piece from the previous round, so pieces split
                    // around islands shrink on their own.
                    var nextCurves = new List<Curve>();

                    foreach (var curve in currentCurves)
                    {
                        // 新しいオフセット曲線を生成（内向きにstepOverずつ小さく）
                        var newCurve = CurveUtility.OffsetCurveInward(curve, facePlane, stepOver);
                        // A failed offset drops only this branch; the other pieces go on.
                        if (newCurve == null) { continue; }

                        // 小さすぎる場合はスキップ
                        var amp = AreaMassProperties.Compute(newCurve);
                        // A branch ends once its offset is smaller than SmallestArea.
                        if (amp == null || Math.Abs(amp.Area) < this.SmallestArea) { continue; }

                        // 内側の境界線との差分を取得
                        var resultCurves = BooleanDifferenceWithInners(newCurve, offsetInnerBoundaries, facePlane);

                        // 有効なカーブのみ追加
                        foreach (var resultCurve in resultCurves)
                        {
                            // Pieces left after subtracting the inner boundaries are tested again
                            // against SmallestArea.
                            var resultAmp = AreaMassProperties.Compute(resultCurve);
                            if (resultAmp != null && Math.Abs(resultAmp.Area) >= this.SmallestArea)
                            {
                                isoCurves.Add(resultCurve);
                                nextCurves.Add(resultCurve);
                            }
                        }
                    }

                    // The surviving pieces become the inputs of the next round.
                    currentCurves = nextCurves;
                    iterations++;
                }
            }

            return isoCurves;
        }

        /// <summary>
        /// 等高線を生成する（isoCurveをトリム）
        /// </summary>
        private List<Curve> BuildIsoCurves(BrepFace baseFace, Curve offsetOuterBoundary, List<Curve> offsetInnerBoundaries, Plane facePlane, double stepOver)
        {
            // The offset boundaries themselves are in the result, so the tool also follows the
            // outer and island outlines, not only the generated contours.
            var allCurves = new List<Curve>();

            // 外周と内部境界を含める
            allCurves.Add(offsetOuterBoundary);
            allCurves.AddRange(offsetInnerBoundaries);

            // オフセットベースの等高線生成を優先。失敗時のみ従来法へフォールバック。
            bool offsetBased = false;
            var isoFromOffsets = GenerateIsoCurvesByOffsetting(
                baseFace,
                offsetOuterBoundary,
                offsetInnerBoundaries,
                facePlane,
                stepOver,
                ref offsetBased);

            // The offset-based contours are used whenever all curves were planar; the row-based
            // GenerateIsoCurves runs only otherwise.
            if (offsetBased)
            {
                allCurves.AddRange(isoFromOffsets);
            }
            else
            {
                allCurves.AddRange(GenerateIsoCurves(baseFace, offsetOuterBoundary, offsetInnerBoundaries, facePlane, stepOver));
            }

            // 加工順を整える（生成方向の偏りを抑止）
            ToolPathUtility.OptimizeCurveStartPoints(allCurves);

            return allCurves;
        }

        /// <summary>
        /// 外周から穴を引く（Boolean Difference）
        /// </summary>
        private List<Curve> BooleanDifferenceWithInners(Curve outerCurve, List<Curve> innerBoundaries, Plane facePlane)
        {
            // The inner boundaries are subtracted from the offset curve with a tolerance of 0.001.
            var diffResult = Curve.CreateBooleanDifference(outerCurve, innerBoundaries, 0.001);
            if (diffResult != null && diffResult.Length > 0)
            {
                // 穴の内部に生成された曲線を除外する（重心が穴の内側にあるか判定）

                var validCurves = new List<Curve>();
                foreach (var resultCurve in diffResult)
                {
                    // Open results are dropped; only closed curves can be measured for area and
                    // centroid.
                    if (resultCurve.IsClosed)
                    {
                        var props = AreaMassProperties.Compute(resultCurve);
                        if (props != null)
                        {
                            var centroid = props.Centroid;
                            bool isInsideAnyHole = false;
                            foreach (var holeCurve in innerBoundaries)
                            {
                                // A piece whose centroid lies inside any inner boundary, such as
                                // the inside of an island outline, is discarded.
                                if (CurveUtility.IsPointInsideBoundary(centroid, holeCurve, facePlane))
                                {
                                    isInsideAnyHole = true;
                                    break;
                                }
                            }
                            if (!isInsideAnyHole)
                            {
                                validCurves.Add(resultCurve);
                            }
                        }
                    }
                }

                // When no piece is left, the original curve is returned below, so the offsetting
                // loop goes on with it undivided.
                if (validCurves.Count > 0)
                {
                    return validCurves;
                }
            }

            // BooleanDifference が失敗するか、有効な曲線が残らない場合は、元のカーブをそのまま返す
            return new List<Curve> { outerCurve };
        }

        /// <summary>
        /// 等高線を生成する（isoCurveをトリム）
        /// </summary>
        private List<Curve> GenerateIsoCurves(BrepFace baseFace, Curve offsetOuterBoundary, List<Curve> offsetInnerBoundaries, Plane facePlane, double stepOver)
        {
            var isoCurves = new List<Curve>();
            // The box is taken in facePlane coordinates, so Y is the plane's Y direction.
            var outerBbox = offsetOuterBoundary.GetBoundingBox(facePlane);

            // 等高線の本数を計算
            var height = outerBbox.Max.Y - outerBbox.Min.Y;
            // A height of 30 with stepOver 4 gives ceil(7.5) = 8 rows, and the loop below makes 9
            // curves at v fractions 0, 1/8 and so on up to 1.
            int curveRows = Math.Max(1, (int)Math.Ceiling(height / stepOver));

            // Face の v 方向のドメイン
            var domainV = baseFace.Domain(1);

            // v 方向の各位置でiso曲線を生成
            for (int j = 0; j <= curveRows; j++)
            {
                // Rows are evenly spaced in the face's v parameter, not in model distance.
                double param = domainV.ParameterAt((double)j / curveRows);
                // IsoCurve with direction 0 holds v at param and runs along u.
                var isoCurve = baseFace.IsoCurve(0, param);
                if (isoCurve == null) { continue; }

                // 外部境界でトリム（すべてのセグメントを処理）
                var trimmedByOuter = CurveUtility.TrimCurveByBoundary(isoCurve, offsetOuterBoundary, facePlane, true);
                // A row with nothing inside the outer boundary is skipped; the last argument is
                // true for the outer boundary and false for the inner ones.
                if (trimmedByOuter.Length == 0) { continue; }

                // 各トリミング結果に対して内部境界を適用
                var finalParts = new List<Curve>();
                foreach (var outerPart in trimmedByOuter)
                {
                    var currentParts = new List<Curve> { outerPart };

                    // 内部境界でトリム
                    foreach (var innerBoundary in offsetInnerBoundaries)
                    {
                        var nextParts = new List<Curve>();
                        foreach (var curve in currentParts)
                        {
                            // Each inner boundary trims every piece left by the previous one, so a
                            // row can split into several segments.
                            var trimmedResult = CurveUtility.TrimCurveByBoundary(curve, innerBoundary, facePlane, false);
                            nextParts.AddRange(trimmedResult);
                        }
                        currentParts = nextParts;
                    }

                    finalParts.AddRange(currentParts);
                }

                // 複数セグメントがあれば個別に追加、単一ならそのまま追加
                if (finalParts.Count > 1)
                {
                    // Both branches add every part, and an empty result adds nothing.
                    isoCurves.AddRange(finalParts);
                }
                else if (finalParts.Count == 1)
                {
                    isoCurves.Add(finalParts[0]);
                }
            }

            return isoCurves;
        }

        /// <summary>
        /// ToolPathCurveModelから平面リストを生成する
        /// </summary>
        private void GeneratePlanesFromCurves(Vector3d faceNormal, BrepFace face)
        {
            // ポケット軸方向を計算
            var pocketAxis = PocketUtility.ComputePocketAxis(faceNormal, face, pocketFeature.PocketEdgeLoopCurve);

            // ToolPathUtilityを使用して平面リストとToolPathPlaneModelを生成
            ToolPathUtility.GeneratePlanesFromToolPathModels(
                toolPathModels,
                planeList,
                toolPathPlaneModels,
                pocketAxis,
                PlaneInterval);
        }

        
    }
}
