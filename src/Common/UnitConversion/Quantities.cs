using System;

namespace Torrimex.Obdatra.Common.UnitConversion
{
    /// <summary>
    /// A speed, held in metres per second
    /// </summary>
    public struct Speed
    {
        private readonly double _MetersPerSecond;

        private Speed(double metersPerSecond)
        {
            _MetersPerSecond = metersPerSecond;
        }

        public static Speed Knots(double knots)
        {
            // 1 kn = 1852 / 3600 ≈ 0.5144 m/s.
            return new Speed(knots * Distance.MetersPerNauticalMile / 3600.0);
        }

        public double InMetersPerSecond { get { return _MetersPerSecond; } }
    }

    /// <summary>
    /// An angle, held in degrees
    /// </summary>
    public struct Angle
    {
        private readonly double _Degrees;

        private Angle(double degrees)
        {
            _Degrees = degrees;
        }

        public static Angle Degrees(double degrees)
        {
            return new Angle(degrees);
        }

        public double InDeg { get { return _Degrees; } }
    }

    /// <summary>
    /// A distance, held in metres
    /// </summary>
    public struct Distance
    {
        /// <summary>
        /// Metres in one international nautical mile.
        /// </summary>
        public const double MetersPerNauticalMile = 1852.0;

        private readonly double _Meters;

        private Distance(double meters)
        {
            _Meters = meters;
        }

        public static Distance Meters(double meters)
        {
            return new Distance(meters);
        }

        public double InMeters { get { return _Meters; } }
    }
}

namespace Torrimex.Obdatra.Common.UnitConversion.Constants
{
    /// <summary>
    /// Conversion constants
    /// </summary>
    public static class Conversion
    {
        /// <summary>
        /// The time UTC seconds count from
        /// </summary>
        public static readonly DateTime UTCTimeDatum = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
