/*
 * One lock on the handler table covers three things: composing the per-name delegates, opening the
 * single socket and thread, and the lookups Dispatch makes. Handlers themselves run outside that
 * lock. The thread loops Receive, decode, Dispatch for as long as the process lives. Each facade
 * holds its own listener, built from a port setting when the facade type is initialized, so state
 * and sounder data use separate sockets and threads.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Torrimex.Obdatra.Common;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Obdatra.UDPChannelDataListener
{
    /// <summary>
    /// Receives state data on one UDP port: each datagram holds "Name=Value" lines, "Name=" marks the variable
    /// invalid. Each line goes to the OnUDPStateVariableChanged method of the channels subscribed to that name.
    /// The socket is opened on the first subscription and read by a background thread.
    /// </summary>
    internal class UDPStateDataListener
    {
        private readonly int _Port;
        private readonly Dictionary<string, UDPStateDataEventHandler> _Handlers = new Dictionary<string, UDPStateDataEventHandler>();
        private Thread _Thread;

        internal UDPStateDataListener(int port)
        {
            _Port = port;
        }

        internal void Subscribe(object channel, string[] stateVariableNames)
        {
            // Built before the lock, so a channel without a matching OnUDPStateVariableChanged
            // method makes CreateDelegate throw with nothing added.
            UDPStateDataEventHandler handler = (UDPStateDataEventHandler)Delegate.CreateDelegate(typeof(UDPStateDataEventHandler), channel, "OnUDPStateVariableChanged");
            lock (_Handlers)
            {
                foreach (string name in stateVariableNames)
                {
                    UDPStateDataEventHandler handlers;
                    _Handlers.TryGetValue(name, out handlers);
                    // A new name leaves handlers null, and null + handler is just handler;
                    // subscribing the same channel to a name twice makes it called twice per line.
                    _Handlers[name] = handlers + handler;
                }
                // Checked under the lock so concurrent first subscriptions open one socket; if
                // Bind throws, _Thread stays null and the next Subscribe tries again, while the
                // names just added stay subscribed.
                if (_Thread == null)
                {
                    Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    try
                    {
                        socket.Bind(new IPEndPoint(IPAddress.Any, _Port));
                    }
                    catch
                    {
                        socket.Close();
                        throw;
                    }
                    _Thread = new Thread(() => Listen(socket));
                    _Thread.Name = "UDP state data " + _Port;
                    _Thread.IsBackground = true;
                    _Thread.Start();
                }
            }
        }

        private void Listen(Socket socket)
        {
            ThreadMonitor.LogThreadID(Thread.CurrentThread);
            byte[] buffer = new byte[65536];
            while (true)
            {
                int received = socket.Receive(buffer);
                Dispatch(Encoding.UTF8.GetString(buffer, 0, received));
            }
        }

        private void Dispatch(string datagram)
        {
            // Splitting on both characters with empty entries removed accepts LF and CRLF endings
            // and skips blank lines.
            foreach (string line in datagram.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = line.IndexOf('=');
                // -1 means no '=', 0 means an empty name; both lines are dropped.
                if (separator <= 0)
                {
                    continue;
                }
                string name = line.Substring(0, separator).Trim();
                // Trimming makes "Depth= 12.5 " give name Depth and value 12.5 (VALID), while
                // "Depth=" or "Depth=  " give an empty value and so INVALID.
                string value = line.Substring(separator + 1).Trim();
                UDPStateDataEventHandler handlers;
                // Only the lookup is locked; the delegate it returns is immutable, so handlers run
                // without the lock, and a subscription made meanwhile affects the next line, not
                // this one.
                lock (_Handlers)
                {
                    _Handlers.TryGetValue(name, out handlers);
                }
                if (handlers == null)
                {
                    continue;
                }
                UDPStateVariableData data = new UDPStateVariableData(name, value, value.Length == 0 ? UDPStateVariableState.INVALID : UDPStateVariableState.VALID);
                // Calling each delegate in turn means one handler's exception is published and the
                // others still get the line, which a single multicast call would not do.
                foreach (UDPStateDataEventHandler handler in handlers.GetInvocationList())
                {
                    try
                    {
                        handler(this, data);
                    }
                    catch (Exception exception)
                    {
                        ExceptionManager.Publish(exception);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The NMEA 0183 state data listener (port: setting UDPStateDataPort)
    /// </summary>
    public static class UDPChannelDataListenerFacade
    {
        private static readonly UDPStateDataListener _Listener = new UDPStateDataListener(AppSettingsHelper.UDPStateDataPort);

        /// <summary>
        /// Hands the state variables of these names to the channel's OnUDPStateVariableChanged
        /// </summary>
        public static void Subscribe(object channel, params string[] stateVariableNames)
        {
            _Listener.Subscribe(channel, stateVariableNames);
        }
    }

    /// <summary>
    /// The depth sounder data listener (port: setting UDPSounderDataPort)
    /// </summary>
    public static class UDPChannelSounderDataListenerFacade
    {
        private static readonly UDPStateDataListener _Listener = new UDPStateDataListener(AppSettingsHelper.UDPSounderDataPort);

        /// <summary>
        /// Hands the sounder variable of this name to the channel's OnUDPStateVariableChanged
        /// </summary>
        public static void Subscribe(object channel, string stateVariableName)
        {
            _Listener.Subscribe(channel, new string[] { stateVariableName });
        }
    }
}
