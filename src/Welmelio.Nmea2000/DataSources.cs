using System;

namespace Welmelio.Nmea2000
{
    /// <summary>
    /// The kinds of data a device supplies; a device supplying several has several flags set.
    /// </summary>
    [Flags]
    public enum DataSources
    {
        Compass = 1 << 0,
        CompassSyncedWind = 1 << 1,
        Position = 1 << 2,
        WindApparent = 1 << 3,
        WindCalculated = 1 << 4,
        WaterSpeed = 1 << 5,
        Temperature = 1 << 6,
        DistanceLog = 1 << 7,
        Depth = 1 << 8,
        BspSteeringMode = 1 << 9,
        BspBowThrustMode = 1 << 10,
        Environment = 1 << 11,
        BspRudderFeedBackMode = 1 << 12,
        BspMotorGenEngGeneralMode = 1 << 13,
        BspMotorGenEngGeneralMonitorMode = 1 << 14,
        AisStaticDataMode = 1 << 15,
        BspSupplyCirctMode = 1 << 16,
        BspContProtectMode = 1 << 17
    }
}
