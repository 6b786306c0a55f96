/*
 * Checks how channel values turn into text and where constants come from. Constants are read from
 * the settings and can be updated through the manager. The test restores them because other tests
 * rely on the draft of 1.5 and the variation of 3.5. GPS quality texts depend on both the fix
 * quality and the GSA fix mode, which arrive through the state-data port and are applied
 * asynchronously, so the test waits for them. The format tests call NauticalFormatProvider with
 * strings of the form "ns.Type", an optional ".-u" that drops the unit, and a bracketed number
 * pattern.
 */
using System;
using System.Collections;
using System.Globalization;
using Torrimex.Obdatra.ChannelManager.Channel;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Obdatra.SimNetInterface;
using Xunit;
using static Torrimex.Obdatra.ChannelManager.Tests.Helpers;

namespace Torrimex.Obdatra.ChannelManager.Tests
{
    public class TextTests
    {
        [Fact]
        public void ConstantsComeFromTheSettingsAndCanBeUpdated()
        {
            Assert.Equal(1.5, Manager.GetSystemChannelByID("Const.Draft").CurrentValue);
            Assert.Equal(0.5, Manager.GetSystemChannelByID("Const.TransducerOffset").CurrentValue);
            Assert.Equal(3.5, Manager.GetSystemChannelByID("Mag.Variation+Manual").CurrentValue);
            // The time-zone constant is the negated local offset from UTC, in hours.
            Assert.Equal(-TimeZoneInfo.Local.GetUtcOffset(DateTime.Today).TotalHours, Manager.GetSystemChannelByID("Const.TimeZone").CurrentValue);

            Manager.HandleConstantChannelUpdate("Const.Draft", 2.5);
            Manager.HandleMagneticVariationChannelUpdate(-3.5);
            Assert.Equal(2.5, Value("Const.Draft"));
            Assert.Equal(-3.5, Value("Mag.Variation+Manual"));
            // Only constants can be set this way; an input channel throws.
            Assert.Throws<ChannelManagerException>(() => Manager.HandleConstantChannelUpdate("Depth+Transducer-NMEA0183", 2.0));

            // Restores the settings' values for the tests that follow.
            Manager.HandleConstantChannelUpdate("Const.Draft", 1.5);
            Manager.HandleMagneticVariationChannelUpdate(3.5);
        }

        [Fact]
        public void ChannelTextsShowUnitsAndCodes()
        {
            SetSimVar(SimNetVariables.varDepth, 12.34);
            SetSimVar(SimNetVariables.varSog, 10);
            SetSimVar(SimNetVariables.varLat, 51.5);
            SetSimVar(SimNetVariables.varLong, -1.25);
            Assert.Equal("12.3\nm", Text("Depth+Transducer-NMEA2000"));
            // The channel itself formats with a numeric format string, giving the bare value
            // without the one-decimal rounding or the unit of its text.
            Assert.Equal("12.340", string.Format(CultureInfo.InvariantCulture, "{0:F3}", Manager.GetUserChannelByID("Depth+Transducer-NMEA2000")));
            Assert.Equal("10.0\nkn", Text("Vessel.Speed.Ground-NMEA2000"));
            Assert.Equal("51°30.000'N\n001°15.000'W", Text("Vessel.Pos-NMEA2000"));

            // With GSA fix mode 2, fix quality 3 shows as "Automatic 2D".
            SendStateData(StateDataPort, "GsaFixMode=2");
            string[] expected = { "Acquiring", "GPS Fix", "Automatic 2D", "DGPS Fix" };
            for (int code = 1; code <= 4; code++)
            {
                SendStateData(StateDataPort, "FixQuality=" + code);
                // The datagram is applied on another thread, so the test waits until the channel
                // holds the new code.
                WaitFor(() => ((double)code).Equals(Value("Nav.GPS.Quality")));
                Assert.Equal(expected[code - 1], Text("Nav.GPS.Quality"));
            }
            // The empty FixQuality clears the NMEA0183 quality in the same datagram that sets mode
            // 3; waiting until it is unavailable means the mode has been taken.
            SendStateData(StateDataPort, () => !Manager.GetUserChannelByID("Nav.GPS.Quality-NMEA0183").IsAvailable, "GsaFixMode=3", "FixQuality=");
            SendStateData(StateDataPort, "FixQuality=3");
            WaitFor(() => Text("Nav.GPS.Quality") == "Automatic 3D");
            // Clearing the NMEA0183 quality again leaves the bus value as the source.
            SendStateData(StateDataPort, () => !Manager.GetUserChannelByID("Nav.GPS.Quality-NMEA0183").IsAvailable, "FixQuality=");
            SetSimVar(SimNetVariables.varGnssFixQuality, 2);
            Assert.Equal("DGPS Fix", Text("Nav.GPS.Quality"));
            SetSimVar(SimNetVariables.varGnssFixQuality, 8);
            Assert.Equal("Simulator", Text("Nav.GPS.Quality"));
            SimNetVariables.varGnssFixQuality.Valid = false;

            Assert.Equal("3.5°E", Text("Mag.Variation"));
            Manager.HandleMagneticVariationChannelUpdate(-3.5);
            // Variation shows its size with E for positive and W for negative.
            Assert.Equal("3.5°W", Text("Mag.Variation"));
            Manager.HandleMagneticVariationChannelUpdate(3.5);

            Manager.HandleCalculatedChannelUpdate("Nav.Waypoint.Next.XTE", 9260.0);
            // Cross-track error shows in nautical miles: 9260 m is 5.00, L for positive and R for
            // negative; 2 m rounds to 0.00 with a blank in place of the side.
            Assert.Equal("5.00L", Text("Nav.Waypoint.Next.XTE"));
            Manager.HandleCalculatedChannelUpdate("Nav.Waypoint.Next.XTE", -9260.0);
            Assert.Equal("5.00R", Text("Nav.Waypoint.Next.XTE"));
            Manager.HandleCalculatedChannelUpdate("Nav.Waypoint.Next.XTE", 2.0);
            Assert.Equal("0.00 ", Text("Nav.Waypoint.Next.XTE"));

            Manager.HandleCalculatedChannelUpdate("Nav.Waypoint.Lat", "51.123456");
            // Latitude text keeps five decimals: 51.123456 rounds to 51.12346.
            Assert.Equal("51.12346", Text("Nav.Waypoint.Lat"));
        }

        [Fact]
        public void GpsQualityOfAnotherFixSourceShowsNoValue()
        {
            OtherFixSourceQuality quality = new OtherFixSourceQuality(Manager.GetUserChannelByID("Nav.GPS.Quality-NMEA2000"));
            SetSimVar(SimNetVariables.varGnssFixQuality, 1);

            // The quality text is NullText when the fix source is not GPS.
            Assert.Equal(ChannelBase.NullText, quality.TextValue);
            SimNetVariables.varGnssFixQuality.Valid = false;
        }

        [Fact]
        public void FormatStringsSetUnitAndNumberFormat()
        {
            NauticalFormatProvider format = NauticalFormatProvider.Instance;
            IFormatProvider invariant = CultureInfo.InvariantCulture;

            Assert.Equal("12.3\nm", format.Format("ns.Depth", 12.34, invariant));
            Assert.Equal("12.3", format.Format("ns.depth.-u", 12.34, invariant));
            Assert.Equal("12.340\nm", format.Format("ns.Depth.[0.000]", 12.34, invariant));
            // 1852 m is one nautical mile; inside string.Format, the same format string follows
            // the colon.
            Assert.Equal("1.00", string.Format(format, "{0:ns.DistanceLarge.-u[0.00]}", 1852.0));
            Assert.Equal("21.5\n°C", format.Format("ns.Temperature", 21.5, invariant));
            // Bearings pad to three digits and carry the T mark.
            Assert.Equal("045\n°T", format.Format("ns.Bearing", 45.0, invariant));
            Assert.Equal("00°30.000'S", format.Format("ns.Latitude", -0.5, invariant));
            // 51.9999999 gives 59.999994 minutes, which round to 60.000 and carry into the
            // degrees.
            Assert.Equal("52°00.000'N", format.Format("ns.Latitude", 51.9999999, invariant));
            Assert.Equal("12:30:05", format.Format("ns.UTC", new DateTime(2026, 1, 1, 12, 30, 5), invariant));
            Assert.Equal("Geneva", format.Format("ns.String", "Geneva", invariant));
            // An unknown type has no unit info, and Speed's NCS unit string is m/s.
            Assert.Null(format.GetUnitInfo("NoSuchType"));
            Assert.Equal("m/s", format.GetUnitInfo("Speed").MeasurmentInvariantNCSUnitString);
        }

        private class OtherFixSourceQuality : GPSQualityChannelFacade
        {
            internal OtherFixSourceQuality(IChannel source)
                : base(source, new Hashtable())
            {
                // The protected source field is set after the base constructor, making this facade
                // report a non-GPS source.
                _FixQualitySource = FixQualitySource.Loran;
            }
        }
    }
}
