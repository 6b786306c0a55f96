/*
 * Base for channels whose values are computed rather than read from a data source, so hooking and
 * unhooking source events does nothing.
 */
#region Using Directives

using Torrimex.Obdatra.ChannelManager.ChannelConfig;

using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Obdatra.Logging;

#endregion

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    public abstract class CalculatedChannel: ChannelBase
    {
        protected override void OnHookUpDataSourceEvents()
        {
        }

        protected override void OnUnHookDataSourceEvents()
        {
        }

        protected virtual bool LastUpdateStale()
        {
            // 20,000,000 ticks of 100 ns is 2 seconds, measured from the last event fired
            // (TimeStamp), not from the last value update.
            return this.TimeSinceLastUpdate() > 20000000L;
        }

        public CalculatedChannel(string channelID, string channelName, string measurementType) : base(channelID, channelName, measurementType)
        {
        }
    }
}
