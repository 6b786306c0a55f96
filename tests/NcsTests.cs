using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Torrimex.Obdatra.ChannelManager.Channel;
using Torrimex.Obdatra.ChannelManager.DCS;
using Torrimex.Obdatra.SimNetInterface;
using Xunit;
using static Torrimex.Obdatra.ChannelManager.Tests.Helpers;

namespace Torrimex.Obdatra.ChannelManager.Tests
{
    public class NcsTests
    {
        private static readonly IPEndPoint NcsServer = new IPEndPoint(IPAddress.Parse("127.0.0.2"), 4111);

        /// <summary>
        /// No.Such is not a channel, so the reply must list it as rejected while the other names
        /// are accepted.
        /// </summary>
        private const string Subscribe = "POST * NCS/1.1\nAction: Subscribe\nACP: 7\nUpdateRate: 1000\n\n" +
            "<Channels><Name>Depth+Transducer</Name><Name>Nav.Waypoint.Prev.Name</Name><Name>No.Such</Name></Channels>";

        private const string BadRequest = "POST * NCS/1.1\nAction: Nonsense\n\n";

        [Fact]
        public void SubscriberReceivesChannelValuesUntilItUnsubscribes()
        {
            // Clearing the sounder and NMEA0183 depths, and waiting until they are unavailable,
            // leaves Depth+Transducer on the bus depth of 7.25.
            SendStateData(SounderDataPort, () => !Manager.GetSystemChannelByID("Depth+Transducer-Sounder").IsAvailable, "DepthBelowTransducer=");
            SendStateData(StateDataPort, () => !Manager.GetSystemChannelByID("Depth+Transducer-NMEA0183").IsAvailable, "DepthBelowTransducer=");
            SetSimVar(SimNetVariables.varDepth, 7.25);
            // The ampersand and angle brackets test XML escaping in the data message.
            Manager.HandleCalculatedChannelUpdate("Nav.Waypoint.Prev.Name", "Fish & <Chips>");
            using (UdpClient client = NewClient(NcsServer))
            {
                string reply = Request(client, NcsServer, Subscribe);
                Assert.StartsWith("NCS/1.1 200 Ok\nACP: 7\n", reply);
                Assert.Contains("Action: Subscribe\n", reply);
                Assert.Contains("<Name>No.Such</Name>\n</RejectedChannels>", reply);
                // Accepted channels do not appear in the reply.
                Assert.DoesNotContain("<Name>Depth+Transducer</Name>", reply);

                string data = Receive(client);
                Assert.Contains("Action: Data", data);
                Assert.Contains("<Channel>\n<Name>Depth+Transducer</Name>\n<Type>double</Type>\n<Units>m</Units>\n<Value>7.25</Value>\n</Channel>", data);
                Assert.Contains("<Value>Fish &amp; &lt;Chips&gt;</Value>", data);

                Assert.Contains("Action: UpdateSubscription\n", Request(client, NcsServer, "POST * NCS/1.1\nAction: UpdateSubscription\nACP: 8\n\n"));
                Assert.Contains("Action: Data", Receive(client));

                client.Send(Encoding.ASCII.GetBytes("POST * NCS/1.1\nAction: Unsubscribe\n\n"), NcsServer);
                // Data sent before the server handled the Unsubscribe may still arrive, so it is
                // drained; after a further pause nothing more may be waiting.
                Thread.Sleep(1200);
                while (client.Available > 0)
                {
                    Receive(client);
                }
                Thread.Sleep(1500);
                Assert.Equal(0, client.Available);
            }
        }

        [Fact]
        public void UnknownActionOrIncompleteSubscriptionIsABadRequest()
        {
            using (UdpClient client = NewClient(NcsServer))
            {
                Assert.StartsWith("NCS/1.1 400 Bad Request\n", Request(client, NcsServer, BadRequest));
                // A Subscribe without UpdateRate, and one whose body carries an extra closing tag,
                // are both refused like an unknown action.
                Assert.StartsWith("NCS/1.1 400 Bad Request\n", Request(client, NcsServer, Subscribe.Replace("UpdateRate: 1000\n", "")));
                Assert.StartsWith("NCS/1.1 400 Bad Request\n", Request(client, NcsServer, Subscribe + "</Channels>"));
            }
        }

        [Fact]
        public void ClientThatStopsRenewingExpires()
        {
            using (UdpClient client = NewClient(NcsServer))
            {
                Request(client, NcsServer, Subscribe);
                // Raised so the loop's Receive does not time out before the server expires the
                // subscription; Data messages before that are skipped.
                client.Client.ReceiveTimeout = 15000;
                string message;
                do
                {
                    message = Receive(client);
                }
                while (!message.Contains("Action: Expired"));
                // Sent so the server holds no subscription for this client.
                client.Send(Encoding.ASCII.GetBytes("POST * NCS/1.1\nAction: Unsubscribe\n\n"), NcsServer);
            }
        }

        [Fact]
        public void ShutdownStopsBothServersAndFreesThePort()
        {
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse("127.0.0.3"), 4111);
            // A separate server with its own UserChannels, so shutting it down leaves the shared
            // server running.
            DataChannelServer server = new DataChannelServer(endPoint, new UserChannels());
            server.Initialise();
            using (UdpClient client = NewClient(endPoint))
            {
                Request(client, endPoint, Subscribe);
                // The server registers the subscription after sending its reply, so the test polls
                // instead of reading it at once.
                WaitFor(() => server.Subscriptions.Length == 1); // registered after the reply
                ClientSubscription subscribed = server.Subscriptions[0];
                // A second subscription from the same remote endpoint is not added; the first
                // object stays the only one.
                server.AddSubscription(new ClientSubscription(subscribed.RemoteEndPoint));
                Assert.Same(subscribed, Assert.Single(server.Subscriptions));

                server.Shutdown();

                using (Socket rebound = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    // Bind throws if the server still holds the endpoint, so success shows the
                    // port was freed.
                    rebound.Bind(endPoint);
                }
                client.Send(Encoding.ASCII.GetBytes(Subscribe), endPoint);
                // Poll takes microseconds: no reply within 1.5 seconds shows nothing answers any
                // more.
                Assert.False(client.Client.Poll(1500000, SelectMode.SelectRead));
            }
        }

        /// <summary>
        /// A client on loopback, once the server answers
        /// </summary>
        private static UdpClient NewClient(IPEndPoint server)
        {
            Assert.NotNull(Manager); // it starts the NCS server
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // The probe resends the bad request until some reply is readable within 0.2
                // seconds; disposing the probe keeps that reply out of the returned client.
                WaitFor(() => probe.Send(Encoding.ASCII.GetBytes(BadRequest), server) > 0 && probe.Client.Poll(200000, SelectMode.SelectRead));
            }
            UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // Receive throws after three seconds instead of hanging when nothing arrives.
            client.Client.ReceiveTimeout = 3000;
            return client;
        }

        private static string Request(UdpClient client, IPEndPoint server, string message)
        {
            client.Send(Encoding.ASCII.GetBytes(message), server);
            return Receive(client);
        }

        private static string Receive(UdpClient client)
        {
            IPEndPoint from = null;
            return Encoding.ASCII.GetString(client.Receive(ref from));
        }
    }
}
