using System.Net;
using System.Net.Sockets;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Obdatra.ChannelManager.DCS
{
    /// <summary>
    /// The IChildServer Interface is used to provide a common behaviour for communication based servers
    /// </summary>
    public interface IChildServer
    {
        /// <summary>
        /// Whenever the server thread is running or not
        /// </summary>
        /// <returns></returns>
        bool IsRunning
        {
            // The caller uses this to avoid starting a running server or stopping a stopped one.
            get  ;            
        }
        
        /// <summary>
        /// Instruct the server to start running
        /// </summary>
        void Start();
        
        /// <summary>
        /// Instruct the server to cease operations
        /// </summary>
        void Stop();

        /// <summary>
        /// get the local endpoint that the server has bound itself to
        /// </summary>
        IPEndPoint LocalEndPoint
        {
            // DataChannelServer passes the data server's value on to clients.
            get;
        }
    }
}
