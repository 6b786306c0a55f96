/*
 * Provides a calculated channel whose value is set by parsing text. It never expires, and its
 * data-source hook methods do nothing.
 */
using Torrimex.Obdatra.ChannelManager.Channel;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Obdatra.Common.UnitConversion;
using System.Globalization;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    internal class ConstantChannel : CalculatedChannel
    {

        internal ConstantChannel(string channelID, string channelName, string measurementType)
            : base( channelID, channelName, measurementType)
        {
            // Starts with no value and unavailable until SetCurrentValue receives parseable text.
            base.SetCurrentValue(null);
            SetChannelAvailability(false);
        }

        protected override bool CanExpire { get { return false; } }

        internal void SetCurrentValue(string Value)
        {            
            double d = 0.0;

            // Parses with LT.NumberFmt and passes the resulting double on to the base
            // SetCurrentValue.
            if (double.TryParse(Value , NumberStyles.Float, LT.NumberFmt, out d))
            {
                SetCurrentValue(d);
                return;
            }
            // Null, empty or unparseable text clears the value and marks the channel unavailable,
            // the same state as after construction.
            base.SetCurrentValue(null);
            SetChannelAvailability(false);
        }        
        

        protected override void OnHookUpDataSourceEvents()
        {
            
        }

        protected override void OnUnHookDataSourceEvents()
        {
            
        }
    }
}
