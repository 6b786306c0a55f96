/*
 * Calculated channel whose values are TDPair readings, shown as two numbers on separate lines.
 */
using Torrimex.Obdatra.Geo;

namespace Torrimex.Obdatra.ChannelManager
{
    public class TDsChannel: Channel.AppCalculatedChannel
    {
        public TDsChannel(string channelID, string channelName, string measurementType)
            : base(channelID, channelName, measurementType)
        {}

        public override string TextValue
        {
            get
            {
                if (this.CurrentValue != null)
                {
                    // Every value set on this channel is expected to be a TDPair; another type
                    // makes this cast throw, outside the base class's error handling.
                    TDPair tds = (TDPair)this.CurrentValue;
                    if (tds.IsNull == false)
                    {
                        // Each number gets at least four digits and one decimal, so 123.4 shows as
                        // 0123.4 and 12345.6 stays 12345.6.
                        return string.Format(Toolkit.LanguageTranslation.LT.NumberFmt, "{0:0000.0}\n{1:0000.0}", tds.TDa, tds.TDb);
                    }
                    else
                    {
                        return Toolkit.LanguageTranslation.LT.NoValue;
                    }
                }
                return base.TextValue;
            }
        }
    }
}
