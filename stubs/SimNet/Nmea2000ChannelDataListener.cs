// Stand-in for the NMEA 2000 (SimNet) bus listener, a device: the magnetic variation it calculated
// from the vessel position, null until a caller sets it.
namespace Torrimex.Obdatra.Nmea2000
{
    /// <summary>
    /// Data calculated by the NMEA 2000 listener
    /// </summary>
    public class Nmea2000ChannelDataListener
    {
        public static readonly Nmea2000ChannelDataListener Instance = new Nmea2000ChannelDataListener();

        public double? CalculatedMagVar { get; set; }
    }
}
