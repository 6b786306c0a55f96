// Stand-in for the NMEA 2000 (SimNet) bus interface, a device: the named bus variables and the
// per-instance channel IDs ("<Family>.<Quantity><i>", plus "-NMEA2000" for the system channel).
namespace Torrimex.Obdatra.SimNetInterface
{
    /// <summary>
    /// The variables of the bus
    /// </summary>
    public static class SimNetVariables
    {
        public const byte NumberOfSupportedEngines = 4;
        public const byte NumberOfSupportedBatteries = 2;
        public const byte NumberOfSupportedTanks = 2;

        public static readonly SimVarNum varWindDir = new SimVarNum("WindDir");
        public static readonly SimVarNum varWcv = new SimVarNum("Wcv");
        public static readonly SimVarNum varBpw = new SimVarNum("Bpw");
        public static readonly SimVarNum varAltitude = new SimVarNum("Altitude");
        public static readonly SimVarNum varMeasRate = new SimVarNum("MeasRate");
        public static readonly SimVarNum varDepth = new SimVarNum("Depth");
        public static readonly SimVarNum varSpeedWat = new SimVarNum("SpeedWat");
        public static readonly SimVarNum varLat = new SimVarNum("Lat");
        public static readonly SimVarNum varLong = new SimVarNum("Long");
        public static readonly SimVarNum varCog = new SimVarNum("Cog");
        public static readonly SimVarNum varSog = new SimVarNum("Sog");
        public static readonly SimVarNum varSeaTemp = new SimVarNum("SeaTemp");
        public static readonly SimVarNum varMagVar = new SimVarNum("MagVar");
        public static readonly SimVarNum varHeading = new SimVarNum("Heading");
        public static readonly SimVarNum varUtcTime = new SimVarNum("UtcTime");
        public static readonly SimVarNum varUtcDate = new SimVarNum("UtcDate");
        public static readonly SimVarNum varTruWindSpeed = new SimVarNum("TruWindSpeed");
        public static readonly SimVarNum varAppWindSpeed = new SimVarNum("AppWindSpeed");
        public static readonly SimVarNum varAppWindAng = new SimVarNum("AppWindAng");
        public static readonly SimVarNum varTruWindAng = new SimVarNum("TruWindAng");
        public static readonly SimVarNum varTripLog = new SimVarNum("TripLog");
        public static readonly SimVarNum varGeoidalSeparation = new SimVarNum("GeoidalSeparation");
        public static readonly SimVarNum varNumSatellites = new SimVarNum("NumSatellites");
        public static readonly SimVarNum varGnssFixQuality = new SimVarNum("GnssFixQuality");
        public static readonly SimVarNum varHDOP = new SimVarNum("HDOP");
        public static readonly SimVarNum varGnssSystemType = new SimVarNum("GnssSystemType");
        public static readonly SimVarNum varTransmissionStatus = new SimVarNum("TransmissionStatus");
        public static readonly SimVarSatellites varSatellites = new SimVarSatellites();

        public static readonly SimVarNum[] SimVarNums =
        {
            varWindDir, varWcv, varBpw, varAltitude, varMeasRate, varDepth, varSpeedWat, varLat, varLong, varCog, varSog, varSeaTemp,
            varMagVar, varHeading, varUtcTime, varUtcDate, varTruWindSpeed, varAppWindSpeed, varAppWindAng, varTruWindAng, varTripLog,
            varGeoidalSeparation, varNumSatellites, varGnssFixQuality, varHDOP, varGnssSystemType, varTransmissionStatus
        };

        /// <summary>
        /// Variables of the same names that no bus feeds, for test channels
        /// </summary>
        public static readonly SimVarNum[] TestSimVarNums = System.Array.ConvertAll(SimVarNums, variable => new SimVarNum(variable.Name));

        private static string ChannelID(string family, string quantity, byte instance, bool system)
        {
            return family + "." + quantity + instance + (system ? "-NMEA2000" : string.Empty);
        }

        private static string ChannelName(string title, byte instance)
        {
            return title + " " + (instance + 1);
        }

        public static string GetEngineSpeedChannelID(byte i, bool system) { return ChannelID("Engine", "Speed", i, system); }
        public static string GetEngineSpeedChannelName(byte i) { return ChannelName("Engine Speed", i); }
        public static string GetEngineBoostPressureChannelID(byte i, bool system) { return ChannelID("Engine", "BoostPressure", i, system); }
        public static string GetEngineBoostPressureChannelName(byte i) { return ChannelName("Engine Boost Pressure", i); }
        public static string GetEngineTiltTrimChannelID(byte i, bool system) { return ChannelID("Engine", "TiltTrim", i, system); }
        public static string GetEngineTiltTrimChannelName(byte i) { return ChannelName("Engine Tilt/Trim", i); }
        public static string GetEngineFuelRateChannelID(byte i, bool system) { return ChannelID("Engine", "FuelRate", i, system); }
        public static string GetEngineFuelRateChannelName(byte i) { return ChannelName("Engine Fuel Rate", i); }
        public static string GetEngineOilPressureChannelID(byte i, bool system) { return ChannelID("Engine", "OilPressure", i, system); }
        public static string GetEngineOilPressureChannelName(byte i) { return ChannelName("Engine Oil Pressure", i); }
        public static string GetEngineOilTempChannelID(byte i, bool system) { return ChannelID("Engine", "OilTemp", i, system); }
        public static string GetEngineOilTempChannelName(byte i) { return ChannelName("Engine Oil Temperature", i); }
        public static string GetEngineTempChannelID(byte i, bool system) { return ChannelID("Engine", "Temp", i, system); }
        public static string GetEngineTempChannelName(byte i) { return ChannelName("Engine Temperature", i); }
        public static string GetEngineAlternatorPotentialChannelID(byte i, bool system) { return ChannelID("Engine", "AlternatorPotential", i, system); }
        public static string GetEngineAlternatorPotentialChannelName(byte i) { return ChannelName("Engine Alternator Potential", i); }
        public static string GetEngineTotalHoursChannelID(byte i, bool system) { return ChannelID("Engine", "TotalHours", i, system); }
        public static string GetEngineTotalHoursChannelName(byte i) { return ChannelName("Engine Total Hours", i); }
        public static string GetEngineCoolantPressureChannelID(byte i, bool system) { return ChannelID("Engine", "CoolantPressure", i, system); }
        public static string GetEngineCoolantPressureChannelName(byte i) { return ChannelName("Engine Coolant Pressure", i); }
        public static string GetEngineFuelPressureChannelID(byte i, bool system) { return ChannelID("Engine", "FuelPressure", i, system); }
        public static string GetEngineFuelPressureChannelName(byte i) { return ChannelName("Engine Fuel Pressure", i); }
        public static string GetEnginePercentLoadChannelID(byte i, bool system) { return ChannelID("Engine", "PercentLoad", i, system); }
        public static string GetEnginePercentLoadChannelName(byte i) { return ChannelName("Engine Load", i); }
        public static string GetEnginePercentTorqueChannelID(byte i, bool system) { return ChannelID("Engine", "PercentTorque", i, system); }
        public static string GetEnginePercentTorqueChannelName(byte i) { return ChannelName("Engine Torque", i); }

        public static string GetBatteryCurrentChannelID(byte i, bool system) { return ChannelID("Battery", "Current", i, system); }
        public static string GetBatteryCurrentChannelName(byte i) { return ChannelName("Battery Current", i); }
        public static string GetBatteryVoltageChannelID(byte i, bool system) { return ChannelID("Battery", "Voltage", i, system); }
        public static string GetBatteryVoltageChannelName(byte i) { return ChannelName("Battery Voltage", i); }
        public static string GetBatteryTempChannelID(byte i, bool system) { return ChannelID("Battery", "Temp", i, system); }
        public static string GetBatteryTempChannelName(byte i) { return ChannelName("Battery Temperature", i); }

        public static string GetTankFuelLevelChannelID(byte i, bool system) { return ChannelID("Tank", "FuelLevel", i, system); }
        public static string GetTankFuelLevelChannelName(byte i) { return ChannelName("Fuel Level", i); }
        public static string GetTankOilLevelChannelID(byte i, bool system) { return ChannelID("Tank", "OilLevel", i, system); }
        public static string GetTankOilLevelChannelName(byte i) { return ChannelName("Oil Level", i); }
        public static string GetTankFreshWaterLevelChannelID(byte i, bool system) { return ChannelID("Tank", "FreshWaterLevel", i, system); }
        public static string GetTankFreshWaterLevelChannelName(byte i) { return ChannelName("Fresh Water Level", i); }
        public static string GetTankWasteWaterLevelChannelID(byte i, bool system) { return ChannelID("Tank", "WasteWaterLevel", i, system); }
        public static string GetTankWasteWaterLevelChannelName(byte i) { return ChannelName("Waste Water Level", i); }
        public static string GetTankSewageLevelChannelID(byte i, bool system) { return ChannelID("Tank", "SewageLevel", i, system); }
        public static string GetTankSewageLevelChannelName(byte i) { return ChannelName("Sewage Level", i); }
        public static string GetTankCapacityChannelID(byte i, bool system) { return ChannelID("Tank", "Capacity", i, system); }
        public static string GetTankCapacityChannelName(byte i) { return ChannelName("Tank Capacity", i); }

        public static string GetTransmissionGearChannelID(byte i, bool system) { return ChannelID("Transmission", "Gear", i, system); }
        public static string GetTransmissionGearChannelName(byte i) { return ChannelName("Transmission Gear", i); }
        public static string GetTransmissionOilPressureChannelID(byte i, bool system) { return ChannelID("Transmission", "OilPressure", i, system); }
        public static string GetTransmissionOilPressureChannelName(byte i) { return ChannelName("Transmission Oil Pressure", i); }
        public static string GetTransmissionOilTempChannelID(byte i, bool system) { return ChannelID("Transmission", "OilTemp", i, system); }
        public static string GetTransmissionOilTempChannelName(byte i) { return ChannelName("Transmission Oil Temperature", i); }

        public static string GetRudderDirectionOrderChannelID(byte i, bool system) { return ChannelID("Rudder", "DirectionOrder", i, system); }
        public static string GetRudderDirectionOrderChannelName(byte i) { return ChannelName("Rudder Direction Order", i); }
        public static string GetRudderAngleOrderChannelID(byte i, bool system) { return ChannelID("Rudder", "AngleOrder", i, system); }
        public static string GetRudderAngleOrderChannelName(byte i) { return ChannelName("Rudder Angle Order", i); }
        public static string GetRudderPositionChannelID(byte i, bool system) { return ChannelID("Rudder", "Position", i, system); }
        public static string GetRudderPositionChannelName(byte i) { return ChannelName("Rudder Position", i); }
    }
}
