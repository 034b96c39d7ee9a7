/*
 * Models fabrication operations in memory. FabOperation is an abstract base with drill, saw,
 * route, pocket-surface and five-axis subclasses. Small holders sit beside them: peck cycles, arc
 * and spiral segments, approach and retract moves, and toolpath points. FabOperationList pairs a
 * material with an ordered list of operations. Each type has a copy constructor, and every Clone
 * builds its new instance through it, copying child lists and holders one by one so a clone shares
 * no list with its source. FabOperationList also builds a list of tool names with duplicates
 * removed, ordered by the kind of operation that first uses each tool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using lornenor.ToolDataModels;

namespace lornenor.DataModels
{
    /// <summary>
    /// Base class for all fabrication operations.
    /// </summary>
    public abstract class FabOperation : ICloneable
    {
        /// <summary>
        /// The null-forgiving null! means a new operation has no tool until one is assigned. The
        /// copy constructors and both tool-name methods check for null before using it.
        /// </summary>
        public ToolDefinition Tool { get; set; } = null!;
        public OperationType OperationType { get; set; }
        /// <summary>
        /// Stays an empty string until the creator sets it; the pocket generator uses ids such as
        /// pocket_drill_ followed by the feature index.
        /// </summary>
        public string OperationId { get; set; } = "";

        /// <summary>
        /// Subclasses set OperationType in their own parameterless constructors. Their copy
        /// constructors chain only to this empty one, so each must copy OperationType from the
        /// source explicitly.
        /// </summary>
        protected FabOperation() { }

        /// <summary>
        /// Each subclass implements this by passing itself to its own copy constructor.
        /// FabOperationList relies on that to copy a list of mixed operations without knowing their
        /// concrete types.
        /// </summary>
        public abstract object Clone();
        public abstract override string ToString();
    }

    /// <summary>
    /// Peck cycle configuration for drill operations.
    /// </summary>
    public class PeckCycle
    {
        /// <summary>
        /// Default used by the parameterless constructor. The pocket generator falls back to the
        /// same 6.5 when a drill has no positive step-down.
        /// </summary>
        public double StepDown { get; set; } = 6.5;
        public RetractMode RetractMode { get; set; }
        public PeckCycle() { }
        /// <summary>
        /// The optional argument makes FullRetract the mode when only a step-down is given. The
        /// parameterless constructor instead leaves RetractMode at the enum's default value.
        /// </summary>
        public PeckCycle(double stepDown, RetractMode retractMode = RetractMode.FullRetract)
        {
            StepDown = stepDown;
            RetractMode = retractMode;
        }
        /// <summary>
        /// Used by DrillOp's copy constructor so a cloned drill gets its own peck cycle instead of
        /// sharing one.
        /// </summary>
        public PeckCycle(PeckCycle other)
        {
            StepDown = other.StepDown;
            RetractMode = other.RetractMode;
        }
    }

    /// <summary>
    /// A vertical drill operation with optional peck cycling.
    /// </summary>
    public class DrillOp : FabOperation
    {
        public Point3d Position { get; set; }
        public double Depth { get; set; }
        public PeckCycle? PeckCycle { get; set; }
        public double CAngle { get; set; }
        public double BAngle { get; set; }
        public double StartZ { get; set; }

        public DrillOp()
        {
            OperationType = OperationType.Drill;
        }

        /// <summary>
        /// Copy constructor behind Clone. Value-type fields such as the Point3d position are copied
        /// by assignment, while the tool and the peck cycle get fresh instances, so editing the
        /// copy leaves the source unchanged.
        /// </summary>
        public DrillOp(DrillOp other)
        {
            OperationId = other.OperationId;
            // A null tool stays null rather than being cloned, so an operation that is only partly
            // built can still be copied.
            Tool = other.Tool != null ? (ToolDefinition)other.Tool.Clone() : null!;
            OperationType = other.OperationType;
            Position = other.Position;
            Depth = other.Depth;
            // A null PeckCycle is kept as null; otherwise its step-down and retract mode are
            // copied into a new instance.
            PeckCycle = other.PeckCycle != null ? new PeckCycle(other.PeckCycle) : null;
            CAngle = other.CAngle;
            BAngle = other.BAngle;
            StartZ = other.StartZ;
        }

        public override object Clone() => new DrillOp(this);
        /// <summary>
        /// Shows position to three decimals, depth to one and B angle to two. CAngle and StartZ are
        /// left out of the text.
        /// </summary>
        public override string ToString() => $"DrillOp({Position.X:F3},{Position.Y:F3} D={Depth:F1} B={BAngle:F2})";
    }

    /// <summary>
    /// A saw (partial-through) cutting operation.
    /// </summary>
    public class SawOp : FabOperation
    {
        public Line CutLine { get; set; }
        public Vector3d CutDirection { get; set; }
        /// <summary>
        /// A new saw cut starts with these defaults: overrun 150, travel 800, two passes of 14.5
        /// depth each, and a B angle of 90. The copy constructor carries over whatever values have
        /// been set since.
        /// </summary>
        public double Overrun { get; set; } = 150.0;
        public double TravelDistance { get; set; } = 800.0;
        public int NumPasses { get; set; } = 2;
        public double CAngle { get; set; }
        public double BAngle { get; set; } = 90.0;
        public double DepthPerPass { get; set; } = 14.5;

        // MachLin output fields
        public double QX { get; set; }
        public double QY { get; set; }
        public double QZ { get; set; }
        public double QAX { get; set; }
        public double QAY { get; set; }
        public double DDX { get; set; }

        public SawOp()
        {
            OperationType = OperationType.Saw;
        }

        /// <summary>
        /// Copies every property one at a time. Line and Vector3d are structs, so assignment copies
        /// their values, and only the tool needs an explicit clone. The six output fields are
        /// copied as they are and are not recomputed.
        /// </summary>
        public SawOp(SawOp other)
        {
            OperationId = other.OperationId;
            Tool = other.Tool != null ? (ToolDefinition)other.Tool.Clone() : null!;
            OperationType = other.OperationType;
            CutLine = other.CutLine;
            CutDirection = other.CutDirection;
            Overrun = other.Overrun;
            TravelDistance = other.TravelDistance;
            NumPasses = other.NumPasses;
            CAngle = other.CAngle;
            BAngle = other.BAngle;
            DepthPerPass = other.DepthPerPass;
            QX = other.QX;
            QY = other.QY;
            QZ = other.QZ;
            QAX = other.QAX;
            QAY = other.QAY;
            DDX = other.DDX;
        }

        public override object Clone() => new SawOp(this);
        public override string ToString() => $"SawOp(C={CAngle:F1} B={BAngle:F1} DDX={DDX:F1})";
    }

    /// <summary>
    /// An arc segment in a route toolpath.
    /// </summary>
    public class ArcSegment
    {
        public ArcSegmentType Type { get; set; }
        public double Radius { get; set; }
        public double DeltaX { get; set; }
        public double DeltaY { get; set; }

        public ArcSegment() { }
        /// <summary>
        /// Radius is 0.0 when the caller leaves it out.
        /// </summary>
        public ArcSegment(ArcSegmentType type, double deltaX, double deltaY, double radius = 0.0)
        {
            Type = type;
            DeltaX = deltaX;
            DeltaY = deltaY;
            Radius = radius;
        }
        public ArcSegment(ArcSegment other)
        {
            Type = other.Type;
            Radius = other.Radius;
            DeltaX = other.DeltaX;
            DeltaY = other.DeltaY;
        }
    }

    /// <summary>
    /// Approach move for route operations (lead-in).
    /// </summary>
    public class ApproachMove
    {
        public double DeltaX { get; set; }
        public double DeltaY { get; set; }
        public ApproachMove() { }
        /// <summary>
        /// Holds a relative lead-in offset. The copy constructor lets RouteOp give each clone its
        /// own instance.
        /// </summary>
        public ApproachMove(double dx, double dy) { DeltaX = dx; DeltaY = dy; }
        public ApproachMove(ApproachMove other) { DeltaX = other.DeltaX; DeltaY = other.DeltaY; }
    }

    /// <summary>
    /// Retract move for route operations (lead-out).
    /// </summary>
    public class RetractMove
    {
        public double DeltaX { get; set; }
        public double DeltaY { get; set; }
        public RetractMove() { }
        /// <summary>
        /// Same shape as ApproachMove, but used as RouteOp's lead-out, and copied the same way.
        /// </summary>
        public RetractMove(double dx, double dy) { DeltaX = dx; DeltaY = dy; }
        public RetractMove(RetractMove other) { DeltaX = other.DeltaX; DeltaY = other.DeltaY; }
    }

    /// <summary>
    /// A route (contour cut) operation with arc segments and depth passes.
    /// </summary>
    public class RouteOp : FabOperation
    {
        public Curve SourceCurve { get; set; }
        public List<ArcSegment> ArcSegments { get; set; } = new List<ArcSegment>();
        public List<double> DepthPasses { get; set; } = new List<double>();
        public ToolCompensation ToolCompensation { get; set; } = ToolCompensation.Left;
        public ApproachMove Approach { get; set; }
        public RetractMove Retract { get; set; }
        public double StartZ { get; set; }

        public RouteOp()
        {
            OperationType = OperationType.Route;
        }

        /// <summary>
        /// Deep copy: the source curve is duplicated with Rhino's DuplicateCurve, each arc segment
        /// is rebuilt through its own copy constructor, and the depth-pass values go into a new
        /// list.
        /// </summary>
        public RouteOp(RouteOp other)
        {
            OperationId = other.OperationId;
            Tool = other.Tool != null ? (ToolDefinition)other.Tool.Clone() : null!;
            OperationType = other.OperationType;
            // The null-conditional keeps a missing curve as null instead of throwing.
            SourceCurve = other.SourceCurve?.DuplicateCurve();
            ArcSegments = new List<ArcSegment>();
            foreach (var seg in other.ArcSegments)
                ArcSegments.Add(new ArcSegment(seg));
            // The list holds doubles, which are values, so a new list built over them is a full
            // copy.
            DepthPasses = new List<double>(other.DepthPasses);
            ToolCompensation = other.ToolCompensation;
            // Approach and retract are optional and stay null when the source has none.
            Approach = other.Approach != null ? new ApproachMove(other.Approach) : null;
            Retract = other.Retract != null ? new RetractMove(other.Retract) : null;
            StartZ = other.StartZ;
        }

        public override object Clone() => new RouteOp(this);
        public override string ToString() => $"RouteOp(Segs={ArcSegments.Count}, Passes={DepthPasses.Count})";
    }

    /// <summary>
    /// A spiral segment in a pocket toolpath.
    /// </summary>
    public class SpiralSegment
    {
        public double DeltaX { get; set; }
        public double DeltaY { get; set; }
        public double DeltaZ { get; set; }

        public SpiralSegment() { }
        public SpiralSegment(double dx, double dy, double dz = 0.0)
        {
            DeltaX = dx;
            DeltaY = dy;
            DeltaZ = dz;
        }
        public SpiralSegment(SpiralSegment other)
        {
            DeltaX = other.DeltaX;
            DeltaY = other.DeltaY;
            DeltaZ = other.DeltaZ;
        }
    }

    /// <summary>
    /// A single spiral pass within a SurfaceOp.
    /// </summary>
    public class SpiralPass
    {
        public double SideLength { get; set; }
        public List<SpiralSegment> Segments { get; set; } = new List<SpiralSegment>();

        public SpiralPass() { }
        public SpiralPass(double sideLength)
        {
            SideLength = sideLength;
        }
        /// <summary>
        /// Rebuilds the segment list one segment at a time, so a copied pass can be edited without
        /// changing the source.
        /// </summary>
        public SpiralPass(SpiralPass other)
        {
            SideLength = other.SideLength;
            Segments = new List<SpiralSegment>();
            foreach (var seg in other.Segments)
                Segments.Add(new SpiralSegment(seg));
        }
    }

    /// <summary>
    /// A pocket/surface milling operation with spiral toolpath passes.
    /// </summary>
    public class SurfaceOp : FabOperation
    {
        public Brep SourceSurface { get; set; }
        public Curve Boundary { get; set; }
        public PocketStrategy PocketStrategy { get; set; }
        public List<SpiralPass> Spirals { get; set; } = new List<SpiralPass>();
        public double StepOver { get; set; }
        public double CAngle { get; set; }
        public double BAngle { get; set; }
        public Point3d StartPosition { get; set; }

        public SurfaceOp()
        {
            OperationType = OperationType.Surface;
        }

        public SurfaceOp(SurfaceOp other)
        {
            OperationId = other.OperationId;
            Tool = other.Tool != null ? (ToolDefinition)other.Tool.Clone() : null!;
            OperationType = other.OperationType;
            // DuplicateBrep and DuplicateCurve give the clone its own geometry; a null surface or
            // boundary stays null.
            SourceSurface = other.SourceSurface?.DuplicateBrep();
            Boundary = other.Boundary?.DuplicateCurve();
            PocketStrategy = other.PocketStrategy;
            Spirals = new List<SpiralPass>();
            // Each pass is copied through SpiralPass's copy constructor, which also copies its
            // segments, so the whole nested list is separate from the source.
            foreach (var sp in other.Spirals) Spirals.Add(new SpiralPass(sp));
            StepOver = other.StepOver;
            CAngle = other.CAngle;
            BAngle = other.BAngle;
            StartPosition = other.StartPosition;
        }

        public override object Clone() => new SurfaceOp(this);
        public override string ToString() => $"SurfaceOp(Spirals={Spirals.Count}, B={BAngle:F1})";
    }

    /// <summary>
    /// A single point in a 5-axis toolpath.
    /// </summary>
    public class ToolpathPoint
    {
        public Point3d Position { get; set; }
        public double CAngle { get; set; }
        public double BAngle { get; set; }
        /// <summary>
        /// Nullable. The four-argument constructor leaves it null when no feed rate is passed.
        /// </summary>
        public double? FeedRate { get; set; }

        public ToolpathPoint() { }
        public ToolpathPoint(Point3d pos, double c, double b, double? feed = null)
        {
            Position = pos;
            CAngle = c;
            BAngle = b;
            FeedRate = feed;
        }
        public ToolpathPoint(ToolpathPoint other)
        {
            Position = other.Position;
            CAngle = other.CAngle;
            BAngle = other.BAngle;
            FeedRate = other.FeedRate;
        }
    }

    /// <summary>
    /// A single 5-axis toolpath pass (bit tilt tracking a surface).
    /// </summary>
    public class FiveAxisPass
    {
        public List<ToolpathPoint> Points { get; set; } = new List<ToolpathPoint>();
        /// <summary>
        /// Optional points before the main list. The copy constructor clones each one only when it
        /// is set.
        /// </summary>
        public ToolpathPoint? ApproachStart { get; set; }
        public ToolpathPoint? ApproachMid { get; set; }

        public FiveAxisPass() { }
        public FiveAxisPass(FiveAxisPass other)
        {
            Points = new List<ToolpathPoint>();
            foreach (var pt in other.Points) Points.Add(new ToolpathPoint(pt));
            ApproachStart = other.ApproachStart != null ? new ToolpathPoint(other.ApproachStart) : null;
            ApproachMid = other.ApproachMid != null ? new ToolpathPoint(other.ApproachMid) : null;
        }
    }

    /// <summary>
    /// A 5-axis machining operation with bit tilt along a surface.
    /// </summary>
    public class FiveAxisOp : FabOperation
    {
        public List<FiveAxisPass> Passes { get; set; } = new List<FiveAxisPass>();
        public double InitialC { get; set; }
        public double InitialB { get; set; }
        public Point3d StartPosition { get; set; }

        public FiveAxisOp()
        {
            OperationType = OperationType.FiveAxis;
        }

        /// <summary>
        /// Clones every pass, and through FiveAxisPass every point, so the clone's toolpath can be
        /// changed on its own.
        /// </summary>
        public FiveAxisOp(FiveAxisOp other)
        {
            OperationId = other.OperationId;
            Tool = other.Tool != null ? (ToolDefinition)other.Tool.Clone() : null!;
            OperationType = other.OperationType;
            Passes = new List<FiveAxisPass>();
            foreach (var p in other.Passes) Passes.Add(new FiveAxisPass(p));
            InitialC = other.InitialC;
            InitialB = other.InitialB;
            StartPosition = other.StartPosition;
        }

        public override object Clone() => new FiveAxisOp(this);
        public override string ToString() => $"FiveAxisOp(Passes={Passes.Count}, C0={InitialC:F2} B0={InitialB:F2})";
    }

    /// <summary>
    /// A top-level container for all fabrication operations in a workspace.
    /// </summary>
    public class FabOperationList : ICloneable
    {
        /// <summary>
        /// Starts as a default MaterialDef, so a new list has a material unless a caller sets it to
        /// null.
        /// </summary>
        public MaterialDef Material { get; set; } = new MaterialDef();
        public List<FabOperation> Operations { get; set; } = new List<FabOperation>();

        public FabOperationList() { }
        public FabOperationList(MaterialDef material) { Material = material; }

        public FabOperationList(FabOperationList other)
        {
            // A null material in the source becomes a new default MaterialDef in the copy rather
            // than null.
            Material = other.Material != null ? (MaterialDef)other.Material.Clone() : new MaterialDef();
            Operations = new List<FabOperation>();
            // Each operation is cloned through its virtual Clone. Every subclass in this file
            // returns its own type, so the cast keeps the concrete kind, such as DrillOp or SawOp.
            foreach (var op in other.Operations)
                Operations.Add((FabOperation)op.Clone());
        }

        /// <summary>
        /// Operations are appended in call order. Both tool-name methods read them in this order,
        /// so it decides the order of tool names that tie on type.
        /// </summary>
        public void Add(FabOperation op) => Operations.Add(op);

        /// <summary>
        /// Gets all unique tool names sorted by Biesse processing order.
        /// Tools are grouped: all saws first, then all drills, then the rest.
        /// </summary>
        public List<string> GetToolNames()
        {
            // Collects each tool's name once, in the order operations first use it, and skips
            // operations that have no tool.
            var names = new List<string>();
            foreach (var op in Operations)
            {
                if (op.Tool != null)
                {
                    string name = op.Tool.GetBiesseToolName();
                    if (!names.Contains(name)) names.Add(name);
                }
            }
            // Example: route with tool A, saw with B, drill with A, drill with C gives [A, B, C]
            // here. Sorting then gives [B, C, A], because A's first use is a route.
            return SortToolNames(names);
        }

        /// <summary>
        /// Sorts tool names in Biesse processing order:
        /// 1. Saws first (all saw operations grouped together)
        /// 2. Drills second (all drill operations grouped together)
        /// 3. All other operations third
        /// Within each group, original tool order from GetToolNames() is preserved.
        /// </summary>
        private List<string> SortToolNames(List<string> names)
        {
            // Build a map of the first operation type each tool name appears in
            var toolOps = new Dictionary<string, OperationType>();
            // Walks the operations in the same order as GetToolNames. A tool's group is therefore
            // set by the first operation that uses it, even when later operations use it for
            // another kind of work.
            foreach (var op in Operations)
            {
                if (op.Tool != null)
                {
                    string name = op.Tool.GetBiesseToolName();
                    if (!toolOps.ContainsKey(name))
                        toolOps[name] = op.OperationType;
                }
            }

            // Sort: Saw=0, Drill=1, Other=2, Unknown=3
            return names.OrderBy(n =>
            {
                // OrderBy is a stable sort, so names with the same rank keep the first-use order
                // that GetToolNames produced.
                if (toolOps.TryGetValue(n, out var opType))
                {
                    switch (opType)
                    {
                        case OperationType.Saw: return 0;
                        case OperationType.Drill: return 1;
                        default: return 2;
                    }
                }
                return 3;
            }).ToList();
        }

        /// <summary>
        /// Goes through the copy constructor, giving a new material and a cloned copy of every
        /// operation.
        /// </summary>
        public object Clone() => new FabOperationList(this);
        public override string ToString() => $"FabOperationList({Operations.Count} ops, {Material})";
    }
}
