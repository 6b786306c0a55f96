/*
 * Tracks one remote client's subscription: its endpoint, the channel IDs it asked for, its update
 * rate, a completion token and an expiry time in DateTime ticks. A new subscription expires at the
 * moment it is created and stays current only through ResetExpiryTime. Equality and hashing depend
 * on the remote endpoint, so two instances for the same address and port compare equal and share a
 * ClientID.
 */
using System;
using System.Net;
using System.Collections;

namespace Torrimex.Obdatra.ChannelManager.DCS
{
    public class ClientSubscription
    {
        #region fields
        
        private ArrayList _ChannelList = new ArrayList(10);
        private int  _SubscriptionInterval   = 10;  
        private int  _UpdateRate = 1;
        private long _SubscriptionExpiryTime;

        public int AsynchronousCompletionToken;
        public readonly int ClientID;
        public readonly IPEndPoint RemoteEndPoint;
        
        #endregion
          
        public ClientSubscription(IPEndPoint remoteAddress) 
        {
            RemoteEndPoint = remoteAddress;
            _SubscriptionExpiryTime = DateTime.Now.Ticks;
            // GetHashCode returns the endpoint's hash, so ClientID equals
            // remoteEndPoint.GetHashCode(), the key the control server uses to look clients up;
            // the endpoint must not be null.
            ClientID = this.GetHashCode();

        }

        #region properties

        public int SubscriptionInterval 
        { 
            get 
            { 
                return _SubscriptionInterval; 
            } 
        }
       
        public bool IsSubscriptionExpired 
        { 
            get 
            { 
                return (_SubscriptionExpiryTime < DateTime.Now.Ticks); 
            }
        }

        public int UpdateRate 
        { 
            get
            { 
                return _UpdateRate ;
            } 
            set
            { 
                // Rates below 1, including 0 and negatives, are stored as 1.
                if (value < 1)
                {
                    value = 1;
                }
                _UpdateRate = value; 
            } 
        }
        
        #endregion

        #region Overidden methods

        public override bool Equals(object obj)
        {
            if ( obj != null)
            {
                // The same reference counts as equal before any endpoints are compared.
                if ( base.Equals(obj))
                {
                    return true; 
                }
                else if (obj is ClientSubscription)
                {
                    ClientSubscription other = (ClientSubscription)obj;
                    if (this.RemoteEndPoint != null && other.RemoteEndPoint != null &&
                        this.RemoteEndPoint.Equals(other.RemoteEndPoint))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        public override int GetHashCode()
        {
            return RemoteEndPoint.GetHashCode();
        }
        #endregion
       
        private void AddChannel(string ChannelID)
        {
            // Null and duplicate IDs are skipped.
            if (ChannelID != null && !_ChannelList.Contains(ChannelID))
            {
                _ChannelList.Add(ChannelID);
            }
        }

        public void AddChannels(string[] ChannelIDs)
        {
            foreach(string CID in ChannelIDs)
            {
                this.AddChannel(CID);
            }
        }

        public void RemoveChannel(string ChannelID)
        {
            _ChannelList.Remove(ChannelID);
        }

        public string[] GetChannelIDList()
        {
            // Returns a new array, so callers cannot alter the stored list through it.
            return _ChannelList.ToArray(typeof(string)) as string[];
        }

        public void ResetExpiryTime()
        {
            // A tick is 100 ns, so 10000001 ticks is just over one second; with the interval of
            // 10, the expiry lands about ten seconds ahead.
            _SubscriptionExpiryTime = DateTime.Now.Ticks + (10000001L*_SubscriptionInterval);
        }

        public override string ToString()
        {
            return string.Format("ID[{0}] Expired[{1}]", this.ClientID, this.IsSubscriptionExpired);
        }

    }
}
