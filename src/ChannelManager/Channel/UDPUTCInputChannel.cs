/*
 * Turns a UDP state variable holding seconds into a DateTime by adding the seconds to
 * Conversion.UTCTimeDatum. Updates for other variable names, and values that would fall outside
 * the DateTime range, are ignored.
 */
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
        /// <summary>
        /// The largest tick count a DateTime accepts, used as the upper bound for the computed
        /// time.
        /// </summary>
        private static readonly long TICKSCEILING = DateTime.MaxValue.Ticks;
        private string _myStateVariableName = "UTC";


        internal UDPUTCInputChannel(string channelID,string channelName,string measurementType,string stateVariableName)
            : base(channelID,channelName, measurementType, stateVariableName)
        {
            // Replaces the "UTC" default with the configured variable name.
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
                    // An invalid state marks the channel unavailable but keeps the last time
                    // value.
                    SetChannelAvailability(false);
                    return;
                }


                double val;
                // Accepts exponents and thousands separators in the invariant culture, so
                // "1,234.5" parses as 1234.5.
                if (double.TryParse(args.UDPStateVariableValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))
                {
                    // Computed as a double so that an out-of-range result is caught here instead
                    // of making AddSeconds throw. For example, 1.5 seconds is 15,000,000 ticks
                    // past the datum.
                    double ticks = (val * TimeSpan.TicksPerSecond) + Conversion.UTCTimeDatum.Ticks;                    
                    if(ticks > TICKSCEILING || ticks < DateTime.MinValue.Ticks)
                    {
                        // Out-of-range times are dropped without notice, leaving the previous
                        // value in place.
                        return;
                    }
                    
                    DateTime UTCTime = Conversion.UTCTimeDatum.AddSeconds(val);
                    SetCurrentValue(UTCTime);
                }

            }
        }

    }
}
