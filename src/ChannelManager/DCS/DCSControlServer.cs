/*
 * Runs a UDP control endpoint through which remote clients subscribe to channel updates with a
 * small HTTP-like text protocol. Start launches one background thread that binds a non-blocking
 * socket and, while the parent's KeepRunning holds, waits up to 200 ms in Socket.Select. Readable
 * data is drained and each datagram answered, while a quiet wait triggers expiry notices instead.
 * Each datagram's headers are parsed into upper-cased pairs and dispatched on the Action header.
 * Subscriptions are kept by the parent controller, keyed by the remote endpoint's hash code, and
 * every reply is written through one reused ASCII StreamWriter.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.ChannelManager;
using Torrimex.Obdatra.ChannelManager.Channel;
using Torrimex.Obdatra.Logging;

namespace Torrimex.Obdatra.ChannelManager.DCS
{
    internal class DCSControlServer : IChildServer
    {
        /// <summary>
        /// Starting size of the receive buffer and starting capacity of the reply stream; both can
        /// grow beyond it.
        /// </summary>
        public const int RX_BUFFER_SIZE = 2048;
        /// <summary>
        /// One writer serves every reply: GetInitialisedStream rewinds it, and each sender passes
        /// the stream position as the byte count, so leftover bytes from an earlier, longer reply
        /// are not sent.
        /// </summary>
        private StreamWriter _message = new StreamWriter( new MemoryStream( RX_BUFFER_SIZE ), Encoding.ASCII);
        /// <summary>
        /// Counter written as the ACP value of expiry notices, advanced by one per notice.
        /// </summary>
        private int _ACT = 0;
        private IDataChannelServer _ParentController;
        private Thread _Thread;
        private byte[] _MessageBuffer;
        private ISystemChannels _Channels;
        private IPEndPoint _LocalEndpoint;

        /// <summary>
        /// Only stores its arguments; the socket is created and bound on the control thread that
        /// Start launches.
        /// </summary>
        public DCSControlServer(IDataChannelServer parent,IPEndPoint serverLocalEndpoint, Channel.UserChannels channels)
        {
            _ParentController = parent;
            _LocalEndpoint = serverLocalEndpoint;
            _MessageBuffer = new byte[ DCSControlServer.RX_BUFFER_SIZE];
            _Channels = channels;
        }

        public DCSControlServer(IDataChannelServer parent, string localIPAddress, int port, Channel.UserChannels channels)
            : this(parent, new IPEndPoint(IPAddress.Parse(localIPAddress), port), channels)
        {
        }

        private void DCSControlThread()
        {
            ThreadMonitor.LogThreadID(Thread.CurrentThread);
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                SocketManager.Instance.RegisterSocket(socket);
                socket.Bind(LocalEndPoint);
                socket.Blocking = false;
                // Read in the Actual Port and IP address because the port may have been port O.
                _LocalEndpoint = socket.LocalEndPoint as IPEndPoint;
                DCSDataServer.TraceLogFilter.WriteLine(TraceLevel.Info, "DCS(Control) Address {0}:{1}",  LocalEndPoint.Address,LocalEndPoint.Port ); 
                try
                {
                    // Socket.Select removes sockets that are not ready from the list, so the
                    // single socket is put back whenever the list is empty.
                    ArrayList  list = new ArrayList(1);
              
                    while (_ParentController.KeepRunning )
                    {
                        // ThreadInterruptedException and ThreadAbortException are rethrown so the
                        // thread can end; any other error is published and the loop carries on.
                        try
                        {
                            if (list.Count == 0)
                            {
                                list.Add(socket);
                            }
                            // The timeout is in microseconds: 200000 is 200 ms.
                            Socket.Select(list, null, null, 200000);
                            // A non-empty list means data is waiting, while an empty one means the
                            // wait timed out. Expiry checks therefore run only after a quiet
                            // interval and are put off while datagrams keep arriving.
                            if (list.Count > 0)
                            {
                                ProcessRxControlMessage(list[0] as Socket);
                            }
                            else
                            {
                                CheckForExpiredClients(socket);
                            }
                        }
                        catch (System.Threading.ThreadInterruptedException ){throw;}
                        catch (System.Threading.ThreadAbortException){throw;}
                        catch (Exception ex)
                        {
                            //error trace and skip exception
                            ExceptionManager.Publish(new ChannelManagerException("NCS : Control Server error", ex));
                        }
                    }
                }
                finally
                {
                    // If the server is still meant to be running here, the loop ended through an
                    // exception rather than a stop request, so the shutdown is reported.
                    if (_ParentController.KeepRunning )
                    {
                        ExceptionManager.Publish(new ChannelManagerException("NCS Control Server shutdown unexpectidly"));
                    }
                    SocketManager.Instance.UnregisterSocket(socket);
                    // Errors while shutting down are ignored so that Close is still attempted.
                    try{socket.Shutdown(SocketShutdown.Both);}catch{}
                    try{socket.Close();}catch{}
                }    
            }
        }

        /// <summary>
        /// Grows the shared buffer, with 100 bytes of slack, when the pending data does not fit,
        /// and never shrinks it. Asking for 3000 bytes with a 2048-byte buffer replaces it with a
        /// 3100-byte one and discards the old contents.
        /// </summary>
        private byte[] GetRxBuffer(int LengthRequired)
        {
            if (_MessageBuffer.Length < LengthRequired)
            {
                _MessageBuffer = new byte[LengthRequired + 100];
            }
            return _MessageBuffer;
        }

        internal void ProcessRxControlMessage(Socket sock)
        {
            EndPoint remoteEndpoint = new IPEndPoint(IPAddress.Any, 0);
            // Available counts the queued bytes, so sizing the buffer by it fits the next
            // datagram; each ReceiveFrom takes one datagram, and the loop runs until the queue is
            // empty.
            while (sock.Available > 0)
            {
                try
                {
                    int recv = sock.ReceiveFrom(GetRxBuffer(sock.Available), ref remoteEndpoint);

                    MemoryStream ms = new MemoryStream(_MessageBuffer, 0, recv, false);
                    ms.Position = 0;
                    StreamReader stream = new StreamReader(ms, Encoding.ASCII); 
                    // Header parsing consumes lines up to the blank separator and leaves the body
                    // in the same reader for the XML channel list.
                    ProcessMessageHeaders(ParseMessageHeaders(stream), stream, remoteEndpoint as IPEndPoint, sock);
                }
                catch (System.Net.Sockets.SocketException e)
                {
                    string message = string.Format("NCS : Failed to receive NCS control message {0}", remoteEndpoint);
                    ExceptionManager.Publish(new ChannelManagerException(message, e));
                }
            }
        }

        /// <summary>
        /// Accepts only a first line that, upper-cased, is exactly POST * NCS/1.1. Header lines are
        /// then read until a blank line or the end. Each Name: value line is split at its first
        /// colon, trimmed and upper-cased, and a repeated name keeps its last value, so "updaterate
        /// : 500" becomes UPDATERATE = 500. Lines with no colon, or a colon at the start, are
        /// skipped. The result is null if the first line is wrong or no header line was stored.
        /// </summary>
        private IDictionary ParseMessageHeaders(TextReader input)
        {
            string line = null;
            IDictionary retval = null;
            string top = input.ReadLine();
            if (top != null)
            {
                top = top.ToUpper();
            }
            if (top != null && top.Equals("POST * NCS/1.1"))
            {
                while ((line = input.ReadLine()) != null)
                {
                    if (line.Length == 0)
                        break;
                    int i = line.IndexOf(':', 0);
                    if (i > 0)
                    {
                        if (retval == null)
                        {
                            retval = new ListDictionary();
                        }
                        string[] split = new string[]{line.Substring(0,i).Trim(),line.Substring(i+1,line.Length-(i+1)).Trim()}; 
                        retval[split[0].ToUpper()] = split[1].ToUpper();
                    }
                }
            }
            else
            {
                // The rest of the message is read and traced together with the rejected first
                // line.
                DCSDataServer.TraceLogFilter.WriteLine(TraceLevel.Warning,
                    "NCS: Control server invalid request {0}\r\n Message Body:{1} ",
                    top,
                    input.ReadToEnd());
            }
            return retval;
        }

        /// <summary>
        /// Takes the parent's current subscriptions and, for each expired one, logs it and sends an
        /// expiry notice; the subscription is not removed here.
        /// </summary>
        private void CheckForExpiredClients(Socket sock)
        {
            ClientSubscription[] clients = _ParentController.Subscriptions;

            for (int i = 0; i < clients.Length; i++)
            {
                if ( clients[i].IsSubscriptionExpired)
                {
                    DCSDataServer.TraceLogFilter.WriteLine(TraceLevel.Warning,
                        "NCS : Control Client Subscription Expired Client[{0}] Address[{1}:{2}]",
                        clients[i].ClientID,
                        clients[i].RemoteEndPoint.Address,
                        clients[i].RemoteEndPoint.Port);   
             
                    SendExpiredMessage(sock, clients[i]);
                }
            }
        }
        
        /// <summary>
        /// Header values arrive upper-cased, which is why actions are compared with upper-case
        /// text. A null header, from a bad first line or no headers, is dropped without any reply.
        /// </summary>
        private void ProcessMessageHeaders(IDictionary header, StreamReader data, IPEndPoint remoteEndPoint, Socket replySocket)
        {
            if (header == null)
            {
                return;
            }

			string action = header["ACTION"] as string;
            string asynchronousChannelTokenString = header["ACP"] as string;
            string updateRateString = header["UPDATERATE"] as string;

            // Clients are keyed by the endpoint's hash code, the same value ClientSubscription
            // uses for ClientID.
            ClientSubscription client = _ParentController[remoteEndPoint.GetHashCode()];
            bool  isSubscribed = (client != null);

            if (action == "SUBSCRIBE")
            {
                int updateRate;
                int asyncTokenRequested;
                string[] channelIds;
                // UpdateRate and ACP must both parse as invariant-culture integers, and the body
                // must hold a Channels element. The body is read only if both numbers parse, and
                // any failure falls through to the bad request reply.
                if ( int.TryParse(updateRateString, NumberStyles.Integer, CultureInfo.InvariantCulture, out updateRate)
                    && int.TryParse(asynchronousChannelTokenString, NumberStyles.Integer, CultureInfo.InvariantCulture, out asyncTokenRequested)
                    && ParseChannelsRequestedXML(data,out channelIds) )
                {
                    string[] rejectedChannelNames;
                    // Unknown IDs are set to null in channelIds, and AddChannel skips nulls, so
                    // rejected channels never join the subscription; the returned count is not
                    // used.
                    CheckForRejectedChannels(channelIds, out rejectedChannelNames);
                    // A subscribe from an endpoint that is already known updates that subscription
                    // in place and gets an UpdateSubscription reply instead of Subscribe.
                    if ( client == null)
                    {   
                        client = new ClientSubscription(remoteEndPoint);
                    }
                    client.AsynchronousCompletionToken = asyncTokenRequested;
                    client.UpdateRate = updateRate;
                    client.AddChannels(channelIds);
                      
                    // The reply goes out before the expiry is pushed ahead and before a new
                    // subscription is registered with the parent.
                    SendSubscriptionResponse(replySocket,client, !isSubscribed, rejectedChannelNames);
                    client.ResetExpiryTime();
                    if ( ! isSubscribed)
                    {
                        // register the new subscription
                        _ParentController.AddSubscription(client);
                    }
                    return;
                }
            }
            else if (action == "UPDATESUBSCRIPTION")
            {
                int asyncTokenRequested;
                // Needs an existing client and a valid ACP; only the token and the expiry are
                // refreshed, while the channels and update rate stay as they were.
                if (client != null && int.TryParse(asynchronousChannelTokenString, NumberStyles.Integer, CultureInfo.InvariantCulture, out asyncTokenRequested))
                {
                    client.AsynchronousCompletionToken = asyncTokenRequested;
                    SendSubscriptionResponse(replySocket,client, false,null);
                    client.ResetExpiryTime();
                    return;
                } 
            }
            else if (action == "UNSUBSCRIBE")
            {
                // Unsubscribing an unknown endpoint is ignored, and, like a successful
                // unsubscribe, it gets no reply.
                if (isSubscribed)
                {
                    _ParentController.RemoveSubscription(remoteEndPoint.GetHashCode());
                    DCSDataServer.TraceLogFilter.WriteLine(TraceLevel.Info,
                        "NCS : Control Client UnSubscribed Client[{0}] Address[{1}:{2}]",
                        client.ClientID,
                        client.RemoteEndPoint.Address,
                        client.RemoteEndPoint.Port); 
                }
                return;
            }
            // Reached for an unknown or missing action, an unparsable SUBSCRIBE, or an
            // UPDATESUBSCRIPTION from an unknown client or with a bad ACP.
            DCSDataServer.TraceLogFilter.WriteLine(TraceLevel.Error, "NCS : Invalid client request received. Action:[{0}]",action);
            // For an unknown sender, a temporary subscription carries the endpoint for the reply
            // and is not registered.
            SendBadRequestResponse (replySocket, client ?? new ClientSubscription(remoteEndPoint));
        }

        /// <summary>
        /// Parse out the list of channels the client application want to receive Async updates on.
        /// </summary>
        private bool ParseChannelsRequestedXML(StreamReader Message, out string [] ChannelIDs)
        {
           
            // Success needs a Channels start or end tag to be seen, and every Name element is
            // collected wherever it sits. DTDs are refused and no resolver is set, so a document
            // with a DTD throws, is published, and yields false with null IDs.
            bool FoundChannelList = false;
            ArrayList channelIDs = new ArrayList(10);
            try
            {
                XmlTextReader reader = new XmlTextReader(Message);

                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.XmlResolver = null;
                reader.WhitespaceHandling = WhitespaceHandling.None;               
                // MoveToContent stops on the root element and the first Read moves past it, so a
                // root Channels start tag is never visited; its end tag is why EndElement also
                // sets the flag. For <Channels><Name>A</Name></Channels> the result is ["A"] and
                // true.
                reader.MoveToContent();
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                        {
                            if (reader.Name == "Name")
                            {
                                // ReadString takes the element's text and stops at its end tag.
                                string channelId = reader.ReadString();
                                channelIDs.Add(channelId);
                            }
                            else if ( reader.Name == "Channels")
                            {
                                FoundChannelList = true;
                            }
                            break;
                        }
                        case XmlNodeType.EndElement:
                        {
                            if (reader.Name == "Channels")
                            {
                                FoundChannelList = true;
                            }
                            break;
                        }
                    }
                }
                ChannelIDs = channelIDs.ToArray(typeof(string)) as string[];
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                ChannelIDs = null;
                FoundChannelList = false;
            }
            return FoundChannelList;
        }


        /// <summary>
        /// Build a response in raw format because the VC has a habbit of modifing the individual data members.
        /// </summary>
        private void SendSubscriptionResponse(Socket ReplySocket, ClientSubscription client, bool IsNewSubscription, string[] RejectedChannelNames)
        {
            // Header lines come first, followed by two blank lines. Only a new subscription gets
            // the XML list of rejected names, with the nulls for accepted channels skipped.
            // MAX-AGE carries SubscriptionInterval, which stays at 10.
            StreamWriter message = GetInitialisedStream();

    		message.WriteLine("NCS/1.1 200 Ok");
            message.WriteLine("ACP: {0}",client.AsynchronousCompletionToken);
            message.WriteLine("UpdateRate: {0}",client.UpdateRate);
		    message.WriteLine("NCSServer: {0}",_LocalEndpoint);
		    message.WriteLine("CACHE_CONTROL: MAX-AGE = {0}",client.SubscriptionInterval);

            if (IsNewSubscription)
            {
                message.WriteLine("Action: Subscribe");
            }
            else
            {
                message.WriteLine("Action: UpdateSubscription");
            }      
            message.WriteLine("");
            message.WriteLine("");
           
            if (IsNewSubscription)
            {
                // Only send back rejected channels if the client has just started subscribing to DCS.
                message.WriteLine("<RejectedChannels  xmlns=\"http://www.torrimex.com/marine/IBN/Schema/NCSDataSchema.xsd\">");
                if (RejectedChannelNames != null && RejectedChannelNames.Length > 0)
                {
                    foreach(string str in RejectedChannelNames)
                    {
                        if (str != null)
                        {
                            message.WriteLine("<Name>{0}</Name>",str);
                        }
                    }
                }
                message.WriteLine("</RejectedChannels>");
            }
            message.Flush();
            try
            {
                // GetBuffer returns the whole backing array, so the count is taken from the stream
                // position that Flush left at the end of this message.
                ReplySocket.SendTo(
                    ((message.BaseStream as MemoryStream).GetBuffer()),
                    (int)message.BaseStream.Position,
                    SocketFlags.None,
                    client.RemoteEndPoint);
                if ( IsNewSubscription)
                {
                    DCSDataServer.TraceLogFilter.WriteLine(TraceLevel.Info,
                        "NCS Subscription [New]  Subscribed ID:{0} UpdateRate:{1}Hz Address:{2}:{3}", 
                        client.ClientID,
                        client.UpdateRate/1000,
                        client.RemoteEndPoint.Address,
                        client.RemoteEndPoint.Port); 
                }
                else
                {
                    DCSDataServer.TraceLogFilter.WriteLine(TraceLevel.Info,
                        "NCS Subscription [Update] Subscribed ID:{0} UpdateRate:{1}Hz Address:{2}:{3}", 
                        client.ClientID,
                        client.UpdateRate/1000,
                        client.RemoteEndPoint.Address,
                        client.RemoteEndPoint.Port);
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                string errorMessage = string.Format("NCS : NCS Control server Client Subscription [{0}]Failed",IsNewSubscription?"New":"Update");
                ExceptionManager.Publish(new ChannelManagerException(errorMessage, e));
                // A failed send removes the subscription from the parent, keyed by the endpoint's
                // hash code.
                _ParentController.RemoveSubscription(client.RemoteEndPoint.GetHashCode());
            }
        }

        /// <summary>
        /// The ACP here comes from the server's own counter rather than the client's token, and no
        /// body follows the headers.
        /// </summary>
        private void SendExpiredMessage(Socket sock, ClientSubscription client)
        {
            StreamWriter message = GetInitialisedStream();

            message.WriteLine("NCS/1.1 {0} {1}",200,"Ok");
		    message.WriteLine("ACP: {0}",_ACT++);
		    message.WriteLine("Server: {0}:{1}",LocalEndPoint.Address,LocalEndPoint.Port);
		    message.WriteLine("Action: {0}","Expired");
		    message.WriteLine("");
		    message.WriteLine("");
		    message.Flush();

            try
            {
                sock.SendTo(
                    ((message.BaseStream as MemoryStream).GetBuffer()),
                    (int)message.BaseStream.Position,
                    SocketFlags.None,
                    client.RemoteEndPoint);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                string str = string.Format("NCS : Failed to send control message to client {0}",client.RemoteEndPoint);
                ExceptionManager.Publish(new ChannelManagerException(str, e));
            }
        }

        /// <summary>
        /// Sends a 400 reply, headers only, to the client's endpoint; a send failure is published
        /// and nothing else changes.
        /// </summary>
        private void SendBadRequestResponse(Socket ReplySocket, ClientSubscription client)
        {
            StreamWriter message = GetInitialisedStream();

            message.WriteLine("NCS/1.1 {0} {1}",400,"Bad Request");
		    message.WriteLine("Server: {0}:{1}",LocalEndPoint.Address,LocalEndPoint.Port);
		    message.WriteLine("Action: {0}","Error");
		    message.WriteLine("");
		    message.WriteLine("");
		    message.Flush();
            try
            {
                ReplySocket.SendTo(
                    ((message.BaseStream as MemoryStream).GetBuffer()),
                    (int)message.BaseStream.Position,
                    SocketFlags.None,
                    client.RemoteEndPoint);
            }
            catch(SocketException e)
            {
                string str = string.Format("NCS : Failed to send control message error response to client");
                ExceptionManager.Publish(new ChannelManagerException(str, e));
            }
        }

        #region IChildServer Members

        public bool  IsRunning
        {
            get
            {
                return (_Thread!=null)?_Thread.IsAlive:false; 
            }
        }


        /// <summary>
        /// Locking this makes Start and Stop exclusive; once a thread has been created, further
        /// calls do nothing while _Thread is set.
        /// </summary>
        public void Start()
        {
            lock(this)
            {
                if (_Thread == null)
                {
                    _Thread = new Thread(new ThreadStart(DCSControlThread));
                    _Thread.Name = "DCS(Control)";
                    _Thread.IsBackground = true;
                    _Thread.Start();
                }
          }
        }

        public void Stop()
        {
            lock(this)
            {
                ThreadKiller.Kill(ref _Thread);
            }
        }

        #endregion


        #region Properties

        /// <summary>
        /// Once the thread has bound the socket, this holds the endpoint actually bound, including
        /// a system-chosen port; before that it is the configured one.
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            get
            {
                return _LocalEndpoint;
            }
        }

        #endregion
       
        /// <summary>
        /// Rewinds the shared writer without truncating it; each sender flushes before reading
        /// Position, so the position marks exactly its own bytes.
        /// </summary>
        private StreamWriter GetInitialisedStream()
        {
            _message.BaseStream.Position = 0;
            return _message;
        }
        /// <summary>
        /// Changes the caller's array: each ID for which _Channels.GetChannelID gives null is moved
        /// to the same index of RejectedChannels and nulled in ChannelIDs. For ["A","X"] with X
        /// unknown, ChannelIDs becomes ["A",null], RejectedChannels becomes [null,"X"], and the
        /// count is 1. Null or empty input leaves RejectedChannels null and returns 0.
        /// </summary>
        private int CheckForRejectedChannels(string[] ChannelIDs, out string[] RejectedChannels)
        {
            int rejectedCount = 0;
            RejectedChannels = null;

            if (ChannelIDs != null && ChannelIDs.Length > 0)
            {
                RejectedChannels = new string[ChannelIDs.Length];
                for(int i = 0; i < ChannelIDs.Length; i++)
                {
                    if (_Channels.GetChannelID(ChannelIDs[i]) == null)
                    {
                        RejectedChannels[i] = ChannelIDs[i];
                        ChannelIDs[i] = null;
                        rejectedCount++;
                    }
                }
            }
            return rejectedCount;
        }


    }
}
