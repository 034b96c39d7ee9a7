/*
 * Builds one pocket operation from a brep. The C and B angles come from the first face's normal,
 * and closed passes of growing radius are laid out from the center of the brep's bounding box. The
 * step-over sets both the first radius and the spacing between passes. The B angle adds a Z to
 * each segment that varies with Y. The strategy, angles, passes and start point are all stored on
 * a single SurfaceOp, and each solve recomputes them from its inputs.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using lornenor.DataModels;
using lornenor.Types;
using lornenor.Params;
using lornenor.ToolDataModels;
using lornenor.Utilities;
using lornenor.License;

namespace lornenor.Components.Path
{
    /// <summary>
    /// Creates surface pocket operations.
    /// Accepts a surface/brep, tool definition, and pocket parameters.
    /// </summary>
    public class FabSurfaceComponent : GH_Component
    {
        public FabSurfaceComponent()
            : base("Pocket", "Pocket",
                   "Create pocket machining operations from surfaces",
                   "TalvidorRobot", "03 Path") {}

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Surface", "S", "Machining surface/brep", GH_ParamAccess.item);
            pManager.AddParameter(new Param_ToolDefinition(), "Tool", "T", "Endmill tool definition", GH_ParamAccess.item);
            pManager.AddNumberParameter("StepOver", "SO", "Step-over distance (mm). 0=tool default", GH_ParamAccess.item, 0.0);
            pManager.AddIntegerParameter("Strategy", "Str", "Pocket strategy: 0=Spiral, 1=Zigzag", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Thickness", "Thk", "Panel thickness (mm)", GH_ParamAccess.item, 24.0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_FabOperation(), "Op", "Op", "Surface operation", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!License.LicenseManager.IsLicensed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, License.LicenseManager.InvalidReason);
                return;
            }

            Brep brep = null;
            ToolDefinition tool = null;
            double stepOver = 0.0;
            int strategyInt = 0;
            double thickness = 24.0;

            // A missing brep or tool stops the solve; step-over, strategy and thickness keep their
            // defaults.
            if (!DA.GetData(0, ref brep)) return;
            if (!DA.GetData(1, ref tool)) return;
            // A value of 0 or less is replaced below by the tool's StepOver fraction times the
            // diameter, or by twice the diameter when that fraction is not positive: diameter 10
            // with fraction 0.4 gives 4, and with no fraction it gives 20.
            DA.GetData(2, ref stepOver);
            DA.GetData(3, ref strategyInt);
            DA.GetData(4, ref thickness);

            // Default step over
            if (stepOver <= 0)
                stepOver = tool.Defaults.StepOver > 0 ? tool.Physical.Diameter * tool.Defaults.StepOver : tool.Physical.Diameter * 2;

            // Analyze first brep face
            BrepFace face = brep.Faces[0];
            // Only the first face sets the orientation; its parameters are taken at the point
            // closest to the center of that face's own bounding box.
            double u, v;
            face.ClosestPoint(face.GetBoundingBox(true).Center, out u, out v);
            // Negated, so after the reversal check the result points opposite the face's outward
            // normal.
            Vector3d normal = -face.NormalAt(u, v);
            // NormalAt gives the surface's normal; a face turned against its surface points the other way.
            if (face.OrientationIsReversed) normal = -normal;

            // Both angles of the op come from this one normal.
            var cbAngles = CoordinateTransform.NormalToCB(normal);
            double cAngle = cbAngles.Item1;
            double bAngle = cbAngles.Item2;

            // The whole brep's box, not just the first face's, sets the pass extent and the start
            // point.
            BoundingBox bbox = brep.GetBoundingBox(true);

            double tanB = Math.Tan(bAngle * Math.PI / 180.0);
            // ziY gives a Z that falls linearly with Y at slope tan B, and zero when B is at most
            // 0.01: with B = 45, a Y of 5 maps to -5.
            Func<double, double> ziY = (Y) => bAngle > 0.01 ? -Y * tanB : 0.0;

            double sizeX = bbox.Max.X - bbox.Min.X;
            double sizeY = bbox.Max.Y - bbox.Min.Y;
            double maxDim = Math.Max(sizeX, sizeY);

            // Generate spiral passes
            List<SpiralPass> spirals = new List<SpiralPass>();
            // Radii start at half a step-over and grow by one step-over while they stay within 0.6
            // of the larger X/Y size. Step-over 4 with maxDim 100 gives 2, 6, ..., 58, which is 15
            // passes. If 0.6 × maxDim is below half a step-over, the list stays empty.
            double currentR = stepOver / 2.0;
            Point3d center = new Point3d(
                (bbox.Min.X + bbox.Max.X) / 2.0,
                (bbox.Min.Y + bbox.Max.Y) / 2.0,
                (bbox.Min.Z + bbox.Max.Z) / 2.0);

            while (currentR <= maxDim * 0.6)
            {
                // Each pass has five segments that begin and end at R/2; every segment's third
                // argument is ziY of its second, so the tilt is applied at those values.
                SpiralPass pass = new SpiralPass(currentR);
                double startX = currentR / 2.0;
                pass.Segments.Add(new SpiralSegment(0, startX, ziY(startX)));
                pass.Segments.Add(new SpiralSegment(currentR, currentR * 0.001, ziY(currentR * 0.001)));
                pass.Segments.Add(new SpiralSegment(currentR * 0.001, -currentR, ziY(-currentR)));
                pass.Segments.Add(new SpiralSegment(-currentR, -currentR * 0.001, ziY(-currentR * 0.001)));
                pass.Segments.Add(new SpiralSegment(-currentR * 0.001, startX, ziY(startX)));
                spirals.Add(pass);
                currentR += stepOver;
            }

            // Any code other than 1 selects Spiral; the spiral passes above are built and stored
            // whichever strategy is chosen.
            PocketStrategy strategy = strategyInt == 1 ? PocketStrategy.Zigzag : PocketStrategy.Spiral;

            SurfaceOp op = new SurfaceOp
            {
                OperationId = "surface_0",
                Tool = (ToolDefinition)tool.Clone(),
                SourceSurface = brep,
                PocketStrategy = strategy,
                Spirals = spirals,
                StepOver = stepOver,
                CAngle = cAngle,
                BAngle = bAngle,
                StartPosition = center,
            };

            DA.SetData(0, new GH_FabOperation(op));
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-fabsurface.png");
                return stream != null ? new System.Drawing.Bitmap(stream) : null;
            }
        }

        public override Guid ComponentGuid => new Guid("85dba879-7dc2-4ce5-84aa-b4f7f9061250");
    }
}
