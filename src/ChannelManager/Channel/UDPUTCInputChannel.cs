using System;
using System.Globalization;
using Torrimex.Obdatra.Common.UnitConversion.Constants;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Obdatra.UDPChannelDataListener;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    internal class UDPUTCInputChannel : UDPInputChannel
    {
        private const long TICKSCEILING = 4611686018427387904;
        private string _myStateVariableName = "UTC";


        internal UDPUTCInputChannel(string channelID,string channelName,string measurementType,string stateVariableName)
            : base(channelID,channelName, measurementType, stateVariableName)
        {
            _myStateVariableName = stateVariableName;
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        protected override void OnUDPStateVariableChanged(object sender, UDPStateVariableData args)
        {
            if(args.UDPStateVariableName == _myStateVariableName)
            {
                if (args.UDPStateVariableState == UDPStateVariableState.VALID)
                {
                    SetChannelAvailability(true);
                }
                else
                {
                    SetChannelAvailability(false);
                    return;
                }


                double val;
                if (double.TryParse(args.UDPStateVariableValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))
                {
                    long ticks = (Convert.ToInt64(val) * TimeSpan.TicksPerSecond) + Conversion.UTCTimeDatum.Ticks;                    
                    if(ticks > TICKSCEILING)
                    {
                        return;
                    }
                    
                    DateTime UTCTime = Conversion.UTCTimeDatum.AddSeconds(val);
                    SetCurrentValue(UTCTime);
                }

            }
        }

    }
}
