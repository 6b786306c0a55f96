/*
 * Names, as string constants, the user channels whose source follows the bearing mode or the
 * variation source, and the channel IDs they can be sourced from. Each source ID is its user
 * channel's ID plus a suffix: "+Mag" or "+True" for the bearing mode, optionally followed by
 * "-NMEA0183" or "-NMEA2000". Because these are const, their values are copied into every assembly
 * that uses them, so a changed value takes effect there only after that assembly is rebuilt.
 */
namespace Torrimex.Obdatra.ChannelManager.Channel
{
    /// <summary>
    /// IDs of the user channels whose source depends on the bearing mode or the variation source, and of their sources
    /// </summary>
    public static class ChannelNames
    {
        /// <summary>
        /// Its two sources follow, suffixed "+Manual" and "+Automatic", the same words as the
        /// members of VariationSource.
        /// </summary>
        public const string CalculatedMagneticVariation = "Mag.Variation";
        public const string MagneticVariationManual = "Mag.Variation+Manual";
        public const string MagneticVariationAutomatic = "Mag.Variation+Automatic";

        /// <summary>
        /// The user channel IDs; for example "Vessel.Heading.Compass" has sources such as
        /// "Vessel.Heading.Compass+Mag-NMEA2000".
        /// </summary>
        public const string CompassHeadingFixed = "Vessel.Heading.Compass";
        public const string CompassHeadingGround = "Vessel.Heading.Ground";
        public const string WindDirection = "Wind.True.Direction";
        public const string DestinationBearingTo = "Nav.Dest.Bearing";
        public const string BearingToWaypoint = "Nav.Dest.WP.Bearing";
        public const string BearingBetweenWaypoints = "Nav.Dest";
        /// <summary>
        /// Its sources are TackToSteerMag and TackToSteerTru, whose values carry "Nav.HTD" as their
        /// prefix.
        /// </summary>
        public const string TACKTOSTEER = "Nav.HTD";

        public const string CompassHeadingFixedMag = "Vessel.Heading.Compass+Mag";
        public const string CompassHeadingFixedTru = "Vessel.Heading.Compass+True";
        public const string CompassHeadingFixedMag0183 = "Vessel.Heading.Compass+Mag-NMEA0183";
        public const string CompassHeadingFixedTru0183 = "Vessel.Heading.Compass+True-NMEA0183";
        public const string CompassHeadingFixedMag2000 = "Vessel.Heading.Compass+Mag-NMEA2000";
        public const string CompassHeadingFixedTru2000 = "Vessel.Heading.Compass+True-NMEA2000";
        /// <summary>
        /// The calculated sources insert ".Calc" before the suffix and have no protocol suffix.
        /// </summary>
        public const string CompassHeadingCalcMag = "Vessel.Heading.Compass.Calc+Mag";
        public const string CompassHeadingCalcTru = "Vessel.Heading.Compass.Calc+True";

        public const string CompassHeadingGroundMag = "Vessel.Heading.Ground+Mag";
        public const string CompassHeadingGroundTru = "Vessel.Heading.Ground+True";
        public const string CompassHeadingGroundMag0183 = "Vessel.Heading.Ground+Mag-NMEA0183";
        public const string CompassHeadingGroundTru0183 = "Vessel.Heading.Ground+True-NMEA0183";
        public const string CompassHeadingGroundMag2000 = "Vessel.Heading.Ground+Mag-NMEA2000";
        public const string CompassHeadingGroundTru2000 = "Vessel.Heading.Ground+True-NMEA2000";
        public const string CompassHeadingCalcGroundMag = "Vessel.Heading.Ground.Calc+Mag";

        public const string WindDirectionMag = "Wind.True.Direction+Mag";
        public const string WindDirectionTru = "Wind.True.Direction+True";
        public const string WindDirectionMag2000 = "Wind.True.Direction+Mag-NMEA2000";
        public const string WindDirectionTru2000 = "Wind.True.Direction+True-NMEA2000";

        public const string DestinationBearingToMag = "Nav.Dest.Bearing+Mag";
        public const string DestinationBearingToTru = "Nav.Dest.Bearing+True";
        public const string DestinationTackToSteerMag = "Nav.Dest.DirectionToSteer+Mag";
        public const string DestinationTackToSteerTru = "Nav.Dest.DirectionToSteer+True";
        /// <summary>
        /// Sources of BearingToWaypoint, whose value "Nav.Dest.WP.Bearing" they extend.
        /// </summary>
        public const string BearingWaypointToWaypointMag = "Nav.Dest.WP.Bearing+Mag";
        public const string BearingWaypointToWaypointTru = "Nav.Dest.WP.Bearing+True";
        /// <summary>
        /// Sources of BearingBetweenWaypoints ("Nav.Dest"), paired with it by value, not by name.
        /// </summary>
        public const string DestinationMag = "Nav.Dest+Mag";
        public const string DestinationTru = "Nav.Dest+True";
        public const string TackToSteerMag = "Nav.HTD+Mag";
        public const string TackToSteerTru = "Nav.HTD+True";
    }
}
