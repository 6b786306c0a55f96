// Stand-in for the NMEA 2000 (SimNet) bus interface, a device: the coded values of the rudder
// direction order and the transmission gear.
namespace Torrimex.Obdatra.SimNetInterface
{
    /// <summary>
    /// Rudder direction order as sent on the bus
    /// </summary>
    public enum RudderDirectionOrderEnum
    {
        No_Direction_Order = 0,
        Move_To_Starboard = 1,
        Move_To_Port = 2,
        Rudder_Order_Unknown = 3
    }
}

namespace Torrimex.Obdatra.Nmea2000
{
    /// <summary>
    /// Transmission gear as sent on the bus
    /// </summary>
    public enum TransmissionStatusEnum
    {
        Forward = 0,
        Neutral = 1,
        Reverse = 2,
        Unknown = 3
    }
}
