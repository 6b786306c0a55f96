using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using Torrimex.Obdatra.Logging;

namespace Torrimex.Obdatra.Common
{
    /// <summary>
    /// Logs the server threads as they start
    /// </summary>
    public static class ThreadMonitor
    {
        public static void LogThreadID(Thread thread)
        {
            TraceLogFilter.Default.WriteLine(TraceLevel.Info, "Thread [{0}] started, ID {1}", thread.Name, thread.ManagedThreadId);
        }
    }

    /// <summary>
    /// Stops a server thread whose parent has stopped running. .NET has no Thread.Abort: a thread that does not end
    /// by itself at once is interrupted in its wait, then waited for; either way it is forgotten.
    /// </summary>
    public static class ThreadKiller
    {
        public static void Kill(ref Thread thread)
        {
            if (thread != null)
            {
                if (!thread.Join(500))
                {
                    thread.Interrupt();
                    thread.Join(5000);
                }
                thread = null;
            }
        }
    }

    /// <summary>
    /// Keeps track of the sockets the server threads hold open
    /// </summary>
    public class SocketManager
    {
        public static readonly SocketManager Instance = new SocketManager();

        private readonly List<Socket> _Sockets = new List<Socket>();

        public void RegisterSocket(Socket socket)
        {
            lock (_Sockets)
            {
                _Sockets.Add(socket);
            }
        }

        public void UnregisterSocket(Socket socket)
        {
            lock (_Sockets)
            {
                _Sockets.Remove(socket);
            }
        }
    }
}
