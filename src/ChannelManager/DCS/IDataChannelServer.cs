using System.Net;

namespace Torrimex.Obdatra.ChannelManager.DCS
{
    /// <summary>
    /// IDataChannelServer models the required behaviour for a DataChannelServer implementation
    /// </summary>
    public interface IDataChannelServer
    {
        /// <summary>
        /// this boolean flag governs the existence of the various threads that the server spins up
        /// and serves as a synchronization flag in asyncronous shared memory access
        /// </summary>
        bool KeepRunning
        {
            // DataChannelServer sets this false in Shutdown and never sets it back to true.
            get;
        }

        /// <summary>
        /// Add a new client subscription (if its not already there)
        /// and start the data server if its not already started
        /// </summary>
        /// <param name="client">client subscription information</param>
        void AddSubscription(ClientSubscription client);

        /// <summary>
        /// retrieve the end point where the server is bound to
        /// used as a way to inform clients of where the data server is "listening" and where all
        /// subscriptions should be addressed
        /// </summary>
        IPEndPoint DataServerLocalEndPoint
        {
            // Clients address their subscriptions to this endpoint.
            get;
        }

        /// <summary>
        /// remove the specified client from the list of active subscriptions
        /// </summary>
        /// <param name="ClientID">client id to remove</param>
        void RemoveSubscription(int ClientID);

        /// <summary>
        /// retrieve specific client subscription information based on a clientID
        /// </summary>
        /// <param name="ClientID">the client id for which subscription information is required</param>
        /// <returns>the clientSubscription instance - null if the client subscription id is not found</returns>
        ClientSubscription this[int ClientID]
        {
            // Null when no subscription has that ID.
            get;
        }

        /// <summary>
        /// retrieves a set of all the subscriptions currently held by the server (excluding the child server it spawns)
        /// used for a serialization of server state (for inspection and testing)
        /// </summary>
        /// <returns>array of client subscription instances</returns>
        ClientSubscription[] Subscriptions
        {
            // DataChannelServer returns a fresh copy, so changing the array does not affect the
            // server.
            get;
        }
    }
}
