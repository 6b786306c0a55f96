/*
 * Holds a value pushed in by one outside calculation. The calculation gets the callback from
 * RegisterAsCalculationDataSource and calls it to store each result via SetCurrentValue. It then
 * passes the callback back to UnRegisterAsCalculationDataSource, which makes the channel
 * unavailable once no registration remains.
 */
#region Using Directives
using System;
using Torrimex.Obdatra.Geo;

using Torrimex.Obdatra.ChannelManager.ChannelConfig;

using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Obdatra.Logging;

#endregion
namespace Torrimex.Obdatra.ChannelManager.Channel
{
    public class AppCalculatedChannel : CalculatedChannel
    {
        private int RegistrationCount;
        /// <summary>
        /// Created once per instance, so unregistering can match it with Equals.
        /// </summary>
        private readonly Delegate _OnChannelCalculated;

        public AppCalculatedChannel(string channelID, string channelName, string measurementType) : base(channelID, channelName, measurementType)
        {
            this._OnChannelCalculated = new OnChannelValueCalculated(this.OnChannelValueCalculated);
        }

        protected void OnChannelValueCalculated(object Sender, object Value)
        {
            this.SetCurrentValue(Value);
        }

        /// <summary>
        /// Values here never lapse with age; they stay until unregistration or a null value.
        /// </summary>
        protected override bool CanExpire
        {
            get
            {
                return false;
            }
        }

        internal Delegate RegisterAsCalculationDataSource()
        {
            // only allow one registration.
            lock (this)
            {
                // Later callers get null until an unregister brings the count back to 0.
                if (RegistrationCount == 0)
                {
                    RegistrationCount++;
                    return this._OnChannelCalculated;
                }
                else
                {
                    return null;
                }
            }
        }

        internal void UnRegisterAsCalculationDataSource(Delegate Callback)
        {
            lock (this)
            {
                // Any delegate other than this channel's own callback is ignored.
                if (Callback != null && Callback.Equals(_OnChannelCalculated))
                {
                    RegistrationCount--;
                    if (RegistrationCount < 1)
                    {
                        this.SetChannelAvailability(false);
                    }
                }

            }
        }

        protected override void OnHookUpDataSourceEvents()
        {
        }

        protected override void OnUnHookDataSourceEvents()
        {
        }
    }
}
