/*
 * Checks that NMEA 2000 bus variables reach the channels built on them, both directly and through
 * calculated channels. Each test sets SimNetVariables as the bus would, valid then value, and
 * reads the resulting channel values or texts at once. Other sources could also supply some
 * values, such as the sounder or NMEA0183 depth and heading. Those are first cleared through the
 * state-data ports, so user channels use the bus. The last test builds an arithmetic calculation
 * tree from constant channels without the manager.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Torrimex.Obdatra.ChannelManager.Channel;
using Torrimex.Obdatra.ChannelManager.Channel.ArithmeticCalculation;
using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Obdatra.Nmea2000;
using Torrimex.Obdatra.SimNetInterface;
using Xunit;
using static Torrimex.Obdatra.ChannelManager.Tests.Helpers;

namespace Torrimex.Obdatra.ChannelManager.Tests
{
    public class Nmea2000Tests
    {
        [Fact]
        public void BusVariablesReachTheChannels()
        {
            SetSimVar(SimNetVariables.varDepth, 8.5);
            SetSimVar(SimNetVariables.varSog, 10);
            SetSimVar(SimNetVariables.varLat, 51.5);
            SetSimVar(SimNetVariables.varLong, -1.25);
            SetSimVar(SimNetVariables.varUtcDate, 1);
            SetSimVar(SimNetVariables.varUtcTime, 3600);
            SetSimVar(SimNetVariables.varMagVar, 2);
            SetSimVar(SimNetVariables.varHeading, 100);
            SetSimVar(SimNetVariables.varCog, 50);
            SetSimVar(SimNetVariables.varMeasRate, 1.5);
            // Satellites carry an array; the channel text is its element count, "3" here.
            SimNetVariables.varSatellites.Valid = true;
            SimNetVariables.varSatellites.Value = new object[] { 4, 9, 17 };
            SimNetVariables.varUtcTime.Valid = true; // validity events rebuild the combined values too
            SimNetVariables.varLong.Valid = true;
            // The lookup hands back the same variable object the depth channel listens to.
            Assert.Same(SimNetVariables.varDepth, Nmea2000InputChannel.GetSimVarNum(5, false)); // a live channel's variable

            Assert.Equal(8.5, Value("Depth+Transducer-NMEA2000"));
            Assert.Equal(Speed.Knots(10).InMetersPerSecond, Value("Vessel.Speed.Ground-NMEA2000"));
            Assert.Equal(new Position { Lat = 51.5, Lon = -1.25 }, Value("Vessel.Pos-NMEA2000"));
            // Date and time combine as days since 1970-01-01 plus seconds of the day: 1 and 3600
            // give 2 January 1970, 01:00 UTC, and the local time channel shows the same instant
            // here.
            Assert.Equal(new DateTime(1970, 1, 2, 1, 0, 0, DateTimeKind.Utc), Value("Nav.UTC-NMEA2000"));
            Assert.Equal(new DateTime(1970, 1, 2, 1, 0, 0, DateTimeKind.Utc), Value("Nav.LocalTime-NMEA2000"));
            Assert.Equal(100.0, Value("Vessel.Heading.Compass+True-NMEA2000"));
            // Magnetic heading is true heading minus variation: 100 - 2 = 98; course 50 likewise
            // gives 48.
            Assert.Equal(98.0, Value("Vessel.Heading.Compass+Mag-NMEA2000"));
            Assert.Equal(50.0, Value("Vessel.Heading.Ground+True-NMEA2000"));
            Assert.Equal(48.0, Value("Vessel.Heading.Ground+Mag-NMEA2000"));
            Assert.Equal(2.0, Value("Mag.Variation+Automatic-NMEA2000"));
            Assert.Equal("3", Text("GPS.Satellites-NMEA2000"));
            // A rate of 1.5 shows with two digits before and after the point, then the unit.
            Assert.Equal("01.50\nDeg/sec", Text("Vessel.RateOfTurn"));

            SimNetVariables.varDepth.Valid = false;
            SimNetVariables.varSatellites.Valid = false;
            // Value returns null for an unavailable channel, so clearing validity is enough.
            Assert.Null(Value("Depth+Transducer-NMEA2000"));
            Assert.Null(Value("GPS.Satellites-NMEA2000"));
        }

        [Fact]
        public void MagneticBearingsUseTheCalculatedVariationWhenTheBusHasNone()
        {
            // With the bus variation invalid, the listener's calculated variation of 4 is used:
            // 100 - 4 = 96, and the automatic variation channel shows 4.
            Nmea2000ChannelDataListener.Instance.CalculatedMagVar = 4;
            SetSimVar(SimNetVariables.varHeading, 100);
            SimNetVariables.varMagVar.Valid = false;

            Assert.Equal(96.0, Value("Vessel.Heading.Compass+Mag-NMEA2000"));
            Assert.Equal(4.0, Value("Mag.Variation+Automatic-NMEA2000"));

            // With neither variation, the magnetic heading equals the true heading, 101.
            Nmea2000ChannelDataListener.Instance.CalculatedMagVar = null;
            SimNetVariables.varHeading.Value = 101;
            Assert.Equal(101.0, Value("Vessel.Heading.Compass+Mag-NMEA2000"));
        }

        [Fact]
        public void EveryInstanceChannelFollowsItsOwnInstance()
        {
            string snapshot = Manager.GetSnapshot(new Regex(@"^(Engine|Battery|Tank|Transmission|Rudder)\."));
            // The snapshot has one "System: " line per system channel matched by the pattern, so
            // the total fixes how many instance channels these groups have.
            Assert.Equal(4 * 13 + 2 * 3 + 2 * 6 + 4 * 3 + 4 * 3, snapshot.Split('\n').Count(line => line.StartsWith("System: ")));

            // Each instance has its own bus variable, found by channel name, and the user channel
            // of that instance follows only it.
            SetSimVar(SimNetChannelMapper.Instance.GetSimVarNumMultyInstance("Engine.Speed1-NMEA2000"), 1800);
            SetSimVar(SimNetChannelMapper.Instance.GetSimVarNumMultyInstance("Engine.Speed2-NMEA2000"), 2400);
            SetSimVar(SimNetChannelMapper.Instance.GetSimVarNumMultyInstance("Transmission.Gear1-NMEA2000"), 2);
            SetSimVar(SimNetChannelMapper.Instance.GetSimVarNumMultyInstance("Rudder.DirectionOrder0-NMEA2000"), 2);

            Assert.Equal(1800.0, Value("Engine.Speed1"));
            Assert.Equal("2400\nrpm", Text("Engine.Speed2"));
            // Coded values show as words: gear 2 as "Reverse", rudder direction 2 as "Move To
            // Port".
            Assert.Equal("Reverse", Text("Transmission.Gear1"));
            Assert.Equal("Move To Port", Text("Rudder.DirectionOrder0"));
        }

        [Fact]
        public void CalculatedChannelsFollowAllTheirInputs()
        {
            SendStateData(SounderDataPort, () => !Manager.GetSystemChannelByID("Depth+Transducer-Sounder").IsAvailable, "DepthBelowTransducer=");
            SendStateData(StateDataPort, () => !Manager.GetSystemChannelByID("Vessel.Heading.Compass+Mag-NMEA0183").IsAvailable,
                "DepthBelowTransducer=", "Heading=", "HeadingMagnetic=");
            // Without a bus variation, the manual variation of 3.5 from the settings is used.
            SimNetVariables.varMagVar.Valid = false;

            SetSimVar(SimNetVariables.varDepth, 10);
            SetSimVar(SimNetVariables.varHeading, 358);
            SetSimVar(SimNetVariables.varTruWindAng, 35);
            // With the settings' transducer offset 0.5 and draft 1.5, depth 10 gives 10.5 below
            // the water and 9.0 below the keel.
            Assert.Equal(10.5, Value("Depth+Water"));
            Assert.Equal(9.0, Value("Depth+Keel"));
            // 358 + 3.5 = 361.5 wraps to 1.5; wind direction is heading plus wind angle, 358 + 35
            // = 393, which wraps to 33.
            Assert.Equal(1.5, Value("Vessel.Heading.Compass.Calc+True"));
            Assert.Equal(33.0, Value("Wind.True.Direction+True"));

            SimNetVariables.varHeading.Value = 2;
            // 2 - 3.5 = -1.5 wraps to 358.5.
            Assert.Equal(358.5, Value("Vessel.Heading.Compass.Calc+Mag"));

            SimNetVariables.varDepth.Valid = false;
            SimNetVariables.varHeading.Valid = false;
            // Losing an input makes the calculated channels unavailable.
            Assert.Null(Value("Depth+Keel"));
            Assert.Null(Value("Vessel.Heading.Compass.Calc+True"));
        }

        [Fact]
        public void CalculationCombinesChildResultsWithItsOwnOperator()
        {
            ConstantChannel[] inputs = new[] { "2", "3", "4", "5" }.Select(Constant).ToArray();
            ArithmeticCalculatedChannel sumOfProducts = new ArithmeticCalculatedChannel("Test.SumOfProducts", "Test", "Scalar",
                new Calculation(OperatorType.Addition,
                    new Calculation(OperatorType.Multiplication, inputs[0], inputs[1]),
                    new Calculation(OperatorType.Multiplication, inputs[2], inputs[3])));

            // (2 × 3) + (4 × 5) = 26; once the first input becomes 3, the result is 9 + 20 = 29,
            // so the tree is recomputed from its inputs.
            Assert.Equal(2.0 * 3 + 4 * 5, sumOfProducts.CurrentValue);
            inputs[0].SetCurrentValue("3");
            Assert.Equal(3.0 * 3 + 4 * 5, sumOfProducts.CurrentValue);
        }

        private static ConstantChannel Constant(string value)
        {
            // The value goes into the ID, so each constant gets its own.
            ConstantChannel channel = new ConstantChannel("Test." + value, "Test", "Scalar");
            channel.SetCurrentValue(value);
            return channel;
        }
    }
}
