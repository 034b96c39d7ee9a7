/*
 * Holds a machine's settings, each with a default: an identifier, a version string, numeric file,
 * head and vacuum settings, and two safety feed rates. The copy constructor copies every property
 * and Clone returns a new instance built through it. All properties are strings or numbers, so a
 * copy shares no mutable state with its source.
 */
using System;

namespace lornenor.DataModels
{
    /// <summary>
    /// Machine profile for Biesse CNC, specifying PP version, axis configuration,
    /// and safety parameters.
    /// </summary>
    public class MachineProfile : ICloneable
    {
        public string MachineId { get; set; } = "biesse_rover";
        public string PpVersion { get; set; } = "PP(ROV MULTICENTRO) 3.0.7.624";
        public int NumFiles { get; set; } = 2;
        public int HeadConfig { get; set; } = 1;
        public int VacuumMode { get; set; } = 2;
        public double SafetyFeedXY { get; set; } = 100.0;
        public double SafetyFeedZ { get; set; } = 100.0;

        public MachineProfile() { }

        public MachineProfile(MachineProfile other)
        {
            MachineId = other.MachineId;
            PpVersion = other.PpVersion;
            NumFiles = other.NumFiles;
            HeadConfig = other.HeadConfig;
            VacuumMode = other.VacuumMode;
            SafetyFeedXY = other.SafetyFeedXY;
            SafetyFeedZ = other.SafetyFeedZ;
        }

        public object Clone() => new MachineProfile(this);

        public override string ToString() => $"MachineProfile({MachineId}, {PpVersion})";
    }
}
