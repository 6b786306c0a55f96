namespace Torrimex.Obdatra.ChannelManager.ChannelConfig
{
    /// <summary>
    /// Where a system channel gets its data
    /// </summary>
    public enum ChannelTypes
    {
        /// <summary>
        /// The type selects the branch in ChannelManager.ChannelBuilder. CALC channels combine
        /// other channels arithmetically, CONST channels hold a value the manager sets, and APP
        /// channels are application-calculated.
        /// </summary>
        NMEA0183,
        NMEA2000,
        APP,
        CALC,
        CONST
    }

    /// <summary>
    /// The kinds of measurement channels hold (channel measurement types match them ignoring case)
    /// </summary>
    public enum MeasurementType
    {
        /// <summary>
        /// Channel code passes these as text such as "Depth" or "string", not as the enum.
        /// </summary>
        SCALAR,
        DEPTH,
        SPEED,
        TEMPERATURE,
        LATITUDE,
        LONGITUDE,
        BEARING,
        BEARINGREL,
        BEARINGPORTSTARBOARD,
        ANGLE,
        UTC,
        TIMELOCAL,
        DURATION,
        POSITION,
        DISTANCESMALL,
        DISTANCELARGE,
        RPM,
        PRESSURE,
        PERCENT,
        RATE,
        VOLTAGE,
        CURRENTELECTRICAL,
        VOLUME,
        STRING,
        BOOLEAN
    }

    /// <summary>
    /// The definition of a system channel
    /// </summary>
    public interface IChannelData
    {
        string ChannelID { get; }
        string ChannelName { get; }
        string MeasurementType { get; }
        ChannelTypes ChannelType { get; }

        /// <summary>
        /// The UDP state variable(s) an NMEA 0183 channel listens to
        /// </summary>
        string StateVariableName { get; }
    }

    public class ChannelData : IChannelData
    {
        /// <summary>
        /// Values are stored exactly as given, with no validation. An empty state variable name is
        /// normal for channels not fed over UDP.
        /// </summary>
        public ChannelData(string channelID, string channelName, string measurementType, ChannelTypes channelType, string stateVariableName)
        {
            ChannelID = channelID;
            ChannelName = channelName;
            MeasurementType = measurementType;
            ChannelType = channelType;
            StateVariableName = stateVariableName;
        }

        public string ChannelID { get; private set; }
        public string ChannelName { get; private set; }
        public string MeasurementType { get; private set; }
        public ChannelTypes ChannelType { get; private set; }
        public string StateVariableName { get; private set; }
    }
}
