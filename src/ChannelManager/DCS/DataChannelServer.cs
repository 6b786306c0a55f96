/*
 * Coordinates a control server and a data server that share one set of user channels, and keeps
 * client subscriptions keyed by client ID. Initialise starts only the control server, and the data
 * server starts on the first AddSubscription. Subscription access is serialised on the
 * dictionary's SyncRoot. KeepRunning can be read by both child servers, which receive this object,
 * and Shutdown clears it before stopping whichever servers are running.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Security.Permissions;
using Torrimex.Obdatra.ChannelManager.Channel;
using Torrimex.Toolkit.ExceptionManagement;
using System.Collections.Specialized;
using System;

namespace Torrimex.Obdatra.ChannelManager.DCS
{
    public class DataChannelServer : IDataChannelServer
    {
        #region Members
        private UserChannels _Channels;
        /// <summary>
        /// Keyed by client ID; every access locks its SyncRoot.
        /// </summary>
        private HybridDictionary _Subscriptions;          
        
        private IChildServer _DataServer;
        private IChildServer _ControlServer;
        /// <summary>
        /// Starts true and is cleared only by Shutdown.
        /// </summary>
        private bool _KeepRunning = true;
        #endregion

        /// <summary>
        /// Demands that callers of the constructor are signed with the strong name key given here,
        /// and fails the call otherwise.
        /// </summary>
        [StrongNameIdentityPermission(System.Security.Permissions.SecurityAction.Demand,
            PublicKey = "00240000048000009400000006020000002400005253413100040000010001006F1F6A263BACCEBA23AA9400DDE9354FE7779BF2CB7B79813971BCD9A66FB23692ACA9BC3786937DBF9FAC296E6C407C4EB3B71DFD8703A10311512639EF1A18B557EC1D8E2984EDA208E4C0D41B8D779552CB4795B0958EDECE2F0969A297CA6DCEA5D1A3DB09FB9CCB0D044BBDA1654CCFFDEBF8EF5A0E0DDB57885F4394C0")]
        public DataChannelServer(IPEndPoint controlLocalEndPoint, UserChannels channels)
        {
            // Sets only the initial capacity; the dictionary grows as needed.
            _Subscriptions = new HybridDictionary(5); // Arbitrary

            // Set up the two servers
            _ControlServer = new DCSControlServer(this, controlLocalEndPoint, channels);
            // The data server gets the control endpoint's address but not its port.
            _DataServer = new DCSDataServer(this, controlLocalEndPoint.Address, channels);
         
            // Reference to channels
            _Channels = channels;
        }

        public void AddSubscription(ClientSubscription client)
        {
            lock(_Subscriptions.SyncRoot)
            {
                // A second subscription with an existing ID is ignored, and the first one stays.
                if (!_Subscriptions.Contains(client.ClientID))
                {
                    _Subscriptions.Add(client.ClientID, client);
                }
            }

            // Checked outside the lock, so the data server starts lazily with the first
            // subscription.
            if(!_DataServer.IsRunning)
            {
                _DataServer.Start();
             }
        }

        public void RemoveSubscription(int clientID)
        {
            lock(_Subscriptions.SyncRoot)
            {
                // Removing the last subscription does not stop the data server, and an unknown ID
                // is ignored.
                _Subscriptions.Remove(clientID);
            }
        }

        public ClientSubscription this[int clientID]
        {
            get
            {
                lock(_Subscriptions.SyncRoot)
                {
                    // Returns null for an unknown client ID.
                    return _Subscriptions[clientID] as ClientSubscription;
                }
            }
        }

        public ClientSubscription[] Subscriptions
        {
            get
            {
                lock(_Subscriptions.SyncRoot)
                {
                    // Copies into a new array under the lock, so callers get a snapshot that later
                    // changes do not affect.
                    int Length = _Subscriptions.Count;
                    ClientSubscription[] Clients = new ClientSubscription[Length];
                    _Subscriptions.Values.CopyTo(Clients, 0);
                    return Clients;
                }
            }
        }

        public bool KeepRunning
        {
            get
            {
                return _KeepRunning;
            }
        }

        public System.Net.IPEndPoint DataServerLocalEndPoint
        {
            get
            {
                return _DataServer.LocalEndPoint;
            }
        }

        public void Initialise ()
        {         
            _ControlServer.Start();
        }

        public void Shutdown()
        {
           // Cleared before the servers are stopped. The IsRunning checks cover servers already
           // stopped and a data server that was never started.
           _KeepRunning = false;

            if (_ControlServer.IsRunning)
	            _ControlServer.Stop();

            if (_DataServer.IsRunning)
                _DataServer.Stop();
        }  
    }
}
