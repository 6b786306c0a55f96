/*
 * Runs a background thread that, about once a second, sends the current values of each client's
 * requested channels over UDP to every unexpired subscription held by the parent controller. Start
 * creates the thread once. The thread binds a non-blocking datagram socket and loops while the
 * parent's KeepRunning is true. For each client it builds a message in one shared, reused
 * memory-backed writer: a text header followed by an XML list of channels with name, type, units
 * and value. A socket error for one client publishes an exception and drops that subscription, and
 * the socket is unregistered and closed when the loop ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.ChannelManager.Channel;
using Torrimex.Obdatra.Logging;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Obdatra.TraceLoggingFilters;

namespace Torrimex.Obdatra.ChannelManager.DCS
{
	/// <summary>
	/// Summary description for DCSDataServer.
	/// </summary>
	public class DCSDataServer : IChildServer
	{
		private Thread _Thread;
		private IDataChannelServer _ParentController;
		private readonly UserChannels _UserChannels;		
		/// <summary>
		/// Quick reference of the channels within the system
		/// </summary>
		private ChannelBase[] _UserChannelArray = null;

		/// <summary>
		/// The array is built from _UserChannels on the first read and then reused, so it holds the
		/// channels present at that moment.
		/// </summary>
		private ChannelBase[] UserChannelArray
		{
			get
			{
				if (_UserChannelArray == null)
				{
					_UserChannelArray = new ChannelBase[this._UserChannels.Count];
					this._UserChannels.CopyTo(_UserChannelArray, 0);
				}
				return _UserChannelArray;
			}
		}

		private IPEndPoint _LocalEndPoint = new IPEndPoint(IPAddress.Any, 0);

		public static TraceLogFilter TraceLogFilter = TraceLogFilters.NCSServer;

		/// <summary>
		/// This one writer and buffer is reused for every message. The stream grows past 256 bytes
		/// as needed, and ASCII encoding turns any non-ASCII character into '?'.
		/// </summary>
		private StreamWriter _Message = new StreamWriter(new MemoryStream(256), System.Text.Encoding.ASCII);

		/// <summary>
		/// Read once when the type is initialised. When true, channels whose value is null still
		/// get a Channel element.
		/// </summary>
		private static bool _OutputUnavailableChannels = AppSettingsHelper.NCSOutputUnavailableChannels;

		public DCSDataServer(IDataChannelServer parent, IPAddress localAddress, UserChannels channels)
		{
			_ParentController = parent;
			_LocalEndPoint.Address = localAddress;
			_UserChannels = channels;
		}

		public void DCSServerThread()
		{
			ThreadMonitor.LogThreadID(Thread.CurrentThread);
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			SocketManager.Instance.RegisterSocket(socket);

			try
			{
				socket.Bind(LocalEndPoint);
				socket.Blocking = false;
				_LocalEndPoint = socket.LocalEndPoint as IPEndPoint;

				while (_ParentController.KeepRunning)
				{
					try 
					{
						// The sleep comes first, so the first send happens about a second after
						// start and KeepRunning is checked roughly once per second.
						Thread.Sleep(1000);
						ClientSubscription[] clients = _ParentController.Subscriptions;

						if (clients != null && clients.Length > 0)
						{
							for ( int i=0; i < clients.Length; i++)
							{								
								ClientSubscription client = clients[i];

								// Make sure that this subscription has not expired before trying
								// to send data to it - == is a bit backwards but we dont want a
								// reference problem here
								if (client.IsSubscriptionExpired == false)
								{
									int numChannels=0;
									string[] clientChannels = client.GetChannelIDList();
									IChannel[] channels = new IChannel[clientChannels.Length];
									for (int j=0; j < clientChannels.Length; j++)
									{
										channels[j] = _UserChannels.GetChannelID(clientChannels[j]);
									}
									// This equals the number of requested IDs whatever the lookups
									// returned, so only an empty request list skips the send.
									numChannels = channels.Length;

									if (numChannels > 0)
									{
										int bytesSent;

										try
										{
											bytesSent = SendDataToClient(socket, client, channels, numChannels);
											TraceLogFilter.WriteLine(TraceLevel.Verbose, "Sent {0} bytes.", bytesSent);
										}
										catch (SocketException ex)
										{
											string message = string.Format("NCS : NCS Data Server failed to update client {0}", client.RemoteEndPoint);
											ExceptionManager.Publish(new ChannelManagerException(message, ex));
											// Subscriptions are keyed by the hash code of the
											// client's remote endpoint.
											_ParentController.RemoveSubscription(client.RemoteEndPoint.GetHashCode());
										}
									}
								}
							}
						}
					}
					catch (ThreadAbortException)
					{
						// Returning here still runs the finally block, so the socket is
						// unregistered and closed.
						return;
					}
					catch (ThreadInterruptedException)
					{
						return;
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(new ChannelManagerException("NCS : Data Server thread error", ex));
					}
				}
			}
			finally
			{
				if (socket != null)
				{
					SocketManager.Instance.UnregisterSocket(socket);

					// try to gracefully shutdown/close the listner socket
					// Swallow all exceptions as there's nothing we can do anway
					try
					{
						socket.Shutdown(SocketShutdown.Both);
					}
					catch
					{}
					try
					{
						socket.Close();
					}
					catch
					{}
					socket = null;
				}
			}
		}

		public bool IsRunning
		{
			get{return _Thread != null && _Thread.IsAlive;}
		}

		public void Start()
		{
			lock(this)
			{
				// A second Start while a thread object exists does nothing.
				if (_Thread == null)
				{
					_Thread = new Thread(new ThreadStart(DCSServerThread));
					_Thread.Name = "DCS(Data)";
					_Thread.IsBackground = true; // Thread should die automatically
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

		public IPEndPoint LocalEndPoint
		{
			get {return _LocalEndPoint;}
		}

		private int SendDataToClient(Socket server, ClientSubscription client, IChannel[] channels, int numChannels)
		{
			if (numChannels == 0 || channels == null || channels.Length == 0)
				return 0;

			IPEndPoint localIPEndPoint = server.LocalEndPoint as IPEndPoint;
			StreamWriter file = GetInitialisedStream();
			file.WriteLine("NCS/1.1 200 Ok");
			file.WriteLine("Action: Data");
			file.WriteLine("NCSServer: {0}", localIPEndPoint);
			file.WriteLine("");
			file.WriteLine("");
			file.WriteLine("<Channels  xmlns=\"http://www.vesselsoft.example/marine/IBN/Schema/NCSDataSchema.xsd\">");
			for (int i=0; i < numChannels; i++)
			{
				IChannel chan = channels[i];
				object currentValue = chan.CurrentValue;
				// An unavailable channel gets only its Name and an empty Value element.
				if (currentValue != null || _OutputUnavailableChannels == true)
				{
					file.WriteLine("<Channel>");
					if (chan.IsAvailable)
					{
						string type;
						// For example, a byte or ushort value is typed "i4", a uint "i8", and a
						// float "double". Any unlisted type uses its full CLR name, such as
						// "System.DateTime".
						if (currentValue is short || currentValue is byte || currentValue is ushort)
							type = "i4";
						else if (currentValue is int || currentValue is long || currentValue is uint || currentValue is ulong)
							type = "i8";
						else if (currentValue is float || currentValue is double || currentValue is decimal)
							type = "double";
						else if (currentValue is string)
							type = "string";
						else if (currentValue is bool)
							type = "bool";
						else
							type = currentValue.GetType().ToString();

						file.WriteLine("<{0}>{1}</{0}>", "Name", chan.ChannelID);
						file.WriteLine("<{0}>{1}</{0}>", "Type", type);

						if(chan.ChannelUnitInfo != null)
							file.WriteLine("<{0}>{1}</{0}>", "Units", chan.ChannelUnitInfo.MeasurmentInvariantNCSUnitString);
						else
							file.WriteLine("<{0}>{1}</{0}>", "Units", "Unknown");

						//bool values are Y or N which need to be 1 or 0.
						if (chan.CurrentValue is bool)
						{
							file.WriteLine("<{0}>{1}</{0}>", "Value", chan.CurrentValue.Equals(true) ? "1" : "0");
						}							
						else if (chan.CurrentValue is string)
						{
							string chanValue = (string) chan.CurrentValue;
							// For waypoint channels, the first part is a number so ignore anything after that
							if (chan.ChannelID == "Nav.Waypoint.Next.Name" || chan.ChannelID == "Nav.Waypoint.Prev.Name")
							{
								// For example, "12: Harbour" becomes "12". A value without ": " is
								// sent unchanged.
								int pos = chanValue.IndexOf(": ");
								if (pos != -1)
									chanValue = chanValue.Substring(0, pos);
							}
							// Remove any commas from the channel value
							else if (chanValue.IndexOf(',') != -1)
							{
								// For example, "A,B" becomes "A B".
								chanValue = chanValue.Replace(',',' ');								
							}

							// Escape turns characters such as < and & into XML entities so the
							// value cannot break the surrounding markup.
							file.WriteLine("<{0}>{1}</{0}>", "Value", System.Security.SecurityElement.Escape(chanValue));
						}
						else
						{							
							file.WriteLine("<{0}>{1}</{0}>", "Value", chan.CurrentValue);
						}
					}
					else
					{
						file.WriteLine("<{0}>{1}</{0}>", "Name", chan.ChannelID);
						file.WriteLine("<Value/>");
					} 
					file.WriteLine("</Channel>");
				}
			}
			file.WriteLine("</Channels>");
			file.WriteLine("");
			file.Flush();

			// GetBuffer returns the whole underlying array, which may hold leftover bytes from a
			// longer earlier message. Position marks where this message ends, so only those len
			// bytes are sent.
			byte[] buff = ((MemoryStream)file.BaseStream).GetBuffer();
            int len = (int) file.BaseStream.Position;
            int bytesSent = server.SendTo(buff, len , SocketFlags.None, client.RemoteEndPoint);

			if (TraceLogFilter.TraceSwitch.Level == TraceLevel.Verbose)
			{
				// At verbose tracing, each send overwrites NCS.txt in the current directory with
				// the latest message.
				using (FileStream outFile = File.Open("NCS.txt", FileMode.Create))
				{
					outFile.Write(buff, 0, len);
				}
			}

			return bytesSent ;
		}

		private StreamWriter GetInitialisedStream()
		{
			// The stream is rewound but not truncated. This is correct only because callers send
			// just up to Position.
			_Message.BaseStream.Position = 0;
			return _Message;
		}
	}
}
