/*
 * Feeds water temperature readings from the sounder's UDP state variables into this channel and
 * adds the configured sounder temperature offset. The constructor subscribes to the sounder
 * listener facade under one variable name. Each matching change event either stores the corrected
 * value and marks the channel available, or clears the value and marks it unavailable.
 */
using System;
using System.Reflection;
using Torrimex.Obdatra.ChannelManager;
using Torrimex.Obdatra.ChannelManager.Channel;
using Torrimex.Obdatra.SetupProperties;
using Torrimex.Obdatra.UDPChannelDataListener;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    internal class UDPWaterTemperatureInputChannelFromSounder : UDPInputChannel
    {
        private string _WaterTemperatureStateVariableName = "WaterTemperature";

        internal UDPWaterTemperatureInputChannelFromSounder(string channelID,string channelName, string measurementType)
            : base(channelID, channelName, measurementType, string.Empty)
        {
            UDPChannelSounderDataListenerFacade.Subscribe(this,this._WaterTemperatureStateVariableName);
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
            if (args.UDPStateVariableName == _WaterTemperatureStateVariableName)
            {
                if (args.UDPStateVariableState == UDPStateVariableState.VALID)
                {
                    SetChannelAvailability(true);
                    // The raw value is scaled down by 10 before the offset is added: raw 215 with
                    // an offset of -0.5 gives 21.5 - 0.5 = 21.0.
                    double retval = Convert.ToDouble(args.UDPStateVariableValue)/10;
                   
				    // The offset is read on every update, so a changed setting applies from the
				    // next reading.
				    retval += GlobalProperties.Instance.SounderWaterTemperatureOffset;
                    
                    SetCurrentValue(retval);
                    
                }
                else
                {
                    SetCurrentValue(null);
                    SetChannelAvailability(false);
                }
            }
        }
    }
}
