/*
 * Checks how UDP state-variable strings become channel values, either sent over the state-data or
 * sounder port through SendStateData or passed straight to one system channel's
 * OnUDPStateVariableChanged through Handler. Values are then read back from the shared Manager.
 * UDP tests wait for the last variable they sent to show on a channel before asserting the others.
 * Since Manager is shared by all tests, a test that adds satellites invalidates them again before
 * it ends.
 */
using System;
using System.Globalization;
using System.Linq;
using Torrimex.Obdatra.ChannelManager.Channel;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.UDPChannelDataListener;
using Xunit;
using static Torrimex.Obdatra.ChannelManager.Tests.Helpers;

namespace Torrimex.Obdatra.ChannelManager.Tests
{
    public class UdpInputTests
    {
        [Fact]
        public void Nmea0183StateDataReachesTheChannels()
        {
            // Sounder data outranks the state-data port, so the sounder variables are first
            // emptied, waiting until the sounder water temperature is unavailable.
            SendStateData(SounderDataPort, () => !Manager.GetSystemChannelByID("Temperature.Water-Sounder").IsAvailable,
                "DepthBelowTransducer=", "WaterSpeed=", "WaterTemperature=");
            // UTC=86400 is one day of seconds past the epoch, so it reads as 1970-01-02.
            SendStateData(StateDataPort, "DepthBelowTransducer=12.5", "Latitude=51.5", "Longitude=-1.25", "UTC=86400",
                "Satellite=id:5,used:1,elev:30,azimuth:120,snr:40", "WaterTemperature=14", "WaterSpeed=3", "TrueWindSpeed=7.5");

            // TrueWindSpeed is the last variable sent, so once it shows the earlier ones are in
            // too.
            WaitFor(() => 7.5.Equals(Value("Wind.True.Speed")));
            Assert.Equal(12.5, Value("Depth+Transducer"));
            // The water depth channel reads 13.0 from a transducer depth of 12.5.
            Assert.Equal(13.0, Value("Depth+Water"));
            Assert.Equal(new Position { Lat = 51.5, Lon = -1.25 }, Value("Vessel.Pos"));
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), Manager.GetSystemChannelByID("Nav.UTC-NMEA0183").CurrentValue);
            SatelliteInfo satellite = Assert.Single((SatelliteInfo[])Value("GPS.Satellites"));
            // Arguments follow id, snr, used as "In Use", azimuth and elevation from the record
            // sent above.
            Assert.Equal(new SatelliteInfo(5, 40, "In Use", 120, 30, true), satellite);
            Assert.Equal(14.5, Value("Temperature.Water"));
            Assert.Equal(3.0, Value("Vessel.Speed.Water"));
        }

        [Fact]
        public void SatelliteRecordsAreReadWholeAndInvalidOnesLeaveThePublishedList()
        {
            UDPStateDataEventHandler satellites = Handler("GPS.Satellites-NMEA0183");
            // One value holds two records, each starting at its id. The second lacks used, elev
            // and azimuth, so it lists as "Spare" with -1 for both angles.
            satellites(this, new UDPStateVariableData("Satellite", "id:8,used:1,elev:30,azimuth:120,snr:40,id:9,snr:20", UDPStateVariableState.VALID));
            SatelliteInfo[] published = (SatelliteInfo[])Manager.GetSystemChannelByID("GPS.Satellites-NMEA0183").CurrentValue;
            Assert.Contains(new SatelliteInfo(8, 40, "In Use", 120, 30, true), published);
            Assert.Contains(new SatelliteInfo(9, 20, "Spare", -1, -1, true), published);
            // Invalidating a record by its id removes it, leaving no satellites to later tests.
            satellites(this, new UDPStateVariableData("Satellite", "id:8", UDPStateVariableState.INVALID));
            satellites(this, new UDPStateVariableData("Satellite", "id:9", UDPStateVariableState.INVALID));

            // Satellite 6 is added and then invalidated while 7 stays, so only 6 may leave the
            // list.
            satellites(this, new UDPStateVariableData("Satellite", "id:6", UDPStateVariableState.VALID));
            satellites(this, new UDPStateVariableData("Satellite", "id:7", UDPStateVariableState.VALID));
            satellites(this, new UDPStateVariableData("Satellite", "id:6", UDPStateVariableState.INVALID));

            int[] listed = ((SatelliteInfo[])Manager.GetSystemChannelByID("GPS.Satellites-NMEA0183").CurrentValue).Select(satellite => satellite.SatNumber).ToArray();
            Assert.Contains(7, listed);
            Assert.DoesNotContain(6, listed);
            // Removes the last satellite this test added.
            satellites(this, new UDPStateVariableData("Satellite", "id:7", UDPStateVariableState.INVALID));
        }

        [Fact]
        public void StateDataNumbersReadTheSameInACommaCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as decimal separator, so the asserts show the dot-separated
            // values are parsed the same regardless.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                UDPStateDataEventHandler position = Handler("Vessel.Pos-NMEA0183");
                position(this, new UDPStateVariableData("Latitude", "51.5", UDPStateVariableState.VALID));
                position(this, new UDPStateVariableData("Longitude", "-1.25", UDPStateVariableState.VALID));
                Handler("Wind.Apparent.Speed-NMEA0183")(this, new UDPStateVariableData("ApparentWindSpeed", "6.5", UDPStateVariableState.VALID));

                Assert.Equal(new Position { Lat = 51.5, Lon = -1.25 }, Manager.GetSystemChannelByID("Vessel.Pos-NMEA0183").CurrentValue);
                Assert.Equal(6.5, Manager.GetSystemChannelByID("Wind.Apparent.Speed-NMEA0183").CurrentValue);
            }
            finally
            {
                // Restored in finally so a failed assert cannot leave the comma culture on other
                // tests.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void UtcSecondsBeyondTheCalendarAreIgnored()
        {
            UDPStateDataEventHandler utc = Handler("Nav.UTC-NMEA0183");
            utc(this, new UDPStateVariableData("UTC", "86400", UDPStateVariableState.VALID));
            // About 3e11 seconds is some 9,500 years, outside the years DateTime holds in both
            // directions, so both values leave the one-day value unchanged.
            utc(this, new UDPStateVariableData("UTC", "300000000000", UDPStateVariableState.VALID));
            utc(this, new UDPStateVariableData("UTC", "-300000000000", UDPStateVariableState.VALID));

            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), Manager.GetSystemChannelByID("Nav.UTC-NMEA0183").CurrentValue);
        }

        [Fact]
        public void SounderDataIsScaledAndComesFirst()
        {
            // State-port depth 20 is set first, so that the sounder value below is seen to replace
            // it.
            SendStateData(StateDataPort, () => 20.0.Equals(Value("Depth+Transducer-NMEA0183")), "DepthBelowTransducer=20");
            // Sounder depth and speed are in hundredths: 1234 gives 12.34 and 250 gives 2.5.
            // Temperature 215 reads 22.0 on the user channel.
            SendStateData(SounderDataPort, "DepthBelowTransducer=1234", "WaterSpeed=250", "WaterTemperature=215");

            WaitFor(() => 22.0.Equals(Value("Temperature.Water")));
            Assert.Equal(12.34, Value("Depth+Transducer"));
            Assert.Equal(2.5, Value("Vessel.Speed.Water"));
        }

        [Fact]
        public void EmptyValueMakesTheChannelUnavailableAndUnknownNamesChangeNothing()
        {
            SendStateData(StateDataPort, "TrueWindSpeed=5");
            WaitFor(() => 5.0.Equals(Value("Wind.True.Speed")));

            // The unknown name is ignored and the empty TrueWindSpeed makes that channel
            // unavailable, while ApparentWindSpeed is waited on last.
            SendStateData(StateDataPort, "NoSuchVariable=9", "TrueWindSpeed=", "ApparentWindSpeed=6");

            WaitFor(() => 6.0.Equals(Value("Wind.Apparent.Speed")));
            Assert.False(Manager.GetUserChannelByID("Wind.True.Speed").IsAvailable);
        }

        [Fact]
        public void HeadingPriorityDropsTheOtherHeading()
        {
            // True heading is sent before magnetic; the true heading still holds and the magnetic
            // one ends unavailable. TrueWindSpeed only marks that the sends have been handled.
            SendStateData(StateDataPort, "Heading=100");
            SendStateData(StateDataPort, "HeadingMagnetic=97");
            SendStateData(StateDataPort, "TrueWindSpeed=8");

            WaitFor(() => 8.0.Equals(Value("Wind.True.Speed")));
            Assert.Equal(100.0, Value("Vessel.Heading.Compass+True"));
            Assert.False(Manager.GetSystemChannelByID("Vessel.Heading.Compass+Mag-NMEA0183").IsAvailable);
        }

        /// <summary>
        /// The state data handler of a system channel, bound by name as the UDP listener binds it
        /// </summary>
        private static UDPStateDataEventHandler Handler(string channelID)
        {
            // Binds the channel instance's method by name. Delegate.CreateDelegate throws if no
            // method of that name matches the delegate signature.
            return (UDPStateDataEventHandler)Delegate.CreateDelegate(typeof(UDPStateDataEventHandler), Manager.GetSystemChannelByID(channelID), "OnUDPStateVariableChanged");
        }
    }
}
