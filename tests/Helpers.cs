using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Torrimex.Obdatra.SimNetInterface;
using Xunit;

namespace Torrimex.Obdatra.ChannelManager.Tests
{
    /// <summary>
    /// Every test shares the one ChannelManager instance, so state set by one test carries into the
    /// next unless the test restores or clears it.
    /// </summary>
    internal static class Helpers
    {
        internal const int StateDataPort = 4101;
        internal const int SounderDataPort = 4102;

        internal static ChannelManager Manager { get { return ChannelManager.Instance; } }

        /// <summary>
        /// Sends one datagram of "Name=Value" lines to a listener port on loopback
        /// </summary>
        internal static void SendStateData(int port, params string[] lines)
        {
            Assert.NotNull(Manager); // its listeners must be up
            using (UdpClient client = new UdpClient())
            {
                // All lines go out as one datagram. An empty value after "=" is how tests make a
                // variable unavailable.
                byte[] datagram = Encoding.ASCII.GetBytes(string.Join("\n", lines));
                client.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
            }
        }

        /// <summary>
        /// Sends state data, then waits until it is applied and the listener has handed on the whole datagram
        /// (a user channel reselects its source on the thread of the source that changed)
        /// </summary>
        internal static void SendStateData(int port, Func<bool> applied, params string[] lines)
        {
            SendStateData(port, lines);
            WaitFor(applied);
            // The condition shows only that one line was applied. This pause covers the rest of
            // the datagram.
            Thread.Sleep(100);
        }

        /// <summary>
        /// Sets a bus variable as the bus does: valid, then its value
        /// </summary>
        internal static void SetSimVar(SimVarNum variable, double value)
        {
            Assert.NotNull(Manager); // its channels must be listening
            variable.Valid = true;
            variable.Value = value;
        }

        internal static void WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms and fails the test after 5 s rather than hanging.
            DateTime deadline = DateTime.Now.AddSeconds(5);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out waiting for the condition");
                Thread.Sleep(20);
            }
        }

        internal static object Value(string channelID)
        {
            IChannel channel = Manager.GetUserChannelByID(channelID);
            // An unavailable channel reads as null whatever its current value, so tests can use
            // Assert.Null.
            return channel.IsAvailable ? channel.CurrentValue : null;
        }

        internal static string Text(string channelID)
        {
            return Manager.GetUserChannelByID(channelID).TextValue;
        }
    }
}
