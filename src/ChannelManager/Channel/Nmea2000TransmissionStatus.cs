/*
 * Exposes a transmission status as text by naming the TransmissionStatusEnum member that matches
 * the channel's current numeric value.
 */
using Torrimex.Obdatra.SimNetInterface;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Obdatra.Nmea2000;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    /// <summary>
    /// An input channel for NMEA2000 systems to retrieve a transmission status.
    /// </summary>
    public class Nmea2000TransmissionStatus : Nmea2000InputChannel
    {
        internal Nmea2000TransmissionStatus(IChannelData channelData, SimVarNum simVarNum, double preScale)
            : base(channelData, simVarNum, preScale)
        {}
        public override string TextValue
        {
            get 
            {
                if(IsAvailable)
                {
                    // The value goes through Convert.ToInt32 and is then cast. Format "G" gives
                    // the member name, or the plain number when no member matches.
                    TransmissionStatusEnum transmissionStatus = (TransmissionStatusEnum)System.Convert.ToInt32(CurrentValue);
                    return transmissionStatus.ToString("G");
                }

                // An unavailable channel gives this literal text, not an empty string.
                return "(null)";
            }
        }
    }
}
