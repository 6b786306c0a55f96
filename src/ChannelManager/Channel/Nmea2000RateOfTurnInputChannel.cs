/*
 * Rate-of-turn channel fed from the varMeasRate SimNet variable and shown with fixed
 * degrees-per-second text.
 */
using Torrimex.Obdatra.ChannelManager.Channel;

using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Obdatra.SimNetInterface;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    public class Nmea2000RateOfTurnInputChannel : Nmea2000InputChannel
    {
        internal Nmea2000RateOfTurnInputChannel(IChannelData channelData, double preScale)
            : base(channelData, SimNetVariables.varMeasRate, preScale)
        {
        }

        public override string TextValue
        {
            get
            {
                if (this.CurrentValue != null)
                {
                    // For example, 3.14159 shows as 03.14 above Deg/sec and -2.5 as -02.50,
                    // formatted with the current culture; a null value falls back to the base
                    // text.
                    return string.Format("{0:00.00}\nDeg/sec", this.CurrentValue);
                }
                return base.TextValue;
            }
        }
    }
}
