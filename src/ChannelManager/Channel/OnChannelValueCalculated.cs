/*
 * Declares a callback that receives a sender and a calculated value.
 */
namespace Torrimex.Obdatra.ChannelManager.Channel
{
    public delegate void OnChannelValueCalculated(object Sender, object CalculatedValue);
}
