/*
 * Reports magnetic variation from the SimNet variable at a fixed prescale of 1, and uses its value
 * unscaled when it is valid. Otherwise it falls back to the listener's calculated variation, and
 * to null when neither exists.
 */
using Torrimex.Obdatra.SimNetInterface;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Obdatra.Nmea2000;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    /// <summary>
    /// An input channel for NMEA2000 systems to retrieve magnetic variation.
    /// </summary>
    public class Nmea2000MagVarInputChannel : Nmea2000InputChannel
    {        
        internal Nmea2000MagVarInputChannel(IChannelData config)
            : base(config, SimNetVariables.varMagVar, 1)
        {
        }

        protected override void UpdateChannel()
        {
            if (SimVarNum.Valid)
            {                
                SetCurrentValue(SimVarNum.Value);
            }
            else
            {
                // This fallback value is nullable, and HasValue decides between a value and null.
                double? magVar = Nmea2000ChannelDataListener.Instance.CalculatedMagVar;
                if (magVar.HasValue)
                {
                    SetCurrentValue(magVar.Value);
                }
                else
                {
                    SetCurrentValue(null);
                }
            }
        }
    }
}
