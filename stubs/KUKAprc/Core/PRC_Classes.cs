// Stand-in for KUKA|prc (a robot-programming plug-in): the KUKAprcCore.PRC_Classes command data that
// the plug-in's GCodeToPRCComponent builds (a linear move and its command); each holds what it is
// given.
using KUKAprcCore.Geometry;

namespace KUKAprcCore.PRC_Classes
{
    public enum PRC_CommandType
    {
        LIN_PTPmove,
    }

    /// <summary>The robot's axis values for a move; made empty, they leave the axes to the robot.</summary>
    public class PRC_AxVals
    {
        public PRC_AxVals()
        {
        }
    }

    /// <summary>A Cartesian target in KUKA's form: position, A/B/C angles (degrees) and status.</summary>
    public class PRC_CartesianVals
    {
        public PRC_CartesianVals(double x, double y, double z, double a, double b, double c, int status)
        {
            X = x;
            Y = y;
            Z = z;
            A = a;
            B = b;
            C = c;
            Status = status;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double A { get; }
        public double B { get; }
        public double C { get; }
        public int Status { get; }
    }

    /// <summary>A linear (lin = true) or point-to-point move to a target plane, with its approximation.</summary>
    public class PRC_LINPTPmove
    {
        public PRC_LINPTPmove(bool lin, Plane pos, string cpmParam, double cpm, PRC_CartesianVals cartesian, PRC_AxVals ax)
        {
            Lin = lin;
            Pos = pos;
            CpmParam = cpmParam;
            Cpm = cpm;
            Cartesian = cartesian;
            Ax = ax;
        }

        public bool Lin { get; }
        public Plane Pos { get; }
        public string CpmParam { get; }
        public double Cpm { get; }
        public PRC_CartesianVals Cartesian { get; }
        public PRC_AxVals Ax { get; }
    }

    /// <summary>One robot command: its type, the command object and its name ID.</summary>
    public class PRC_CommandData
    {
        public PRC_CommandData(PRC_CommandType CommandType, object Command, double NameID)
        {
            this.CommandType = CommandType;
            this.Command = Command;
            this.NameID = NameID;
        }

        public PRC_CommandType CommandType { get; }
        public object Command { get; }
        public double NameID { get; }

        public override string ToString()
        {
            return CommandType.ToString();
        }
    }
}
