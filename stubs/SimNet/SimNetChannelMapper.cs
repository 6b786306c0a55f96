// Stand-in for the NMEA 2000 (SimNet) bus interface, a device: the bus variable instance behind each
// per-instance system channel ("Engine.Speed2-NMEA2000" is the third engine's speed).
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Torrimex.Obdatra.SimNetInterface
{
    /// <summary>
    /// Maps per-instance system channels to their bus variable instances
    /// </summary>
    public class SimNetChannelMapper
    {
        public static readonly SimNetChannelMapper Instance = new SimNetChannelMapper();

        private static readonly Regex _InstanceChannelID = new Regex(@"^(Engine|Battery|Tank|Transmission|Rudder)\.(\w+?)(\d+)-NMEA2000$");
        private readonly Dictionary<string, SimVarNumMultyInstance> _Instances = new Dictionary<string, SimVarNumMultyInstance>();

        /// <summary>
        /// Returns the instance behind a per-instance system channel, the empty instance for any other channel
        /// </summary>
        public SimVarNumMultyInstance GetSimVarNumMultyInstance(string channelID)
        {
            Match match = _InstanceChannelID.Match(channelID);
            if (!match.Success)
            {
                return SimVarNumMultyInstance.Empty;
            }
            string family = match.Groups[1].Value;
            string quantity = match.Groups[2].Value;
            int instance = int.Parse(match.Groups[3].Value);
            int count = family == "Battery" ? SimNetVariables.NumberOfSupportedBatteries
                      : family == "Tank" ? SimNetVariables.NumberOfSupportedTanks
                      : SimNetVariables.NumberOfSupportedEngines;
            if (instance >= count)
            {
                return SimVarNumMultyInstance.Empty;
            }
            lock (_Instances)
            {
                SimVarNumMultyInstance variable;
                if (!_Instances.TryGetValue(channelID, out variable))
                {
                    string name = family == "Transmission" && quantity == "Gear" ? SimNetVariables.varTransmissionStatus.Name : family + quantity;
                    variable = new SimVarNumMultyInstance(name + instance);
                    _Instances.Add(channelID, variable);
                }
                return variable;
            }
        }
    }
}
