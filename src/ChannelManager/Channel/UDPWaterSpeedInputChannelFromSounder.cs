/*
 * Feeds water speed readings from the sounder's UDP state variables into this channel. The
 * constructor subscribes to the sounder listener facade under one variable name, and the base
 * class gets an empty state variable name. Each matching change event either marks the channel
 * available and stores the scaled value, or clears the value and marks it unavailable.
 */
using System;
using System.Reflection;
using Torrimex.Obdatra.ChannelManager.Channel;
using Torrimex.Obdatra.UDPChannelDataListener;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    internal class UDPWaterSpeedInputChannelFromSounder : UDPInputChannel
    {
        private string _WaterSpeedStateVariableName = "WaterSpeed";

        internal UDPWaterSpeedInputChannelFromSounder(string channelID, string channelName, string measurementType)
            : base(channelID, channelName, measurementType, string.Empty)
        {
            UDPChannelSounderDataListenerFacade.Subscribe(this, this._WaterSpeedStateVariableName);
        }

        protected override void OnHookUpDataSourceEvents()
        {
            base.OnHookUpDataSourceEvents();

        }

        protected override void OnUnHookDataSourceEvents()
        {
            base.OnUnHookDataSourceEvents();
        }

        [Obfuscation(Feature = "renaming")]
        protected override void OnUDPStateVariableChanged(object sender, UDPStateVariableData args)
        {
            if (args.UDPStateVariableName == _WaterSpeedStateVariableName)
            {
                if (args.UDPStateVariableState == UDPStateVariableState.VALID)
                {
                    SetChannelAvailability(true);
                }
                else
                {
                    SetCurrentValue(null);
                    SetChannelAvailability(false);
                    return;
                }
                // The reading is scaled down by 100, so a raw 250 is stored as 2.5; invalid
                // readings return before reaching this conversion.
                double retval = Convert.ToDouble(args.UDPStateVariableValue) / 100;

                SetCurrentValue(retval);

            }
        }
    }
}
