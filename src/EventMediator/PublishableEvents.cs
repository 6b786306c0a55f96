using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Obdatra.EventMediatorInterface;

namespace Torrimex.Obdatra.EventMediatorPublishableEvents
{
    /// <summary>
    /// An observed user channel changed its value or availability
    /// </summary>
    public class ChannelChangedEventArgs : PublishableEventArgs
    {
        public ChannelChangedEventArgs(string channelID, object currentValue, string textValue, bool isAvailable)
        {
            ChannelID = channelID;
            CurrentValue = currentValue;
            TextValue = textValue;
            IsAvailable = isAvailable;
        }

        public string ChannelID { get; private set; }
        public object CurrentValue { get; private set; }
        public string TextValue { get; private set; }
        public bool IsAvailable { get; private set; }
    }

    /// <summary>
    /// The heading shown changed: its value, whether it is true or magnetic, and whether it is calculated
    /// </summary>
    public class HeadingChangedEventArgs : PublishableEventArgs
    {
        public HeadingChangedEventArgs(Angle heading, BearingMode channel, bool calc)
        {
            Heading = heading;
            Channel = channel;
            Calc = calc;
        }

        public Angle Heading { get; private set; }
        public BearingMode Channel { get; private set; }
        public bool Calc { get; private set; }
    }

    /// <summary>
    /// A satellite in view, as reported in the GSV sentence
    /// </summary>
    public struct SatelliteInfo
    {
        public SatelliteInfo(int satNumber, int snr, string inUse, int azimuth, int elevation, bool valid)
        {
            SatNumber = satNumber;
            Snr = snr;
            InUse = inUse;
            Azimuth = azimuth;
            Elevation = elevation;
            Valid = valid;
        }

        public int SatNumber { get; private set; }
        public int Snr { get; private set; }
        public string InUse { get; private set; }
        public int Azimuth { get; private set; }
        public int Elevation { get; private set; }
        public bool Valid { get; private set; }
    }
}
