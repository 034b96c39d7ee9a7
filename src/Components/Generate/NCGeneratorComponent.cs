/*
 * Turns a tree of tool path planes into KUKA motion output: NC text made of G1 lines, and a list
 * of KRL LIN strings. Each writer calls BuildAndPostProcessModelTree, which converts every
 * non-tool-change plane to A, B and C angles through PlaneToKukaABC and NormalizeKukaAngles. When
 * FixSingularities is set, it then runs FixSingularities and UnwrapAngleContinuity on each branch.
 * The writers walk the tree again and pair each non-tool-change plane with the model at the same
 * index, so all three loops must skip the same entries in the same order. The NC text is saved
 * only when Save is true and a path is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using lornenor.ToolPathGenerator;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using lornenor.Types;

namespace lornenor.Components.Generate
{
    public class NCGeneratorComponent : GH_Component
    {
        public NCGeneratorComponent() : base("Generate KUKA.CNC Code", "KCNC", "Generate KUKA CNC code from plane list", "TalvidorRobot", "04 Generate") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Tree access lets one solve handle every branch, and each branch becomes one list of
            // models.
            pManager.AddParameter(new Params.Param_ToolPathPlane(), "ToolPathPlanes", "TPP", "ToolPathPlaneModel", GH_ParamAccess.tree);
            pManager.AddBooleanParameter("FixSingularities", "Fix", "Fix singularities", GH_ParamAccess.item, false);
            pManager.AddTextParameter("FilePath", "FP", "File path to save the .nc file", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Save", "S", "Press button to save the NC file", GH_ParamAccess.item, false);
            // Only ToolPathPlanes is required. Fix and Save default to false, and a missing
            // FilePath only disables saving.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("NCCode", "NC", "NC Code", GH_ParamAccess.item);
            pManager.AddTextParameter("KRL", "KRL", "KRL", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!lornenor.License.LicenseManager.IsLicensed) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, lornenor.License.LicenseManager.InvalidReason); return; }
            GH_Structure<Types.GH_ToolPathPlane> planeModelTree = new GH_Structure<Types.GH_ToolPathPlane>();
            var filePath = string.Empty;
            bool save = false, fixSingularities = false;
            if (!DA.GetDataTree(0, out planeModelTree)) return;
            DA.GetData(1, ref fixSingularities);
            DA.GetData(2, ref filePath);
            DA.GetData(3, ref save);
            // Each writer rebuilds and post-processes the models from the same tree, so both
            // outputs get the same angles without sharing any model objects.
            List<string> krlString = WriteKRLStringFromToolPathPlaneModel(planeModelTree, fixSingularities);
            StringBuilder gcode = WriteGCodeStringsFromToolPathPlaneModel(planeModelTree, fixSingularities);

            if (save && !string.IsNullOrEmpty(filePath))
            {
                // ChangeExtension replaces any other extension or adds one, so "part.txt" and
                // "part" both become "part.nc".
                if (!filePath.EndsWith(".nc", StringComparison.OrdinalIgnoreCase))
                    filePath = System.IO.Path.ChangeExtension(filePath, ".nc");

                // A failed write is only reported as an error; both outputs below are still set.
                try { File.WriteAllText(filePath, gcode.ToString()); }
                catch (Exception ex) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message); }
            }
            DA.SetData(0, gcode.ToString());
            DA.SetDataList(1, krlString);
        }

        /// <summary>
        /// Write G-codeStrings for KUKA.
        /// </summary>
        private static StringBuilder WriteGCodeStringsFromToolPathPlaneModel(GH_Structure<Types.GH_ToolPathPlane> planeModelTree, bool fixSingularities)
        {
            StringBuilder gcode = new StringBuilder();
            gcode.AppendLine("%");
            gcode.AppendLine("G90 G54");

            // The model tree holds one list per path in Paths order, so treeCount advances in step
            // with this loop.
            List<List<GCodeModel>> gCodeModelTree = BuildAndPostProcessModelTree(planeModelTree, fixSingularities);
            int treeCount = 0;
            foreach (GH_Path path in planeModelTree.Paths)
            {
                var branch = planeModelTree.get_Branch(path);
                List<GCodeModel> gCodeModels = gCodeModelTree[treeCount++];
                int branchCount = 0;
                foreach (var p in branch)
                {
                    // Tool change entries got no model when the tree was built, so skipping them
                    // here keeps branchCount aligned with gCodeModels.
                    if (((GH_ToolPathPlane)p).Value.ToolPathType == ToolPathType.ToolChange) { continue; }
                    Rhino.Geometry.Plane value = ((GH_ToolPathPlane)p).Value.ToolPathPlane;
                    GCodeModel gcm = gCodeModels[branchCount++];
                    // X, Y and Z come from the plane origin, the same values stored in the model,
                    // while the angles come from the possibly post-processed model. Invariant F4
                    // formatting gives four decimals with a dot, the form GCodeToPRCComponent's
                    // pattern expects.
                    gcode.AppendLine(FormattableString.Invariant($"G1 X{value.OriginX:F4} Y{value.OriginY:F4} Z{value.OriginZ:F4} A{gcm.A:F4} B{gcm.B:F4} C{gcm.C:F4}"));
                }
            }
            gcode.AppendLine("M30");
            gcode.AppendLine("%");
            return gcode;
        }

        /// <summary>
        /// Write KRLStrings for KUKA.
        /// </summary>
        private static List<string> WriteKRLStringFromToolPathPlaneModel(GH_Structure<Types.GH_ToolPathPlane> planeModelTree, bool fixSingularities)
        {
            List<string> krl = new List<string>();
            List<List<GCodeModel>> gCodeModelTree = BuildAndPostProcessModelTree(planeModelTree, fixSingularities);
            int treeCount = 0;
            foreach (GH_Path path in planeModelTree.Paths)
            {
                var branch = planeModelTree.get_Branch(path);
                List<GCodeModel> gCodeModels = gCodeModelTree[treeCount++];
                int branchCount = 0;
                foreach (Types.GH_ToolPathPlane p in branch)
                {
                    if (p.Value.ToolPathType == ToolPathType.ToolChange) { continue; }
                    Rhino.Geometry.Plane value = p.Value.ToolPathPlane;
                    GCodeModel gcm = gCodeModels[branchCount++];
                    // Same pairing of plane and model as the G-code writer. E1 to E4 are always
                    // written as 0.
                    krl.Add(FormattableString.Invariant($"LIN {{X {value.OriginX:F4}, Y {value.OriginY:F4}, Z {value.OriginZ:F4}, A {gcm.A:F4}, B {gcm.B:F4}, C {gcm.C:F4}, E1 0, E2 0, E3 0, E4 0}}"));
                }
            }
            return krl;
        }

        /// <summary>
        /// Builds a tree of GCodeModels from the input ToolPathPlaneModel tree.
        /// </summary>
        private static List<List<GCodeModel>> BuildAndPostProcessModelTree(GH_Structure<Types.GH_ToolPathPlane> planeModelTree, bool fixSingularities)
        {
            var gCodeModelTree = BuildGCodeModelTree(planeModelTree);
            // Without the flag, the models keep the angles from NormalizeKukaAngles, all within
            // [-180, 180].
            if (fixSingularities)
            {
                foreach (List<GCodeModel> branch in gCodeModelTree)
                {
                    // FixSingularities runs first so that unwrapping works on the reassigned A and
                    // C values of near-vertical points.
                    FixSingularities(branch);
                    UnwrapAngleContinuity(branch);
                }
            }
            return gCodeModelTree;
        }

        /// <summary>
        /// Builds a tree of GCodeModels from the input ToolPathPlaneModel tree.
        /// </summary>
        private static List<List<GCodeModel>> BuildGCodeModelTree(GH_Structure<Types.GH_ToolPathPlane> planeModelTree)
        {
            List<List<GCodeModel>> gCodeModelTree = new List<List<GCodeModel>>();
            foreach (GH_Path path in planeModelTree.Paths)
            {
                var branch = planeModelTree.get_Branch(path);
                List<GCodeModel> gCodeModels = new List<GCodeModel>();
                foreach (Types.GH_ToolPathPlane p in branch)
                {
                    if (p.Value.ToolPathType == ToolPathType.ToolChange) { continue; }
                    Rhino.Geometry.Plane value = p.Value.ToolPathPlane;
                    PlaneToKukaABC(value, out double A, out double B, out double C);
                    GCodeModel gcodeModel = new GCodeModel(value.OriginX, value.OriginY, value.OriginZ, A, B, C);
                    NormalizeKukaAngles(gcodeModel);
                    gCodeModels.Add(gcodeModel);

                }
                gCodeModelTree.Add(gCodeModels);
            }
            return gCodeModelTree;
        }

        /// <summary>
        /// Normalize KUKA angles.
        /// </summary>
        private static void NormalizeKukaAngles(GCodeModel m)
        {
            // NormalizeAngle brings each value into [-180, 180] before the tests compare B with
            // ±90 and 0. For example, 200 becomes -160.
            m.A = NormalizeAngle(m.A);
            m.B = NormalizeAngle(m.B);
            m.C = NormalizeAngle(m.C);

            const double anti = 0.001;   // for anti-singularity (can remain small)

            // Only handle true wrist singularities
            if (Math.Abs(m.B - 90) < anti)
            {
                // At B=+90 only A−C is meaningful (A+C at B=−90), so it is kept in A and C is
                // zeroed.
                m.A = NormalizeAngle(m.A - m.C); // IMPORTANT: no 90 here
                m.C = 0; // psi = 0
                return;
            }

            // Mirror rule at B=-90 using the sum: A=30, C=20 gives A=50 and C=0.
            if (Math.Abs(m.B + 90) < anti)
            {
                m.A = NormalizeAngle(m.A + m.C); // do NOT set -90
                m.C = 0; // psi = 0
                return;
            }

            // C is already in [-180, 180], so adding 360 and then subtracting it leaves C
            // unchanged except -180, which becomes 180. For example, -30 goes to 330 and back to
            // -30.
            if (Math.Abs(m.B) < anti)
            {
                if (m.C < 0) m.C += 360;
                if (m.C > 180) m.C -= 360;
                return;
            }
        }
        /// <summary>
        /// Shifts by whole turns until the value lies in [-180, 180], keeping both ends: 540 gives
        /// 180 and -540 gives -180.
        /// </summary>
        private static double NormalizeAngle(double a)
        {
            while (a > 180) a -= 360;
            while (a < -180) a += 360;
            return a;
        }

        /// <summary>
        /// Post process to fix singularities.
        /// </summary>
        private static void FixSingularities(List<GCodeModel> models)
        {
            // prevA restarts at 0 for every branch, so points at the start of a branch with |B| ≥
            // 88 get A = 0.
            double prevA = 0;

            for (int i = 0; i < models.Count; i++)
            {
                var m = models[i];

                // Points with |B| ≥ 88 keep the combined wrist angle but take A from the last
                // point below 88, or 0 if none. Example: prevA=10, A=30, C=20, B=-89 gives sum 50,
                // so A=10 and C=40.
                if (Math.Abs(m.B) >= 88)
                {
                    double sum = (m.B < 0) ? (m.A + m.C) : (m.A - m.C);

                    m.A = prevA;
                    // For B > 0 the difference A−C is kept instead: prevA=10, A=30, C=20, B=89
                    // gives 10, so A=10 and C=0. The results are not renormalised and may fall
                    // outside [-180, 180].
                    m.C = (m.B < 0) ? (sum - prevA) : (prevA - sum);
                }
                else
                {
                    prevA = m.A;
                }
            }
        }

        /// <summary>
        /// Post process to fix angle continuity.
        /// </summary>
        private static void UnwrapAngleContinuity(List<GCodeModel> models)
        {
            // Each model is compared with the already adjusted previous one, so corrections carry
            // along the branch and angles may drift beyond ±180 on long paths; B is unwrapped too.
            for (int i = 1; i < models.Count; i++)
            {
                var prev = models[i - 1];
                var curr = models[i];

                curr.A = UnwrapAngle(prev.A, curr.A);
                curr.B = UnwrapAngle(prev.B, curr.B);
                curr.C = UnwrapAngle(prev.C, curr.C);
            }
        }

        /// <summary>
        /// Unwrap angle.
        /// </summary>
        private static double UnwrapAngle(double prev, double curr)
        {
            // Shifts curr by whole turns until it lies within 180 of prev, keeping a difference of
            // exactly ±180. For example, prev 170 and curr -175 give diff -345, so curr becomes
            // 185.
            double diff = curr - prev;
            while (diff > 180) { curr -= 360; diff = curr - prev; }
            while (diff < -180) { curr += 360; diff = curr - prev; }
            return curr;
        }

        /// <summary>
        /// Write G-code.
        /// </summary>
        private static StringBuilder WriteGCodeStrings(GH_Structure<GH_Plane> planeTree)
        {
            // Works on plain planes. Unlike the tool path writers, the angles come straight from
            // PlaneToKukaABC without NormalizeKukaAngles or any post-processing.
            StringBuilder gcode = new StringBuilder();
            gcode.AppendLine("%");
            gcode.AppendLine("G90 G54");
            foreach (GH_Path path in planeTree.Paths)
            {
                var branch = planeTree.get_Branch(path);
                foreach (var p in branch)
                {
                    Rhino.Geometry.Plane value = ((GH_Plane)p).Value;
                    PlaneToKukaABC(value, out double A, out double B, out double C);
                    gcode.AppendLine(FormattableString.Invariant($"G1 X{value.OriginX:F4} Y{value.OriginY:F4} Z{value.OriginZ:F4} A{A:F4} B{B:F4} C{C:F4}"));
                }
            }
            gcode.AppendLine("M30");
            gcode.AppendLine("%");
            return gcode;
        }
        /// <summary>
        /// Write KRL.
        /// </summary>
        private static List<string> WriteKRLString(GH_Structure<GH_Plane> planeTree)
        {
            // KRL counterpart of WriteGCodeStrings, with the same direct angle conversion and E1
            // to E4 set to 0.
            List<string> krl = new List<string>();
            foreach (GH_Path path in planeTree.Paths)
            {
                var branch = planeTree.get_Branch(path);
                foreach (var p in branch)
                {
                    Rhino.Geometry.Plane value = ((Grasshopper.Kernel.Types.GH_Plane)p).Value;
                    PlaneToKukaABC(value, out double A, out double B, out double C);
                    krl.Add(FormattableString.Invariant($"LIN {{X {value.OriginX:F4}, Y {value.OriginY:F4}, Z {value.OriginZ:F4}, A {A:F4}, B {B:F4}, C {C:F4}, E1 0, E2 0, E3 0, E4 0}}"));
                }
            }
            return krl;
        }
        /// <summary>
        /// Builds three angles A, B, C from a Rhino Plane to match Kuka KRL conventions.
        /// </summary>
        private static void PlaneToKukaABC(Rhino.Geometry.Plane plane, out double A, out double B, out double C)
        {
            // The axes are unitized so that scaled plane axes still give valid rotation-matrix
            // entries for the Atan2 calls below.
            Vector3d x = plane.XAxis;
            Vector3d y = plane.YAxis;
            Vector3d z = plane.ZAxis;

            x.Unitize();
            y.Unitize();
            z.Unitize();

            // Build rotation matrix R = [x | y | z]
            double r00 = x.X, r01 = y.X, r02 = z.X;
            double r10 = x.Y, r11 = y.Y, r12 = z.Y;
            double r20 = x.Z, r21 = y.Z, r22 = z.Z;

            // Pitch = -(Z-axis)
            double zX = -r02;
            double zY = -r12;
            double zZ = -r22;

            // Yaw = (Y-axis)
            double yX = r01;
            double yY = r11;
            double yZ = r21;

            // Roll = (X-axis)
            double xX = r00;
            double xY = r10;
            double xZ = r20;

            // --- KUKA ABC (ZYX) ---
            B = Math.Atan2(-zZ, Math.Sqrt(zX * zX + zY * zY));
            // B is minus the elevation of the tool X axis, the reversed normal, and Atan2 with a
            // non-negative second argument keeps it within [-90°, 90°]. A is that axis's heading
            // in XY. For example, a normal of (0,0,1) gives tool X (0,0,-1) and B=+90°.
            A = Math.Atan2(zY, zX);
            // C uses the Z components of the Y and X axes; A uses the negated Z axis instead.
            // With the tool frame [-z | y | x] this is the ZYX factorisation that KukaAbcToPlane
            // inverts.
            C = Math.Atan2(yZ, xZ);
            // With the tool frame's X vertical (B = ±90) both are undefined; only A−C (B = +90) or
            // A+C (B = −90) is, and it turns the X axis about the vertical: it goes into A, C is 0.
            if (Math.Sqrt(zX * zX + zY * zY) < 1e-6)
            {
                // Example: the world XY plane has B=+90, so A=atan2(0,1)=0° and C=0.
                A = B > 0 ? Math.Atan2(xY, xX) : Math.Atan2(-xY, -xX);
                C = 0;
            }

            // Convert to degrees
            A = A * (180.0 / Math.PI);
            B = B * (180.0 / Math.PI);
            C = C * (180.0 / Math.PI);

            // --- KUKA wrist singularity rule ---
            if (B > 90.0)
            {
                // Folds B back into [-90, 90] using the equivalent ZYX triple (A+180, 180−B,
                // C+180), which describes the same rotation.
                A += 180.0;
                B = 180.0 - B;
                C += 180.0;
            }
            else if (B < -90.0)
            {
                A += 180.0;
                B = -180.0 - B;
                C += 180.0;
            }

            // Normalize to (-180 .. +180)
            A = Normalize(A);
            B = Normalize(B);
            C = Normalize(C);
        }

        /// <summary>
        /// Normalizes angle.
        /// </summary>
        private static double Normalize(double angle)
        {
            // The % operator keeps the sign of the dividend, so the two checks then map into
            // [-180, 180]: 370 gives 10 and -190 gives 170.
            angle %= 360.0;
            if (angle > 180.0) angle -= 360.0;
            if (angle < -180.0) angle += 360.0;
            return angle;
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-nc.png");
                return stream == null ? null : new System.Drawing.Bitmap(stream);
            }
        }
        /// <summary>
        /// Grasshopper identifies this component by this GUID in saved definitions, so changing it
        /// orphans existing instances.
        /// </summary>
        public override Guid ComponentGuid => new Guid("d7a7cdbd-a54e-403f-9727-deb9bf839f9f");
    }
}
