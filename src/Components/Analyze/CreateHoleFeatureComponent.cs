using System;
using System.Collections.Generic;
using System.Linq;

using lornenor.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;

using lornenor.FeatureEngine;

namespace lornenor.Components.Analyze
{
    /// <summary>
    /// Builds a hole feature from wall faces plus optional parent and bottom faces; leaving the
    /// bottom empty means a through hole.
    /// </summary>
    public class CreateHoleFeatureComponent : GH_Component
    {
        public CreateHoleFeatureComponent()
          : base("Create Hole Feature", "CreateHF",
              "Create Hole Feature",
              "TalvidorRobot", "01 Analyze")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("WallFaces", "WF", "Hole Wall Faces", GH_ParamAccess.list);
            pManager.AddBrepParameter("ParentFace", "PF", "Parent/contour face the hole opens onto (optional)", GH_ParamAccess.item);
            pManager.AddBrepParameter("BaseFace", "BF", "Bottom face for blind holes (optional, null = through hole)", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Logs", "L", "Logs during feature extraction", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Feature(), "Hole Feature", "Hole", "Hole Feature", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!License.LicenseManager.IsLicensed) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, License.LicenseManager.InvalidReason); return; }
            var faces = new List<Brep>();
            // A missing optional input leaves these null, which drives the through-hole and
            // unlinked-parent branches below.
            Brep? parentFace = null;
            Brep? baseFace = null;
            if (!DA.GetDataList(0, faces))
                return;
            DA.GetData(1, ref parentFace);
            DA.GetData(2, ref baseFace);

            HoleFeature newHF = new ();
            newHF.AllFaces = faces;

            // Link parent face if provided
            if (parentFace != null)
                newHF.ParentFaceIndices = new List<int> { 0 };

            // Provide base face for blind holes
            if (baseFace != null)
                newHF.BaseFace = baseFace;

            // Compute HoleStartCurve and HoleEndCurve from edge connectivity
            ComputeHoleBoundaryCurves(newHF, faces, parentFace, baseFace);

            // Runs after the boundary curves are assigned, so properties can use HoleStartCurve
            // and HoleEndCurve.
            newHF.DetermineProperties();

            List<string> logs = new ();
            List<IFeatureBase> features = new () { newHF };
            DA.SetDataList(0, logs);
            DA.SetDataList(1, features);
        }

        /// <summary>
        /// Finds the rim edges of the wall faces (edges not shared with another wall), skipping those
        /// on the baseFace. The joined groups become HoleStartCurve and HoleEndCurve.
        /// </summary>
        private void ComputeHoleBoundaryCurves(HoleFeature hole, List<Brep> wallFaces, Brep? parentFace, Brep? baseFace)
        {
            // Falls back to 0.001 when no document is open, such as during headless solving.
            double tol = Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;

            // Collect edge midpoints on baseFace — these are boundaries, not wall-wall edges
            var boundaryMidpts = new List<Point3d>();
            // Base-face edges are excluded so wall-to-bottom seams are not mistaken for openings
            // in blind holes.
            if (baseFace != null)
                foreach (var e in baseFace.Edges)
                    boundaryMidpts.Add(e.PointAtNormalizedLength(0.5));

            // Find rim edge curves (not shared with another wall)
            var rimCurves = new List<Curve>();
            foreach (var wall in wallFaces)
            {
                foreach (var edge in wall.Edges)
                {
                    // Edges are matched by midpoint within tolerance rather than topology, because
                    // each wall is a separate Brep.
                    var midPt = edge.PointAtNormalizedLength(0.5);
                    // Skip if this midpoint is on baseFace (wall-base junction)
                    if (boundaryMidpts.Any(p => p.DistanceTo(midPt) < tol)) continue;
                    // A seam edge (the wall meets itself) is no rim
                    if (edge.AdjacentFaces().Length > 1) continue;
                    // Check if adjacent to another wall face
                    bool adjacent = wallFaces.Where(w => w != wall).Any(w => w.Edges.Any(e =>
                        e.PointAtNormalizedLength(0.5).DistanceTo(midPt) < tol));
                    // Wall-wall matching is quadratic in total edge count, which is acceptable for
                    // the few faces in a hole.
                    if (!adjacent)
                        rimCurves.Add(edge.DuplicateCurve());
                }
            }

            if (rimCurves.Count == 0) return;

            // Join connected rim curves into groups
            var joined = Curve.JoinCurves(rimCurves, tol);
            // JoinCurves can return null or an empty array; either case leaves both curves unset.
            if (joined == null || joined.Length == 0) return;

            // A single joined group sets only the start curve, and the end curve stays unset.
            if (joined.Length == 1)
            {
                hole.HoleStartCurve = joined[0];
                return;
            }

            // Two groups: assign start/end by proximity to parentFace center
            Curve startCurve = joined[0], endCurve = joined[1];
            // Without a parent face the order that JoinCurves returns decides start and end; any
            // groups past the second are ignored.
            if (parentFace != null && joined.Length >= 2)
            {
                var parentCenter = parentFace.GetBoundingBox(false).Center;
                double dist0 = joined[0].PointAtNormalizedLength(0.5).DistanceTo(parentCenter);
                double dist1 = joined[1].PointAtNormalizedLength(0.5).DistanceTo(parentCenter);
                // The group nearer the parent's bounding-box center becomes the start. With
                // distances 12 and 3, joined[1] becomes the start.
                if (dist1 < dist0) { startCurve = joined[1]; endCurve = joined[0]; }
            }
            hole.HoleStartCurve = startCurve;
            hole.HoleEndCurve = endCurve;
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        public override Guid ComponentGuid => new Guid("ea016138-bc48-49e8-9325-17ddd4df7d67");
    }
}
