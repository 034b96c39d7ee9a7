/*
 * Builds one pocket feature from a required base face, required wall faces and an optional parent
 * face. SolveInstance fills BaseFaces, OtherFaces and AllFaces, with the base first and then the
 * walls. It links the parent if one is given and stores the opening curve before calling
 * DetermineProperties. The opening curve is made from wall edges whose midpoints match neither a
 * base edge nor an edge of another wall within the model tolerance. Those free edges are then
 * joined.
 */
using System;
using System.Collections.Generic;
using lornenor.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;

using lornenor.FeatureEngine;

namespace lornenor.Components.Analyze
{
    public class CreatePocketFeatureComponent : GH_Component
    {
        public CreatePocketFeatureComponent()
          : base("Create Pocket Feature", "CreatePoC",
              "Create Pocket Feature",
              "TalvidorRobot", "01 Analyze")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("BaseFace", "BF", "Pocket Base Face", GH_ParamAccess.item);
            pManager.AddBrepParameter("WallFaces", "WF", "Pocket Wall Faces", GH_ParamAccess.list);
            pManager.AddBrepParameter("ParentFace", "PF", "Parent/contour face this pocket sits on (optional)", GH_ParamAccess.item);
            // Only the parent is optional; if the base or wall input is missing, SolveInstance
            // returns before setting any output.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Logs", "L", "Logs during feature extraction", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Feature(), "Pocket Feature", "Pocket", "Pocket Feature", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!License.LicenseManager.IsLicensed) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, License.LicenseManager.InvalidReason); return; }
            Brep baseFace = null;
            var wallFaces = new List<Brep>();
            Brep? parentFace = null;
            if (!DA.GetData(0, ref baseFace))
                return;
            if (!DA.GetDataList(1, wallFaces))
                return;
            DA.GetData(2, ref parentFace);

            PocketFeature newPF = new ();
            newPF.BaseFaces = new List<Brep>() { baseFace };
            newPF.OtherFaces = wallFaces;

            // Setup AllFaces
            newPF.AllFaces = new List<Brep>() { baseFace };
            // AllFaces is a new list, so adding the walls to it leaves OtherFaces, which holds the
            // wallFaces list itself, unchanged.
            newPF.AllFaces.AddRange(wallFaces);

            // Link parent face if provided
            if (parentFace != null)
                newPF.ParentFace = parentFace;

            // Compute opening curve: join wall-top edges (not touching baseFace) into one curve
            newPF.PocketEdgeLoopCurve = ComputePocketOpeningCurve(baseFace, wallFaces);

            // Runs after all face fields and PocketEdgeLoopCurve are set.
            newPF.DetermineProperties();

            List<string> logs = new ();
            List<IFeatureBase> features = new () { newPF };
            DA.SetDataList(0, logs);
            DA.SetDataList(1, features);
        }

        /// <summary>
        /// Returns the joined loop of wall edges that touch neither the base face nor another wall,
        /// or null if none qualify.
        /// </summary>
        private Curve ComputePocketOpeningCurve(Brep baseFace, List<Brep> wallFaces)
        {
            // Uses the active Rhino document's absolute tolerance, or 0.001 when no document is
            // open.
            double tol = Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;
            // Base edge midpoints act as match keys. For example, with tol 0.001, a wall edge
            // midpoint at (10,0,0.0005) against a base midpoint at (10,0,0) is 0.0005 apart, so
            // that edge is treated as shared with the base and skipped.
            var baseBMidpts = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(baseFace.Edges, e => e.PointAtNormalizedLength(0.5)));

            var topEdgeCurves = new List<Curve>();
            foreach (var wall in wallFaces)
            {
                foreach (var edge in wall.Edges)
                {
                    // Each wall edge midpoint is compared against every edge of every other wall,
                    // so the work grows with the square of the total wall edge count.
                    var midPt = edge.PointAtNormalizedLength(0.5);
                    // Skip if on baseFace boundary (wall-base shared edge)
                    if (System.Linq.Enumerable.Any(baseBMidpts, p => p.DistanceTo(midPt) < tol)) continue;
                    // Skip edges shared between two wall faces
                    bool adjacentToOtherWall = System.Linq.Enumerable.Any(System.Linq.Enumerable.Where(wallFaces, w => w != wall),
                        w => System.Linq.Enumerable.Any(w.Edges, e => e.PointAtNormalizedLength(0.5).DistanceTo(midPt) < tol));
                    // Only the walls' outer free edges (the opening) count.
                    if (!adjacentToOtherWall)
                        topEdgeCurves.Add(edge.DuplicateCurve());
                }
            }

            // If no free wall edge remains, the feature gets a null opening curve.
            if (topEdgeCurves.Count == 0) return null;
            // Free edges that form separate loops join into several curves.
            var joined = Rhino.Geometry.Curve.JoinCurves(topEdgeCurves, tol);
            // Only the first joined curve is kept, and any others are dropped.
            return (joined != null && joined.Length > 0) ? joined[0] : null;
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        public override Guid ComponentGuid => new Guid("2b87d659-e73d-4b65-949c-d12298cd653d");
    }
}
