/*
 * Builds and keeps the registry of data channels on the master node: system channels of NMEA 0183,
 * NMEA 2000, application-calculated, arithmetic and constant types, plus user channels that either
 * wrap one system channel or select among several sources. The static constructor creates the
 * single instance. Its constructor calls Initialize, which loads the failover and attribute
 * datasets, caches vessel settings, may start a data channel server over the user channels, and
 * then has CreateChannels register every channel so that each selector or arithmetic channel is
 * added after the channels it reads. Public methods then look channels up by ID, push constant,
 * variation and app-calculated values into them, attach observers and build client snapshots
 * grouped from the failover data. Shutdown stops the server, unregisters the calculation callbacks
 * kept in a hashtable and disposes the system channels.
 */
namespace Torrimex.Obdatra.ChannelManager
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Reflection;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Security.Permissions;
    using System.Text;
        
    using Torrimex.Obdatra.ChannelManager.Channel;
    using Torrimex.Obdatra.ChannelManager.Channel.ArithmeticCalculation;
    using Torrimex.Obdatra.ChannelManager.ChannelConfig;
    using Torrimex.Obdatra.ChannelManager.DCS;
    using Torrimex.Obdatra.ClientChannels;
    using Torrimex.Obdatra.Common;
    using Torrimex.Obdatra.Common.UnitConversion;
    using Torrimex.Obdatra.ConfigurationResources;
    using Torrimex.Obdatra.DataCaching;
    using Torrimex.Obdatra.EventMediator;
    using Torrimex.Obdatra.EventMediatorInterface;
    using Torrimex.Obdatra.EventMediatorPublishableEvents;
    using Torrimex.Obdatra.Geo;
    using Torrimex.Obdatra.Logging;
    using Torrimex.Obdatra.SetupProperties;
    using Torrimex.Obdatra.SimNetInterface;
    using Torrimex.Obdatra.SingletonManagement;
    using Torrimex.Obdatra.TraceLoggingFilters;
    using Torrimex.Toolkit.ExceptionManagement;
    using Torrimex.Toolkit.NetworkTools;
    using System.Net;
    using System.Net.NetworkInformation;

    /// <summary>
    /// A registry for individual <see cref="Channel"/> 
    /// This is a singleton class.
    /// </summary>  
    public class ChannelManager
    {
        /// <summary>
        /// Public and static so other classes can write through the same trace filter; the
        /// constructor reports completion through it and PopulateClientChannels reports channels it
        /// could not copy.
        /// </summary>
        public static TraceLogFilter TraceLogFilter = Torrimex.Obdatra.TraceLoggingFilters.TraceLogFilters.ChannelManager;
        /// <summary>
        /// Assigned once by the static constructor; Instance returns it with no null check, so
        /// every caller depends on that constructor having finished without throwing.
        /// </summary>
        private static ChannelManager _Instance;
        /// <summary>
        /// Concrete channels returned by ChannelBuilder. The Depth+Keel calculation reads
        /// Const.Draft directly from here. Shutdown and Dispose set it to null after disposing it.
        /// </summary>
        private SystemChannels _SystemChannels;
        /// <summary>
        /// Facades and selector channels keyed by ID. AddSystemChannel adds a facade here for each
        /// system channel it builds, and the data channel server is handed this same container.
        /// </summary>
        private UserChannels _UserChannels;
        /// <summary>
        /// Rebuilt from the user channels on every GetClonedClientChannels call; GetSnapshot reads
        /// whatever that call last left in it.
        /// </summary>
        private ClientChannelContainer _ClientChannels;
        /// <summary>
        /// Failover dataset loaded in Initialize; GetUserChannelGroup reads its SystemChannels and
        /// UserToSystemChannelMap tables.
        /// </summary>
        private ChannelFailoverConfig _ChannelFailoverConfig;
        /// <summary>
        /// Attribute dataset loaded in Initialize; it supplies the per-channel attribute
        /// dictionaries given to facades, display abbreviations, multi-instance flags and instance
        /// IDs.
        /// </summary>
        private ChannelAttributes _ChannelAttributes;
        /// <summary>
        /// Created only when the network is available and stays null otherwise, which is why
        /// Shutdown checks it before use.
        /// </summary>
        private DataChannelServer _DataChannelServer;
        /// <summary>
        /// Maps an app-calculated channel ID to the delegate returned when that channel was
        /// registered as a calculation data source, so each channel is registered only once.
        /// Shutdown sets it to null, after which calculated updates are dropped.
        /// </summary>
        private Hashtable _CallBacks;
        /// <summary>
        /// Variation in degrees, read from the manual variation setting in Initialize and
        /// overwritten by HandleMagneticVariationChannelUpdate. It seeds Mag.Variation+Manual and
        /// is written to channels again by SetChannelConfig.
        /// </summary>
        private double _MagneticVariation = 0;

        /// <summary>
        /// Taken in the constructor before Initialize runs, because Initialize reads the keel
        /// offset, draft and manual variation from it.
        /// </summary>
        private GlobalProperties _GlobalProperties;

        /// <summary>
        /// Lets Dispose run its teardown only on the first call.
        /// </summary>
        private bool _IsDisposed;
        /// <summary>
        /// Initialize runs its body only while this is false and Shutdown only while it is true, so
        /// the two alternate. It becomes true only after CreateChannels returns.
        /// </summary>
        private bool _Initialized;

        private string _PositionMagneticDeviation = string.Empty;
        /// <summary>
        /// Keel offset as text in metres, cached in Initialize so ChannelBuilder can seed the
        /// Const.TransducerOffset constant.
        /// </summary>
        private string _SounderKeelOffset = string.Empty;
        /// <summary>
        /// Draft as text in metres, cached in Initialize and used as the starting value of
        /// Const.Draft.
        /// </summary>
        private string _VesselStatisticsDraft = string.Empty;
        private string _CurrentDepthUnits = string.Empty;
        private string _CurrentBearingUnits = string.Empty;

        /// <summary>
        /// Returns the ChannelManager Instance
        /// </summary>
        public static ChannelManager Instance
        {
            [DebuggerStepThrough]
            get { return _Instance; }
        }

        /// <summary>
        /// Code access security demand: callers of this constructor must carry the strong-name
        /// identity described by the given public key.
        /// </summary>
        [StrongNameIdentityPermission(SecurityAction.Demand, PublicKey = "00240000048000009400000006020000002400005253413100040000010001006F1F6A263BACCEBA23AA9400DDE9354FE7779BF2CB7B79813971BCD9A66FB23692ACA9BC3786937DBF9FAC296E6C407C4EB3B71DFD8703A10311512639EF1A18B557EC1D8E2984EDA208E4C0D41B8D779552CB4795B0958EDECE2F0969A297CA6DCEA5D1A3DB09FB9CCB0D044BBDA1654CCFFDEBF8EF5A0E0DDB57885F4394C0")]
        private ChannelManager()
        {
            // Because the instance is created from the static constructor, this throw reaches the
            // first code that touches the class as a TypeInitializationException, and the type
            // stays unusable for the rest of the application domain.
            if (!NodeConfigHelper.Instance.IsMaster)
            {
                throw new ApplicationException("ChannelManager should only run on the master machine");
            }

            _GlobalProperties = GlobalProperties.Instance;

            // Created only here; Initialize does not create it again.
            _CallBacks = new Hashtable();
            
            DataCache thisDas = DataCache.Instance;
            
            // Builds every channel before the instance is published through Instance, so callers
            // never see a half-filled registry.
            Initialize();
            
            // Registers this object with the event mediator; OnHeadingChanged carries the handler
            // attribute, and Dispose removes the registration.
            EventMediatorFacade.Subscribe(this);
            TraceLogFilter.WriteLine(TraceLevel.Info, "Finished creating ChannelManager");
        }

        static ChannelManager()
        {
            // Records in the singleton registry that construction of this type has begun;
            // GetCurrentMethod().DeclaringType resolves to ChannelManager here.
            SingletonRegistry.SetInstantiationState(MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.StaticCtorStarted);

            _Instance = new ChannelManager();

            // Reached only if the constructor returned; when it throws, the registry keeps the
            // started state.
            SingletonRegistry.SetInstantiationState(MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.StaticCtorCompleted);
        }

        /// <summary>
        /// Teardown guarded by _IsDisposed: it leaves the mediator, clears each system channel's
        /// event handlers and disposes that container. It does not touch the data server, the
        /// callback table or _Initialized, which only Shutdown handles.
        /// </summary>
        public virtual void Dispose()
        {
            if (!_IsDisposed)
            {
                // Set before the work, so a repeated call returns at once even if one of the steps
                // below throws.
                _IsDisposed = true;

                EventMediatorFacade.Unsubscribe(this);

                if (_SystemChannels != null)
                {
                    // Each channel's handlers are cleared first and the container is disposed only
                    // after the loop, so no channel is disposed while still holding subscribers.
                    foreach (ChannelBase c in _SystemChannels)
                    {
                        c.ClearEventHandlers();
                    }
                    
                    _SystemChannels.Dispose();
                    _SystemChannels = null;
                }
            }
        }

        /// <summary>
        /// Our clients call attach/detach with ChannelManager.
        /// However, CM act as a facade here to just call the UC's attach/detach methods
        /// </summary>
        /// <param name="channelID"></param>
        /// <param name="channelGuid"></param>
        /// <returns></returns>
        public bool AttachChannelObserver(object channelID, object channelGuid)
        {
            // Any object may be passed as the ID; only its string form is used. A null channelID,
            // or a channelGuid that is not a boxed Guid, throws here instead of returning false.
            string id = channelID.ToString();
            Guid guid = (Guid) channelGuid;

            // have a hook to this channel.
            ISubject s = _UserChannels.GetChannelID(id) as ISubject;
                                
            // False when no user channel has this ID or when the channel found does not implement
            // ISubject; nothing is attached in either case.
            if (s != null)
            {
                // The observer is identified by both the ID and the Guid, so DetachChannelObserver
                // needs the same pair to remove it.
                s.Attach(id, guid);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Our clients call attach/detach with ChannelManager.
        /// However, CM act as a facade here to just call the UC's attach/detach methods
        /// </summary>
        /// <param name="channelID"></param>
        /// <param name="channelGuid"></param>
        /// <returns></returns>
        public bool DetachChannelObserver(object channelID, object channelGuid)
        {
            // Same conversions as AttachChannelObserver, with the same exceptions for a null ID or
            // a non-Guid value.
            string id = channelID.ToString();
            Guid guid = (Guid)channelGuid;

            // have a hook to this channel.
            ISubject s = _UserChannels.GetChannelID(id) as ISubject;

            // False when the ID is unknown or its channel is not an ISubject.
            if (s != null)
            {
                s.Detach(id, guid);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs only after a matching Initialize. The data server is shut down first, the callbacks
        /// are unregistered while _CallBacks still exists, and only then are the callback table and
        /// the system channels released. Initialize can run again afterwards because _Initialized
        /// is cleared.
        /// </summary>
        public void Shutdown()
        {
            // Same monitor as Initialize and the lookup methods, so none of them can interleave
            // with teardown.
            lock (this)
            {
                if (!_Initialized) { return; }

                // Cleared at the start, so a later call returns early even if one of the steps
                // below throws.
                _Initialized = false;

                // Marks the singleton as shutting down before any resource is released.
                SingletonRegistry.SetInstantiationState(MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.ShutdownStarted);

                if (_DataChannelServer != null)
                {
                    _DataChannelServer.Shutdown();
                }
                
                // Must come before _CallBacks is set to null below, since it walks that table. It
                // throws a ChannelManagerException when a callback cannot be unregistered, and
                // that ends Shutdown with the remaining steps undone.
                UnregisterCalculatedChannelDataSources();
                
                if(_CallBacks != null)
                {
                    _CallBacks.Clear();
                    _CallBacks = null;
                }

                if (_SystemChannels != null)
                {
                    foreach (ChannelBase c in _SystemChannels)
                    {
                        c.ClearEventHandlers();
                    }
                    
                    _SystemChannels.Dispose();
                    _SystemChannels = null;
                }
            }
        }

        /// <summary>
        /// Asks the owning channel of each cached callback to drop it, skipping null entries. The
        /// first delegate whose target is not an AppCalculatedChannel raises a
        /// ChannelManagerException naming its key, so later entries stay registered. The table
        /// itself is left as it is.
        /// </summary>
        public void UnregisterCalculatedChannelDataSources()
        {
            // Monitors are reentrant, so when Shutdown calls this while already holding the lock
            // on this instance it does not block.
            lock (this)
            {
                if (_CallBacks != null)
                {
                    lock (_CallBacks)
                    {
                        foreach (DictionaryEntry de in _CallBacks)
                        {
                            Delegate d = (Delegate)de.Value;

                            if (d != null)
                            {

                                // Returns false only for a delegate whose Target is not an
                                // AppCalculatedChannel.
                                bool retVal = UnregisterCalculatedChannelDataSource(d);
                                if (!retVal)
                                {
                                    string message = string.Format("Could not unregister callback for app calculated channel {0}", de.Key.ToString());
                                    throw new ChannelManagerException(message);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Creates a user channel over one or more named source channels. Each source is resolved
        /// among user channels first and system channels second; one missing source skips the whole
        /// channel. Every exception, from the lookup, the attributes or the facade constructor, is
        /// written to the console and not rethrown, so CreateChannels carries on. A call for an ID
        /// that already exists changes nothing.
        /// </summary>
        private void AddUserChannel(string channelID, string channelName, string[] childChannels)
        {
            try
            {
                if (_UserChannels.GetChannelID(channelID) != null)
                {
                    //trying to add a duplicate fails silently.
                    return;
                }

                // Attribute dictionary for this ID, handed to whichever facade is built below.
                IDictionary attributeList = ChannelAttributesLogic.GetChannelAttributes(_ChannelAttributes, channelID);
                // The child array keeps the order of childChannels, so the facade receives its
                // sources in the order CreateChannels lists them.
                IChannel[] childChansToUse = new IChannel[childChannels.Length];

                //resolve children by name: check first in usr chans, then within syst chans.
                for (int i = 0; i < childChannels.Length; ++i)
                {
                    string thisChannel = childChannels[i];

                    // User channels are searched first, so when a system channel also has a facade
                    // under the same ID the facade becomes the child.
                    childChansToUse[i] = _UserChannels.GetChannelID(thisChannel);
                    if (childChansToUse[i] == null)
                    {
                        childChansToUse[i] = _SystemChannels.GetChannelID(thisChannel);
                    }

                    // Example: Vessel.Heading.Ground+Mag lists only its NMEA 2000 source; if that
                    // system channel was not built, this throws and the user channel is not
                    // created.
                    if (childChansToUse[i] == null)
                    {
                        string msg = string.Format("Unable to create User Channel[{0}] as its source channel [{1}] does not exist!",
                            channelID, thisChannel);
                        throw new ChannelManagerException(msg);
                    }
                }
                                
                IChannel channelToAdd;

                // Two IDs get their own facade types, and the Mag.Variation facade is built
                // without the ID and name arguments. Every other ID becomes a plain ChannelFacade
                // over the resolved children.
                switch (channelID)
                {
                    case "Nav.GPS.Quality":
                        {
                            channelToAdd = new GPSQualityChannelFacade(channelID, channelName, childChansToUse, attributeList);
                            break;
                        }
                    case "Mag.Variation":
                        {
                            channelToAdd = new MagVarChannelFacade(childChansToUse, attributeList);
                            break;
                        }
                    default:
                        {
                            channelToAdd = new ChannelFacade(channelID, channelName, childChansToUse, attributeList);
                            break;
                        }
                }

                _UserChannels.Add(channelToAdd);
            }
            catch(Exception exception)
            {
                // The message goes only to the console; neither the trace log nor the caller
                // learns of the failure.
                Console.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// Wraps one system channel in a facade and adds it to the user channels, so the data
        /// channel server and the client snapshots, which read only user channels, also see that
        /// system value. Exceptions are not caught here; AddSystemChannel catches them.
        /// </summary>
        private void AddSystemChannelFacade(IChannel systemChannel)
        {
            // The duplicate test uses the system channel's own ID in the user container, so a
            // second system channel with the same ID gets no facade.
            if (_UserChannels.GetChannelID(systemChannel.ChannelID) != null)
            {
                //trying to add a duplicate fails silently.
                return;
            }
                                    
            IDictionary attributeList = ChannelAttributesLogic.GetChannelAttributes(_ChannelAttributes, systemChannel.ChannelID);
            IChannel channelToAdd;

            // These IDs are system IDs: each GPS quality source, the cross-track error channel and
            // the four rudder direction order channels get a dedicated facade, while every other
            // system channel gets a plain ChannelFacade.
            switch (systemChannel.ChannelID)
            {
                case "Nav.GPS.Quality-NMEA0183":
                    {
                        channelToAdd = new GPSQualityNMEA0183ChannelFacade(systemChannel, attributeList);
                        break;
                    }
                case "Nav.GPS.Quality-NMEA2000":
                    {
                        channelToAdd = new GPSQualityNMEA2000ChannelFacade(systemChannel, attributeList);
                        break;
                    }
                case "Nav.Waypoint.Next.XTE":
                    {
                        channelToAdd = new CrossTrackErrorChannelFacade(systemChannel, attributeList);
                        break;
                    }
                case "Rudder.DirectionOrder0-NMEA2000":
                case "Rudder.DirectionOrder1-NMEA2000":
                case "Rudder.DirectionOrder2-NMEA2000":
                case "Rudder.DirectionOrder3-NMEA2000":
                    {
                        channelToAdd = new RudderDirectionOrderChannelFacade(systemChannel, attributeList);
                        break;
                    }
                default:
                    {
                        channelToAdd = new ChannelFacade(systemChannel, attributeList);
                        break;
                    }
            }

            _UserChannels.Add(channelToAdd);
        }
            
        /// <summary>
        /// Builds one system channel and its facade. Every exception, including the Unexpected
        /// channel error ChannelBuilder raises for an unsupported definition, is swallowed, so such
        /// definitions are simply left out and later selectors that need them are skipped.
        /// </summary>
        private void AddSystemChannel(ChannelData channelData)
        {
            try
            {
                ChannelBase channel = ChannelBuilder(channelData);
            
                if (channel != null)
                {
                    // The system channel is added before its facade; if the facade step throws,
                    // the system channel stays registered with no user counterpart.
                    _SystemChannels.Add(channel);
                    AddSystemChannelFacade(channel);
                }
            }
            catch(Exception)
            {
                // Expect that channel defns might be inappropriate for specific sim.
            }
        }

        /// <summary>
        /// Returns the failover group of a channel, or an empty string when none is found. A
        /// channel listed in SystemChannels is looked up directly. For any other ID the method
        /// follows UserToSystemChannelMap one step at a time, taking the first mapped
        /// SystemChannelID, until it reaches an ID that has a SystemChannels row. Example: A maps
        /// to B, B has no row but maps to C, and C has a row, so the result is C's grouping.
        /// </summary>
        private string GetUserChannelGroup(IChannel channel)
        {
            try
            {
                //means is a system channel
                string group = string.Empty;

                if (_ChannelFailoverConfig.SystemChannels.FindByChannelID(channel.ChannelID) != null)
                {
                    ChannelFailoverConfig.SystemChannelsRow systemChannelRow = _ChannelFailoverConfig.SystemChannels.FindByChannelID(channel.ChannelID);
                    group = systemChannelRow.Grouping;
                }
                else
                {
                    //means is a user channel. need to find the group of its system channel sourced measurements.
                    //to do this, we need to traverse chans upwards by group.. is easier to query userToSys
                    string nameToSearch = channel.ChannelID;
                    while (true)
                    {
                        // DataTable.Select filters delimit strings with single quotes, so each
                        // quote in the ID is doubled: the ID A'B becomes the literal 'A''B'.
                        string filter = string.Format("UserChannelID = '{0}'", nameToSearch.Replace("'", "''"));
                        ChannelFailoverConfig.UserToSystemChannelMapRow[] srcChans = (ChannelFailoverConfig.UserToSystemChannelMapRow[])(_ChannelFailoverConfig.UserToSystemChannelMap.Select(filter));
                        // Only the first matching row is followed. When no row matches, indexing
                        // the empty array throws and the catch below returns an empty string.
                        nameToSearch = srcChans[0].SystemChannelID;
                    
                        //now known to be a syst chan
                        ChannelFailoverConfig.SystemChannelsRow systemChannelRow = _ChannelFailoverConfig.SystemChannels.FindByChannelID(nameToSearch);
                        if (systemChannelRow != null)
                        {
                            return systemChannelRow.Grouping;

                        }                                  
                    }                    
                }
                return group;
            }
            catch
            {
                // Any failure, including a channel without a mapping, gives an empty group instead
                // of an exception, so PopulateClientChannels still copies the channel.
                return string.Empty;
            }
        }

        /// <summary>
        /// False when the channel has no attribute row.
        /// </summary>
        private bool HasUserChannelMultyInstances(string channelID)
        {
            ChannelAttributes.ChannelAttributeRow channelAttributeRow = _ChannelAttributes.ChannelAttribute.FindByChannelID(channelID);

            return channelAttributeRow != null ? channelAttributeRow.HasMultyInstances : false;
        }

        /// <summary>
        /// Returns 0 when the channel has no attribute row.
        /// </summary>
        private byte GetUserChannelInstanceID(string channelID)
        {
            ChannelAttributes.ChannelAttributeRow channelAttributeRow = _ChannelAttributes.ChannelAttribute.FindByChannelID(channelID);

            return channelAttributeRow != null ? channelAttributeRow.InstanceID : (byte)0;
        }

        /// <summary>
        /// Turns a channel definition into a concrete channel, choosing first by ChannelType and
        /// then by ChannelID. Unlisted NMEA 0183, APP and CONST IDs get their type's default
        /// channel. An unknown CALC ID throws inside its switch, and an NMEA 2000 ID with no
        /// multi-instance simulation variable, like any ChannelTypes value not handled here,
        /// reaches the throw at the end. CALC cases read other channels from the containers, so
        /// those must already be registered.
        /// </summary>
        private ChannelBase ChannelBuilder(IChannelData channelConfig)
        {
            switch (channelConfig.ChannelType)
            {
                case ChannelTypes.NMEA0183:
                    {
                        // Position, depth, water speed and water temperature types are built
                        // without the state variable name. The other types, and the default
                        // UDPInputChannel for unlisted IDs, receive it.
                        switch (channelConfig.ChannelID)
                        {
                            case "Vessel.Pos-NMEA0183":
                                return new UDPPositionInputChannel(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString());
                            case "GPS.Satellites-NMEA0183":
                                return new UDPSatellitesInputChannel(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString(), channelConfig.StateVariableName);
                            case "Nav.GPS.Quality-NMEA0183":
                                return new UDPFixQualityChannel(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString(), channelConfig.StateVariableName);
                            case "Depth+Transducer-NMEA0183":
                                return new UDPDepthInputChannel(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString());
                            case "Depth+Transducer-Sounder":
                                return new UDPDepthInputChannelFromSounder(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString());
                            case "Vessel.Speed.Water-NMEA0183":
                                return new UDPWaterSpeedInputChannel(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString());
                            case "Vessel.Speed.Water-Sounder":
                                return new UDPWaterSpeedInputChannelFromSounder(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString());
                            case "Temperature.Water-NMEA0183":
                                return new UDPWaterTemperatureInputChannel(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString());
                            case "Temperature.Water-Sounder":
                                return new UDPWaterTemperatureInputChannelFromSounder(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString());
                            // Both compass heading IDs use the same channel type; the ID and state
                            // variable tell them apart.
                            case "Vessel.Heading.Compass+Mag-NMEA0183":
                            case "Vessel.Heading.Compass+True-NMEA0183":
                                return new UDPHeadingChannel(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString(), channelConfig.StateVariableName);
                            case "Nav.UTC-NMEA0183":
                                return new UDPUTCInputChannel(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString(), channelConfig.StateVariableName);
                            default:
                                return new UDPInputChannel(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString(), channelConfig.StateVariableName);
                        }
                    }

                case ChannelTypes.NMEA2000:
                    {
                        // Most cases pair the definition with a simulation variable and a numeric
                        // factor. Speed cases pass the metres-per-second value of one knot, about
                        // 0.514, where the others pass 1.
                        switch (channelConfig.ChannelID)
                        {
                            case "Wind.True.Direction+Mag-NMEA2000":
                                // The last argument is true for the magnetic IDs and false for the
                                // true IDs, here and in the two compass heading cases below.
                                return new Nmea2000BearingInputChannel(channelConfig, SimNetVariables.varWindDir, 1, true);
                            case "Wind.True.Direction+True-NMEA2000":
                                return new Nmea2000BearingInputChannel(channelConfig, SimNetVariables.varWindDir, 1, false);
                            case "Nav.Waypoint.Next.VMG-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varWcv, 1);
                            case "Nav.Waypoint.Bearing-NMEA2000":
                                return new Nmea2000BearingRelInputChannel(channelConfig, SimNetVariables.varBpw, 1);
                            case "Vessel.Altitude-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varAltitude, 1);
                            // Rate of turn, position, course over ground and time types take only
                            // a factor, with no simulation variable argument.
                            case "Vessel.RateOfTurn-NMEA2000":
                                return new Nmea2000RateOfTurnInputChannel(channelConfig, 1);
                            case "Depth+Transducer-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varDepth, 1);
                            case "Vessel.Speed.Water-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varSpeedWat, Speed.Knots(1).InMetersPerSecond);
                            case "Vessel.Pos-NMEA2000":
                                return new Nmea2000PositionInputChannel(channelConfig, 1);
                            case "Vessel.Pos.Lat-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varLat, 1);
                            case "Vessel.Pos.Long-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varLong, 1);
                            case "Vessel.Heading.Ground+True-NMEA2000":
                                return new Nmea2000COGTrueInputChannel(channelConfig, 1);
                            case "Vessel.Heading.Ground+Mag-NMEA2000":
                                return new Nmea2000COGMagInputChannel(channelConfig, 1);
                            case "Vessel.Speed.Ground-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varSog, Speed.Knots(1).InMetersPerSecond);
                            case "Temperature.Water-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varSeaTemp, 1);
                            case "Mag.Variation+Automatic-NMEA2000":
                                // The magnetic variation and satellites types take only the
                                // definition.
                                return new Nmea2000MagVarInputChannel(channelConfig);
                            case "Vessel.Heading.Compass+True-NMEA2000":
                                return new Nmea2000BearingInputChannel(channelConfig, SimNetVariables.varHeading, 1, false);
                            case "Vessel.Heading.Compass+Mag-NMEA2000":
                                return new Nmea2000BearingInputChannel(channelConfig, SimNetVariables.varHeading, 1, true);
                            case "Nav.UTC-NMEA2000":
                                return new Nmea2000UTCInputChannel(channelConfig, 1);
                            case "Nav.LocalTime-NMEA2000":
                                return new Nmea2000LocalTimeInputChannel(channelConfig, 1);
                            case "Wind.True.Speed-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varTruWindSpeed, Speed.Knots(1).InMetersPerSecond);
                            case "Wind.Apparent.Speed-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varAppWindSpeed, Speed.Knots(1).InMetersPerSecond);
                            case "Wind.Apparent.Angle-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varAppWindAng, 1);
                            case "Wind.True.Angle-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varTruWindAng, 1);
                            case "Nav.GPS.AgeData-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varTripLog, 1);
                            case "Nav.GPS.DiffRefStation-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varTripLog, 1);
                            case "Nav.GPS.GeoidalSeparation-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varGeoidalSeparation, 1);
                            case "Nav.GPS.NumSatellites-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varNumSatellites, 1);
                            case "Nav.GPS.Quality-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varGnssFixQuality, 1);
                            case "Nav.GPS.HDOP-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varHDOP, 1);
                            case "Nav.GSAFixMode-NMEA2000":
                                return new Nmea2000InputChannel(channelConfig, SimNetVariables.varGnssSystemType, 1);
                            case "GPS.Satellites-NMEA2000":
                                return new Nmea2000SatellitesInputChannel(channelConfig);
                            default:
                                {
                                    // IDs not listed above, such as the per-engine, battery, tank,
                                    // transmission and rudder IDs made in CreateChannels, are
                                    // resolved through the mapper; an empty result means the ID is
                                    // not supported.
                                    var simNetVarNumMultyInstance = SimNetChannelMapper.Instance.GetSimVarNumMultyInstance(channelConfig.ChannelID);

                                    if (!simNetVarNumMultyInstance.IsEmpty())
                                    {
                                        // Matching is by substring of the variable name, so any
                                        // multi-instance variable whose name contains the
                                        // transmission status name gets the status channel type.
                                        if (simNetVarNumMultyInstance.Name.Contains(SimNetVariables.varTransmissionStatus.Name))
                                        {
                                            return new Nmea2000TransmissionStatus(channelConfig, simNetVarNumMultyInstance, 1);
                                        }
                                        else
                                        {
                                            return new Nmea2000InputChannel(channelConfig, simNetVarNumMultyInstance, 1);
                                        }
                                    }

                                    // Leaves only the inner switch; the outer break below then
                                    // leads to the Unexpected channel exception after the outer
                                    // switch.
                                    break;
                                }
                        }
                    }
                    break;

                // The two waypoint name IDs and the TDs ID get dedicated types. Every other APP ID
                // becomes an AppCalculatedChannel, the type on which HandleCalculatedChannelUpdate
                // registers callbacks.
                case ChannelTypes.APP:
                    {
                        switch (channelConfig.ChannelID)
                        {
                            case "Nav.Waypoint.Prev.Name":
                            case "Nav.Waypoint.Next.Name":
                                return new WaypointNameChannel(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString());
                            case "Position.TDs":
                                return new TDsChannel(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString());
                            default:
                                return new AppCalculatedChannel(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString());
                        }
                    }

                // Each case builds an arithmetic expression over channels already registered.
                // GetChannelID returns null for an ID it does not hold, so CreateChannels adds
                // these definitions only after their operands.
                case ChannelTypes.CALC:
                    {
                        switch(channelConfig.ChannelID)
                        {
                            case "Depth+Keel":
                                // Combines Const.Draft, taken from the system channels, by
                                // subtraction with a nested sum of Depth+Transducer and
                                // Const.TransducerOffset taken from the user channels.
                                return new ArithmeticCalculatedChannel(channelConfig.ChannelID, channelConfig.ChannelName,
                                                                    channelConfig.MeasurementType.ToString(),
                                                                    new Calculation(OperatorType.Subtraction,
                                                                                    _SystemChannels.GetChannelID("Const.Draft"),
                                                                                    new Calculation[] { new Calculation(OperatorType.Addition,
                                                                                                    new IChannel[] { _UserChannels.GetChannelID("Depth+Transducer"),
                                                                                                    _UserChannels.GetChannelID("Const.TransducerOffset") }) }));
                            // Sum of the transducer depth and the transducer offset; a depth of 10
                            // with an offset of 0.5 gives 10.5.
                            case "Depth+Water":
                                return new ArithmeticCalculatedChannel(channelConfig.ChannelID, channelConfig.ChannelName,
                                                                    channelConfig.MeasurementType.ToString(),
                                                                        new Calculation(OperatorType.Addition,
                                                                                        new IChannel[] { _UserChannels.GetChannelID("Depth+Transducer"),
                                                                                         _UserChannels.GetChannelID("Const.TransducerOffset") }));

                            // The magnetic forms of true bearings here and below pair the true
                            // value with Mag.Variation under subtraction; the true heading case
                            // does the reverse with addition.
                            case "Nav.Dest.DirectionToSteer+Mag":
                                return new ArithmeticCalculatedChannel(channelConfig.ChannelID, channelConfig.ChannelName,
                                                                       channelConfig.MeasurementType.ToString(),
                                                                        new Calculation(OperatorType.Subtraction,
                                                                                        new IChannel[] { _UserChannels.GetChannelID("Nav.Dest.DirectionToSteer+True"),
                                                                                         _UserChannels.GetChannelID("Mag.Variation") }));
                            // Sum of the magnetic heading and the variation; a heading of 90 with
                            // a variation of 3 gives 93.
                            case "Vessel.Heading.Compass.Calc+True":
                                return new ArithmeticCalculatedChannel(channelConfig.ChannelID, channelConfig.ChannelName,
                                                                       channelConfig.MeasurementType.ToString(),
                                                                        new Calculation(OperatorType.Addition,
                                                                                        new IChannel[] { _UserChannels.GetChannelID("Vessel.Heading.Compass+Mag"),
                                                                                         _UserChannels.GetChannelID("Mag.Variation") }));
                            case "Vessel.Heading.Compass.Calc+Mag":
                                return new ArithmeticCalculatedChannel(channelConfig.ChannelID, channelConfig.ChannelName,
                                                                       channelConfig.MeasurementType.ToString(),
                                                                        new Calculation(OperatorType.Subtraction,
                                                                                        new IChannel[] { _UserChannels.GetChannelID("Vessel.Heading.Compass+True"),
                                                                                         _UserChannels.GetChannelID("Mag.Variation") }));
                            case "Vessel.Heading.Ground.Calc+Mag":
                                //required in Magnetic case to convert to magnetic
                                return new ArithmeticCalculatedChannel(channelConfig.ChannelID, channelConfig.ChannelName,
                                                                       channelConfig.MeasurementType.ToString(),
                                                                        new Calculation(OperatorType.Subtraction,
                                                                                        new IChannel[] { _UserChannels.GetChannelID("Vessel.Heading.Ground+True"),
                                                                                         _UserChannels.GetChannelID("Mag.Variation") }));
                            
                            case "Nav.Dest.WP.Bearing+Mag":
                                return new ArithmeticCalculatedChannel(channelConfig.ChannelID, channelConfig.ChannelName,
                                                              channelConfig.MeasurementType.ToString(),
                                                              new Calculation(OperatorType.Subtraction,
                                                                              new IChannel[] { _UserChannels.GetChannelID("Nav.Dest.WP.Bearing+True"),
                                                                              _UserChannels.GetChannelID("Mag.Variation") }));

                            case "Nav.HTD+Mag":
                                return new ArithmeticCalculatedChannel(channelConfig.ChannelID, channelConfig.ChannelName,
                                                              channelConfig.MeasurementType.ToString(),
                                                              new Calculation(OperatorType.Subtraction,
                                                                              new IChannel[] { _UserChannels.GetChannelID("Nav.HTD+True"),
                                                                              _UserChannels.GetChannelID("Mag.Variation") }));
                            // Sum of the true wind angle and the true heading; an angle of 30 with
                            // a heading of 90 gives 120. The case below uses the magnetic heading
                            // instead.
                            case "Wind.True.Direction+True":
                                return new ArithmeticCalculatedChannel(channelConfig.ChannelID, channelConfig.ChannelName,
                                                              channelConfig.MeasurementType.ToString(),
                                                              new Calculation(OperatorType.Addition,
                                                                              new IChannel[] { _UserChannels.GetChannelID("Wind.True.Angle"),
                                                                              _UserChannels.GetChannelID("Vessel.Heading.Compass+True") }));
                            case "Wind.True.Direction+Mag":
                                return new ArithmeticCalculatedChannel(channelConfig.ChannelID, channelConfig.ChannelName,
                                                              channelConfig.MeasurementType.ToString(),
                                                              new Calculation(OperatorType.Addition,
                                                                              new IChannel[] { _UserChannels.GetChannelID("Wind.True.Angle"),
                                                                              _UserChannels.GetChannelID("Vessel.Heading.Compass+Mag") }));
                            case "Nav.Dest.Bearing+Mag":
                                return new ArithmeticCalculatedChannel(channelConfig.ChannelID, channelConfig.ChannelName,
                                                                       channelConfig.MeasurementType.ToString(),
                                                                        new Calculation(OperatorType.Subtraction,
                                                                                        new IChannel[] { _UserChannels.GetChannelID("Nav.Dest.Bearing+True"),
                                                                                         _UserChannels.GetChannelID("Mag.Variation") }));

                            case "Nav.Dest+Mag":
                                return new ArithmeticCalculatedChannel(channelConfig.ChannelID, channelConfig.ChannelName,
                                                                       channelConfig.MeasurementType.ToString(),
                                                                        new Calculation(OperatorType.Subtraction,
                                                                                        new IChannel[] { _UserChannels.GetChannelID("Nav.Dest+True"),
                                                                                         _UserChannels.GetChannelID("Mag.Variation") }));
                            // Unlike the other types, an unknown CALC ID has no default channel
                            // and throws here.
                            default:
                                {
                                    string message = string.Format("Unexpected channel. Id:{0} type :{1}", channelConfig.ChannelID, channelConfig.ChannelType);
                                    throw new ChannelManagerException(message);
                                }
                        }
                    }

                // Every CONST ID gets a ConstantChannel, but only the four IDs below are given a
                // starting value; any other keeps the channel's default.
                case ChannelTypes.CONST:
                    {
                        ConstantChannel cc = new ConstantChannel(channelConfig.ChannelID, channelConfig.ChannelName, channelConfig.MeasurementType.ToString());

                        switch (channelConfig.ChannelID)
                        {
                            case "Const.TimeZone":
                                {
                                    decimal bias = 0;

                                    // DateTime.Today is checked against the local time zone to
                                    // decide which bias applies today.
                                    if (DateTime.Today.IsDaylightSavingTime())
                                    {
                                        bias = (decimal)TimeZoneInformation.CurrentTimeZone.DaylightBias;
                                    }
                                    else
                                    {
                                        bias = (decimal)TimeZoneInformation.CurrentTimeZone.StandardBias;
                                    }
                                    // Decimal division keeps fractions: a bias of -60 becomes -1
                                    // and a bias of 30 becomes 0.5.
                                    bias = bias / 60;
                                    cc.SetCurrentValue(bias.ToString());
                                }
                                break;
                            case "Const.Draft":
                                // These cached strings are filled in Initialize before
                                // CreateChannels runs, which is why that order is required.
                                cc.SetCurrentValue(_VesselStatisticsDraft);
                                break;
                            case "Const.TransducerOffset":
                                cc.SetCurrentValue(_SounderKeelOffset);
                                break;
                            case "Mag.Variation+Manual":
                                // Starts from the manual variation read in Initialize; later
                                // changes arrive through HandleMagneticVariationChannelUpdate.
                                cc.SetCurrentValue(_MagneticVariation.ToString());
                                break;
                        }

                        return cc;
                    }
            }

            // Reached by ChannelTypes values not handled above and by NMEA 2000 IDs unknown to the
            // mapper; AddSystemChannel swallows it.
            string msg = string.Format("Unexpected channel. Id:{0} type :{1}", channelConfig.ChannelID, channelConfig.ChannelType);
            throw new ChannelManagerException(msg);
        }

        /// <summary>
        /// Applies a bearing or variation command. The bearing mode and variation source are static
        /// members of ChannelFacade, so one command changes them for every facade at once. Commands
        /// other than these four are ignored.
        /// </summary>
        public void SetChannelConfig(Command cmd)
        {
            TraceLogFilter.WriteLine(TraceLevel.Verbose, "Into SetChannelConfig Now");
            IChannel channel;
            switch (cmd)
            {
                case Command.UserChannels_True:
                    ChannelFacade.BearingModeType = BearingMode.True;
                    break;
                case Command.UserChannels_Magnetic:
                    ChannelFacade.BearingModeType = BearingMode.Magnetic;
                    break;
                case Command.UserChannels_VariationSourceAutomatic:
                    ChannelFacade.VariationSource = VariationSource.Automatic;
                    // In automatic mode the stored variation is written into the automatic user
                    // channel when it is available, and its value is set to null otherwise.
                    channel = GetUserChannelByID("Mag.Variation+Automatic");
                    channel.CurrentValue = channel.IsAvailable ? _MagneticVariation : (object)null;
                    break;
                case Command.UserChannels_VariationSourceManual:
                    ChannelFacade.VariationSource = VariationSource.Manual;
                    // In manual mode the stored variation is written again to the field and to the
                    // manual constant channel.
                    HandleMagneticVariationChannelUpdate(_MagneticVariation);
                    break;
            }
        }

        /// <summary>
        /// Sets a constant channel's value by ID. The test compares exact runtime types, so a
        /// subclass of ConstantChannel is refused as well as every other channel type.
        /// </summary>
        public void HandleConstantChannelUpdate(string channelID, object newValue)
        {
            IChannel channel = _SystemChannels.GetChannelID(channelID);

            if (channel.GetType() != typeof(ConstantChannel))
            {
                throw new ChannelManagerException(string.Format("Cannot update channel {0} as it is not a constant channel", channelID));
            }

            ConstantChannel constantChannel = channel as ConstantChannel;
            constantChannel.SetCurrentValue(newValue);
        }

        /// <summary>
        /// Converts and stores the value as a double before the constant is updated, so a
        /// non-numeric string throws a FormatException and changes neither. The constant receives
        /// the original object, not the converted double.
        /// </summary>
        public void HandleMagneticVariationChannelUpdate(object newValue)
        {
            _MagneticVariation = Convert.ToDouble(newValue);
            HandleConstantChannelUpdate("Mag.Variation+Manual", newValue);
        }

        /// <summary>
        /// Passes a value to an app-calculated channel through the data-source delegate kept for
        /// its ID. The first update for an ID registers the channel and caches the delegate; later
        /// updates reuse it. Every failure, including an unknown or non-App channel, is rethrown as
        /// a ChannelManagerException naming the ID. After Shutdown the table is null and updates
        /// are dropped without an error.
        /// </summary>
        public void HandleCalculatedChannelUpdate(string channelID, object newValue)
        {
            try
            {
                lock (this)
                {
                    if (_CallBacks != null)
                    {
                        if (_CallBacks.Contains(channelID))
                        {
                            Delegate d = _CallBacks[channelID] as Delegate;
                            // DynamicInvoke passes this manager and the new value as the two
                            // arguments, so a delegate with another signature fails here at run
                            // time and is wrapped by the catch below.
                            d.DynamicInvoke(new object[] { this, newValue });
                        }
                        else
                        {
                            // When registration returns null nothing is cached, so the next update
                            // for this ID tries to register again.
                            Delegate d = RegisterCalculatedChannelDataSourceByID(channelID);
                            if (d != null)
                            {
                                _CallBacks.Add(channelID, d);
                                d.DynamicInvoke(new object[] { this, newValue });
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                string message = string.Format("Channel ID [{0}] problem in calculated channel update!", channelID);
                throw new ChannelManagerException(message, exception);
            }
        }
        
        /// <summary>
        /// The as cast turns a missing or non-App channel into null, which
        /// RegisterCalculatedChannelDataSource refuses; that error is rethrown with the ID in its
        /// message.
        /// </summary>
        private Delegate RegisterCalculatedChannelDataSourceByID(string ChannelID)
        {
            try
            {
                return RegisterCalculatedChannelDataSource(_SystemChannels.GetChannelID(ChannelID) as AppCalculatedChannel);
            }
            catch (ChannelManagerException exception)
            {
                string message = string.Format("Channel ID [{0}] is either not an AppCalculated channel or does not exist!", ChannelID);
                throw new ChannelManagerException(message, exception);
            }
        }

        /// <summary>
        /// Returns the channel's own data-source delegate. UnregisterCalculatedChannelDataSource
        /// later finds the channel through that delegate's Target, so it succeeds only when the
        /// target is the AppCalculatedChannel itself.
        /// </summary>
        private Delegate RegisterCalculatedChannelDataSource(AppCalculatedChannel Channel)
        {
            if (Channel != null)
            {
                return Channel.RegisterAsCalculationDataSource();
            }
            throw new ChannelManagerException("Attempted to register a Data Source agains a channel that does not exist or is not an AppCalculated channel!");
        }

        private bool UnregisterCalculatedChannelDataSource(Delegate Callback)
        {
            // False for a null delegate and for any delegate whose Target is not an
            // AppCalculatedChannel, which includes static methods, whose Target is null.
            if (Callback != null && Callback.Target is AppCalculatedChannel)
            {
                AppCalculatedChannel channel = Callback.Target as AppCalculatedChannel;
                if (channel != null)
                {
                    channel.UnRegisterAsCalculationDataSource(Callback);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the dictionary's contents with one entry per column of the row, keyed by column
        /// name; DBNull values are copied unchanged.
        /// </summary>
        private void CopyDataRowToDictionary(DataRow row, IDictionary attribs)
        {
            attribs.Clear();
            foreach(DataColumn c in row.Table.Columns)
            {
                attribs.Add(c.ColumnName, row[c]);
            }
        }
 
        /// <summary>
        /// Registers the full channel set in dependency order: constants and raw NMEA channels
        /// first, selectors once their sources exist, then APP channels, and last the CALC channels
        /// and the selectors built on them. Definitions that fail to build are skipped silently,
        /// and selectors with a missing source are skipped with a console message, so moving a line
        /// can drop channels without an error.
        /// </summary>
        private void CreateChannels()
        {
            // Constant Channels
            AddSystemChannel(new ChannelData("Const.TimeZone", "Time Zone", "Scalar", ChannelTypes.CONST, string.Empty));
            AddSystemChannel(new ChannelData("Const.TransducerOffset", "Transducer Depth", "Depth", ChannelTypes.CONST, string.Empty));
            AddSystemChannel(new ChannelData("Const.Draft", "Vessel Draft", "Depth", ChannelTypes.CONST, string.Empty));
            AddSystemChannel(new ChannelData("Mag.Variation+Manual", "Magnetic Variation Manual", "Bearing", ChannelTypes.CONST, string.Empty));

            // NMEA Channels
            AddSystemChannel(new ChannelData("Depth+Transducer-NMEA0183", "Depth Below Transducer", "Depth", ChannelTypes.NMEA0183, "DepthBelowTransducer"));
            AddSystemChannel(new ChannelData("Vessel.Speed.Water-NMEA0183", "Speed through Water", "Speed", ChannelTypes.NMEA0183, "WaterSpeed"));
            AddSystemChannel(new ChannelData("Temperature.Water-NMEA0183", "Water Temperature", "Temperature", ChannelTypes.NMEA0183, "WaterTemperature"));
            AddSystemChannel(new ChannelData("Vessel.Speed.Water-Sounder", "Speed through Water (From Sounder)", "Speed", ChannelTypes.NMEA0183, "WaterSpeed"));
            AddSystemChannel(new ChannelData("Depth+Transducer-Sounder", "Depth Below Transducer (From Sounder)", "Depth", ChannelTypes.NMEA0183, "DepthBelowTransducer"));
            AddSystemChannel(new ChannelData("Temperature.Water-Sounder", "Water Temperature (From Sounder)", "Temperature", ChannelTypes.NMEA0183, "WaterTemperature"));
            AddSystemChannel(new ChannelData("Vessel.Pos.Lat-NMEA0183", "GPS Latitude", "Latitude", ChannelTypes.NMEA0183, "Latitude"));
            AddSystemChannel(new ChannelData("Vessel.Pos.Long-NMEA0183", "GPS Longitude", "Longitude", ChannelTypes.NMEA0183, "Longitude"));
            AddSystemChannel(new ChannelData("Mag.Variation+Automatic-NMEA0183", "GPS Magnetic Variation", "Bearing", ChannelTypes.NMEA0183, "MagneticVariation"));
            AddSystemChannel(new ChannelData("Vessel.Speed.Ground-NMEA0183", "Speed Over Ground", "Speed", ChannelTypes.NMEA0183, "SOG"));
            AddSystemChannel(new ChannelData("Vessel.Heading.Compass+Mag-NMEA0183", "Heading (Mag)", "Bearing", ChannelTypes.NMEA0183, "HeadingMagnetic"));
            AddSystemChannel(new ChannelData("Vessel.Heading.Compass+True-NMEA0183", "Heading (True)", "Bearing", ChannelTypes.NMEA0183, "Heading"));
            AddSystemChannel(new ChannelData("Vessel.Heading.Ground+True-NMEA0183", "COG (True)", "Bearing", ChannelTypes.NMEA0183, "COG"));
    
            AddSystemChannel(new ChannelData("Nav.UTC-NMEA0183", "UTC", "UTC", ChannelTypes.NMEA0183, "UTC"));
            // Reads the same UTC state variable as Nav.UTC-NMEA0183 but declares a TimeLocal
            // measurement type.
            AddSystemChannel(new ChannelData("Nav.LocalTime-NMEA0183", "Local Time", "TimeLocal", ChannelTypes.NMEA0183, "UTC"));

            AddSystemChannel(new ChannelData("Vessel.Altitude-NMEA0183", "Altitude at Vessel's position", "Depth", ChannelTypes.NMEA0183, "Altitude"));
            // ChannelBuilder builds this ID without a state variable name, so the combined
            // latitude and longitude string given here is not passed to the channel.
            AddSystemChannel(new ChannelData("Vessel.Pos-NMEA0183", "GPS Position (Lat/Long)", "Position", ChannelTypes.NMEA0183, "Latitude,Longitude"));
            AddSystemChannel(new ChannelData("Wind.True.Speed-NMEA0183", "True wind speed", "Speed", ChannelTypes.NMEA0183, "TrueWindSpeed"));
            AddSystemChannel(new ChannelData("Wind.Apparent.Speed-NMEA0183", "Apparent Wind speed", "Speed", ChannelTypes.NMEA0183, "ApparentWindSpeed"));
            AddSystemChannel(new ChannelData("Wind.Apparent.Angle-NMEA0183", "Apparent wind angle", "Angle", ChannelTypes.NMEA0183, "ApparentWindAngle"));
            AddSystemChannel(new ChannelData("Wind.True.Angle-NMEA0183", "True Wind Angle", "Angle", ChannelTypes.NMEA0183, "TrueWindAngle"));
            AddSystemChannel(new ChannelData("Nav.GPS.AgeData-NMEA0183", "GPS Age Data", "Scalar", ChannelTypes.NMEA0183, "AgeGPSdata"));
            AddSystemChannel(new ChannelData("Nav.GPS.DiffRefStation-NMEA0183", "GPS Differential reference station", "Scalar", ChannelTypes.NMEA0183, "DifferentialRefStation"));
            AddSystemChannel(new ChannelData("Nav.GPS.GeoidalSeparation-NMEA0183", "Geoidal Separation", "DistanceSmall", ChannelTypes.NMEA0183, "GeoidalSeparation"));
            AddSystemChannel(new ChannelData("Nav.GPS.NumSatellites-NMEA0183", "Number of Satellites in fix", "Scalar", ChannelTypes.NMEA0183, "NumSatellites"));
            AddSystemChannel(new ChannelData("Nav.GPS.Quality-NMEA0183", "GPS Quality", "Scalar", ChannelTypes.NMEA0183, "FixQuality"));
            AddSystemChannel(new ChannelData("Nav.GPS.HDOP-NMEA0183", "GPSHorizontal Dilution Of Precision", "Scalar", ChannelTypes.NMEA0183, "HDOP"));
            AddSystemChannel(new ChannelData("Nav.GSAFixMode-NMEA0183", "GSA Fix Mode", "Scalar", ChannelTypes.NMEA0183, "GsaFixMode"));
            AddSystemChannel(new ChannelData("GPS.Satellites-NMEA0183", "Satellites", "Scalar", ChannelTypes.NMEA0183, "Satellite"));

            // NMEA 2000 definitions carry no state variable name; ChannelBuilder maps each ID to a
            // simulation variable instead.
            AddSystemChannel(new ChannelData("Vessel.RateOfTurn-NMEA2000", "Rate Of Turn", "Scalar", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Temperature.Water-NMEA2000", "Water Temperature", "Temperature", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Vessel.Speed.Water-NMEA2000", "Speed through Water", "Speed", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Depth+Transducer-NMEA2000", "Depth Below Transducer", "Depth", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Vessel.Pos.Lat-NMEA2000", "GPS Latitude", "Latitude", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Vessel.Pos.Long-NMEA2000", "GPS Longitude", "Longitude", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Mag.Variation+Automatic-NMEA2000", "GPS Magnetic Variation", "Bearing", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Vessel.Speed.Ground-NMEA2000", "Speed Over Ground", "Speed", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Vessel.Heading.Compass+Mag-NMEA2000", "Heading (Mag)", "Bearing", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Vessel.Heading.Compass+True-NMEA2000", "Heading (True)", "Bearing", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Vessel.Heading.Ground+True-NMEA2000", "COG (True)", "Bearing", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Vessel.Heading.Ground+Mag-NMEA2000", "COG (Mag)", "Bearing", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Nav.UTC-NMEA2000", "UTC", "UTC", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Nav.LocalTime-NMEA2000", "Local Time", "TimeLocal", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Vessel.Altitude-NMEA2000", "Altitude at Vessel's position", "Depth", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Vessel.Pos-NMEA2000", "GPS Position (Lat/Long)", "Position", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Wind.True.Speed-NMEA2000", "True Wind Speed", "Speed", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Wind.Apparent.Speed-NMEA2000", "Apparent Wind Speed", "Speed", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Wind.Apparent.Angle-NMEA2000", "Apparent Wind Angle", "Angle", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Wind.True.Angle-NMEA2000", "True Wind Angle", "Angle", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Wind.True.Direction+True-NMEA2000", "True Wind Direction", "Bearing", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Wind.True.Direction+Mag-NMEA2000", "True Wind Direction", "Bearing", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Nav.GPS.AgeData-NMEA2000", "GPS Age Data", "Scalar", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Nav.GPS.DiffRefStation-NMEA2000", "GPS Differential reference station", "Scalar", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Nav.GPS.GeoidalSeparation-NMEA2000", "Geoidal Separation", "DistanceSmall", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Nav.GPS.NumSatellites-NMEA2000", "Number of Satellites in fix", "Scalar", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Nav.GPS.Quality-NMEA2000", "GPS Quality", "Scalar", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Nav.GPS.HDOP-NMEA2000", "GPSHorizontal Dilution Of Precision", "Scalar", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Nav.GSAFixMode-NMEA2000", "GSA Fix Mode", "Scalar", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("GPS.Satellites-NMEA2000", "Satellites", "Scalar", ChannelTypes.NMEA2000, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Waypoint.Next.VMG-NMEA2000", "Velocity Made Good to waypoint", "Speed", ChannelTypes.NMEA2000, string.Empty));
            // Per-engine channels. IDs and names come from SimNetVariables by index with the flag
            // set to true, the form that ChannelBuilder resolves through the mapper and that the
            // per-index user channels later list as their single source.
            for(byte i = 0; i < SimNetVariables.NumberOfSupportedEngines; ++i)
            {
                AddSystemChannel(new ChannelData(SimNetVariables.GetEngineSpeedChannelID(i, true), SimNetVariables.GetEngineSpeedChannelName(i), "RPM", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetEngineBoostPressureChannelID(i, true), SimNetVariables.GetEngineBoostPressureChannelName(i), "Pressure", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetEngineTiltTrimChannelID(i, true), SimNetVariables.GetEngineTiltTrimChannelName(i), "Percent", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetEngineFuelRateChannelID(i, true), SimNetVariables.GetEngineFuelRateChannelName(i), "Rate", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetEngineOilPressureChannelID(i, true), SimNetVariables.GetEngineOilPressureChannelName(i), "Pressure", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetEngineOilTempChannelID(i, true), SimNetVariables.GetEngineOilTempChannelName(i), "Temperature", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetEngineTempChannelID(i, true), SimNetVariables.GetEngineTempChannelName(i), "Temperature", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetEngineAlternatorPotentialChannelID(i, true), SimNetVariables.GetEngineAlternatorPotentialChannelName(i), "Voltage", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetEngineTotalHoursChannelID(i, true), SimNetVariables.GetEngineTotalHoursChannelName(i), "Duration", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetEngineCoolantPressureChannelID(i, true), SimNetVariables.GetEngineCoolantPressureChannelName(i), "Pressure", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetEngineFuelPressureChannelID(i, true), SimNetVariables.GetEngineFuelPressureChannelName(i), "Pressure", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetEnginePercentLoadChannelID(i, true), SimNetVariables.GetEnginePercentLoadChannelName(i), "Percent", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetEnginePercentTorqueChannelID(i, true), SimNetVariables.GetEnginePercentTorqueChannelName(i), "Percent", ChannelTypes.NMEA2000, string.Empty));

            }
            // Same pattern per battery; like the tank, transmission and rudder loops below, each
            // index adds a fixed set of definitions.
            for (byte i = 0; i < SimNetVariables.NumberOfSupportedBatteries; ++i)
            {
                AddSystemChannel(new ChannelData(SimNetVariables.GetBatteryCurrentChannelID(i, true), SimNetVariables.GetBatteryCurrentChannelName(i), "CurrentElectrical", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetBatteryVoltageChannelID(i, true), SimNetVariables.GetBatteryVoltageChannelName(i), "Voltage", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetBatteryTempChannelID(i, true), SimNetVariables.GetBatteryTempChannelName(i), "Temperature", ChannelTypes.NMEA2000, string.Empty));

            }
            for (byte i = 0; i < SimNetVariables.NumberOfSupportedTanks; ++i)
            {
                AddSystemChannel(new ChannelData(SimNetVariables.GetTankFuelLevelChannelID(i, true), SimNetVariables.GetTankFuelLevelChannelName(i), "Percent", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetTankOilLevelChannelID(i, true), SimNetVariables.GetTankOilLevelChannelName(i), "Percent", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetTankFreshWaterLevelChannelID(i, true), SimNetVariables.GetTankFreshWaterLevelChannelName(i), "Percent", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetTankWasteWaterLevelChannelID(i, true), SimNetVariables.GetTankWasteWaterLevelChannelName(i), "Percent", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetTankSewageLevelChannelID(i, true), SimNetVariables.GetTankSewageLevelChannelName(i), "Percent", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetTankCapacityChannelID(i, true), SimNetVariables.GetTankCapacityChannelName(i), "Volume", ChannelTypes.NMEA2000, string.Empty));
            }
            for (byte i = 0; i < SimNetVariables.NumberOfSupportedEngines; ++i)
            {
                AddSystemChannel(new ChannelData(SimNetVariables.GetTransmissionGearChannelID(i, true), SimNetVariables.GetTransmissionGearChannelName(i), "Scalar", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetTransmissionOilPressureChannelID(i, true), SimNetVariables.GetTransmissionOilPressureChannelName(i), "Pressure", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetTransmissionOilTempChannelID(i, true), SimNetVariables.GetTransmissionOilTempChannelName(i), "Temperature", ChannelTypes.NMEA2000, string.Empty));
            }

            for (byte i = 0; i < SimNetVariables.NumberOfSupportedEngines; ++i)
            {
                // Rudder definitions also loop over the number of supported engines, and the
                // direction order IDs built here are the ones AddSystemChannelFacade wraps in the
                // rudder facade.
                AddSystemChannel(new ChannelData(SimNetVariables.GetRudderDirectionOrderChannelID(i, true), SimNetVariables.GetRudderDirectionOrderChannelName(i), "String", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetRudderAngleOrderChannelID(i, true), SimNetVariables.GetRudderAngleOrderChannelName(i), "BearingPortStarboard", ChannelTypes.NMEA2000, string.Empty));
                AddSystemChannel(new ChannelData(SimNetVariables.GetRudderPositionChannelID(i, true), SimNetVariables.GetRudderPositionChannelName(i), "BearingPortStarboard", ChannelTypes.NMEA2000, string.Empty));
            }


            // Calculated channels

            // Mag.Variation+Automatic is calculated from either a NMEA0183 or an NMEA2000 channel.
            AddUserChannel("Mag.Variation+Automatic", "GPS Magnetic Variation",
                           new string[] { "Mag.Variation+Automatic-NMEA0183", "Mag.Variation+Automatic-NMEA2000" });
            // Mag.Variation is calculated from either a Mag.Variation+Automatic or Mag.Variation+Manual channel.
            AddUserChannel("Mag.Variation", "Magnetic Variation",
                           new string[] { "Mag.Variation+Automatic", "Mag.Variation+Manual" });
            // Selectors like this one list the NMEA 0183 source before the NMEA 2000 source;
            // AddUserChannel keeps that order in the facade.
            AddUserChannel("Vessel.Heading.Ground+True", "COG (True)",
                           new string[] { "Vessel.Heading.Ground+True-NMEA0183", "Vessel.Heading.Ground+True-NMEA2000" });
            // Magnetic COG has only an NMEA 2000 source, so this selector exists only if that
            // system channel was built.
            AddUserChannel("Vessel.Heading.Ground+Mag", "COG (Mag)",
                           new string[] { "Vessel.Heading.Ground+Mag-NMEA2000" });
            AddUserChannel("Vessel.Heading.Compass+True", "Heading (True)",
                           new string[] { "Vessel.Heading.Compass+True-NMEA0183", "Vessel.Heading.Compass+True-NMEA2000" });
                            
            AddUserChannel("Vessel.Heading.Compass+Mag", "Heading (Mag)",
                            new string[] { "Vessel.Heading.Compass+Mag-NMEA0183", "Vessel.Heading.Compass+Mag-NMEA2000" });
            // Depth, and later water temperature and water speed, list the sounder source ahead of
            // the NMEA 0183 and NMEA 2000 sources.
            AddUserChannel("Depth+Transducer", "Depth Below Transducer",
                            new string[] { "Depth+Transducer-Sounder", "Depth+Transducer-NMEA0183", "Depth+Transducer-NMEA2000" });
            AddUserChannel("Wind.True.Speed", "True Wind Speed",
                            new string[] { "Wind.True.Speed-NMEA0183", "Wind.True.Speed-NMEA2000" });
            AddUserChannel("Wind.Apparent.Speed", "Apparent Wind Speed", 
                            new string[] { "Wind.Apparent.Speed-NMEA0183", "Wind.Apparent.Speed-NMEA2000" });
            AddUserChannel("Nav.GSAFixMode", "GSA Fix Mode", 
                            new string[] { "Nav.GSAFixMode-NMEA0183", "Nav.GSAFixMode-NMEA2000" });
            AddUserChannel("Nav.GPS.HDOP", "GPS Horizontal Dilution Of Precision",
                            new string[] { "Nav.GPS.HDOP-NMEA0183", "Nav.GPS.HDOP-NMEA2000" });
            AddUserChannel("Nav.GPS.Quality", "GPS Quality",
                            new string[] { "Nav.GPS.Quality-NMEA0183", "Nav.GPS.Quality-NMEA2000" });
            AddUserChannel("Nav.GPS.NumSatellites", "Number of Satellites in Fix",
                            new string[] { "Nav.GPS.NumSatellites-NMEA0183", "Nav.GPS.NumSatellites-NMEA2000" });
            AddUserChannel("Nav.GPS.GeoidalSeparation", "Geoidal Separation",
                            new string[] { "Nav.GPS.GeoidalSeparation-NMEA0183", "Nav.GPS.GeoidalSeparation-NMEA2000" });
            AddUserChannel("Nav.GPS.DiffRefStation", "GPS Differential Reference Station",
                            new string[] { "Nav.GPS.DiffRefStation-NMEA0183", "Nav.GPS.DiffRefStation-NMEA2000" });
            AddUserChannel("Nav.GPS.AgeData", "GPS Age Data",
                            new string[] { "Nav.GPS.AgeData-NMEA0183", "Nav.GPS.AgeData-NMEA2000" });
            AddUserChannel("Vessel.Pos", "GPS Position (Lat/Long)",
                            new string[] { "Vessel.Pos-NMEA0183", "Vessel.Pos-NMEA2000" });
            AddUserChannel("Vessel.Altitude", "Altitude at Vessel's Position",
                            new string[] { "Vessel.Altitude-NMEA0183", "Vessel.Altitude-NMEA2000" });
            // UTC and local time list the NMEA 2000 source first, the reverse of most other
            // selectors.
            AddUserChannel("Nav.UTC", "UTC", 
                            new string[] { "Nav.UTC-NMEA2000", "Nav.UTC-NMEA0183" });
            AddUserChannel("Nav.LocalTime", "Local Time", 
                            new string[] { "Nav.LocalTime-NMEA2000", "Nav.LocalTime-NMEA0183" });
            AddUserChannel("Vessel.Speed.Ground", "Speed Over Ground",
                            new string[] { "Vessel.Speed.Ground-NMEA0183", "Vessel.Speed.Ground-NMEA2000" });
            AddUserChannel("Vessel.Pos.Long", "GPS Longitude",
                            new string[] { "Vessel.Pos.Long-NMEA0183", "Vessel.Pos.Long-NMEA2000" });
            AddUserChannel("Vessel.Pos.Lat", "GPS Latitude",
                            new string[] { "Vessel.Pos.Lat-NMEA0183", "Vessel.Pos.Lat-NMEA2000" });
            AddUserChannel("Temperature.Water", "Water Temperature",
                            new string[] { "Temperature.Water-Sounder", "Temperature.Water-NMEA0183", "Temperature.Water-NMEA2000" });
            AddUserChannel("Vessel.Speed.Water", "Speed through Water",
                            new string[] { "Vessel.Speed.Water-Sounder", "Vessel.Speed.Water-NMEA0183", "Vessel.Speed.Water-NMEA2000" });
            AddUserChannel("GPS.Satellites", "Satellites",
                            new string[] { "GPS.Satellites-NMEA0183", "GPS.Satellites-NMEA2000" });


            // calculated channels
            AddSystemChannel(new ChannelData("Nav.Waypoint.Next.XTE", "Cross Track Error", "DistanceLarge", ChannelTypes.APP, string.Empty));
            // APP channels are added after the selectors. Each gets a facade under its own ID, so
            // the CALC definitions below can read values such as Nav.Dest.DirectionToSteer+True
            // from the user channels.
            AddSystemChannel(new ChannelData("Vessel.Underway", "Underway", "Boolean", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Position.TDs", "GPS Position (TDs)", "string", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Dest.DirectionToSteer+True", "Direction To Steer (True)", "Bearing", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Dest.DTG", "Destination Distance To Go- Gt Circle", "DistanceLarge", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Dest.ETA", "Destination - Estimated Time of Arrival", "TimeLocal", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Dest.TTG", "Destination Time To Go", "Duration", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Waypoint.Next.Distance", "Active Waypoint Distance to Go- Gt Circle", "DistanceLarge", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Waypoint.Next.ETA", "Active Waypoint Estimated Time Arrival", "TimeLocal", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Waypoint.Next.Name", "Active Waypoint Name", "String", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Waypoint.Next.TTG", "Active Waypoint Time To Go", "Duration", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Waypoint.Next.Turn", "Turn to Active Waypoint", "BearingRel", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Waypoint.Next.VMG.Calc", "Velocity Made Good to waypoint", "Speed", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Dest.Bearing+True", "Bearing Origin To Destination (True)", "Bearing", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Dest+True", "Bearing Destination To Origin (True)", "Bearing", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Waypoint.Lat", "Active Waypoint Latitude", "Scalar", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Waypoint.Lon", "Active Waypoint Longitude", "Scalar", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Waypoint.Prev.Name", "Origin Waypoint Name", "String", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Dest.Arrived", "Arrived At Waypoint", "Boolean", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.HTD+True", "Heading To Destination (True)", "Bearing", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Dest.WP.Bearing+True", "Bearing Destination To Waypoint (True)-Gt Circle", "Bearing", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Nav.Dest.Passed", "Status Perpendicular Passed Destination Waypoint", "Boolean", ChannelTypes.APP, string.Empty));
            AddSystemChannel(new ChannelData("Wind.VMG", "Velocity Made Good Upwind", "Speed", ChannelTypes.APP, string.Empty));

            // calculated channels
            AddSystemChannel(new ChannelData("Vessel.Heading.Compass.Calc+True", "Heading (True) Calculated", "Bearing", ChannelTypes.CALC, "Bearing"));
            // CALC definitions come after Mag.Variation, the heading selectors, Depth+Transducer
            // and the destination APP channels, all of which they read while being built.
            AddSystemChannel(new ChannelData("Depth+Keel", "Depth Below Keel", "Depth", ChannelTypes.CALC, "Depth"));
            AddSystemChannel(new ChannelData("Vessel.Heading.Ground.Calc+Mag", "COG (Mag) Calculated", "Bearing", ChannelTypes.CALC, "Bearing"));
            AddSystemChannel(new ChannelData("Depth+Water", "Depth Below Surface", "Depth", ChannelTypes.CALC, "Depth"));
            AddSystemChannel(new ChannelData("Nav.Dest.DirectionToSteer+Mag", "Direction To Steer (Mag)", "Bearing", ChannelTypes.CALC, "Bearing"));
            AddSystemChannel(new ChannelData("Nav.Dest.Bearing+Mag", "Bearing Origin To Destination (Mag)", "Bearing", ChannelTypes.CALC, "Bearing"));
            AddSystemChannel(new ChannelData("Nav.Dest+Mag", "Bearing Destination To Origin (Magnetic)", "Bearing", ChannelTypes.CALC, "Bearing"));
            AddSystemChannel(new ChannelData("Nav.HTD+Mag", "Heading To Destination (Mag)", "Bearing", ChannelTypes.CALC, "Bearing"));
            AddSystemChannel(new ChannelData("Nav.Dest.WP.Bearing+Mag", "Bearing Destination To Waypoint (Mag)- Gt Circle", "Bearing", ChannelTypes.CALC, "Bearing"));
            AddSystemChannel(new ChannelData("Vessel.Heading.Compass.Calc+Mag", "Heading (Mag) Calculated", "Bearing", ChannelTypes.CALC, "Bearing"));

            // Must stay ahead of the two wind direction CALC definitions below, which read
            // Wind.True.Angle from the user channels when they are built.
            AddUserChannel("Wind.True.Angle", "True Wind Angle", new string[] { "Wind.True.Angle-NMEA0183", "Wind.True.Angle-NMEA2000" });
            AddSystemChannel(new ChannelData("Wind.True.Direction+Mag", "True Wind Direction (Mag)", "Bearing", ChannelTypes.CALC, "Bearing"));
            AddSystemChannel(new ChannelData("Wind.True.Direction+True", "True Wind Direction (True)", "Bearing", ChannelTypes.CALC, "Bearing"));
            AddUserChannel("Wind.Apparent.Angle", "Apparent Wind Angle", new string[] { "Wind.Apparent.Angle-NMEA0183", "Wind.Apparent.Angle-NMEA2000" });
            AddUserChannel("Vessel.RateOfTurn", "Rate Of Turn", new string[] { "Vessel.RateOfTurn-NMEA2000" });
            
            // These selectors pair an APP true bearing with its CALC magnetic form, so they must
            // come after both.
            AddUserChannel("Nav.Dest.WP.Bearing", "Active Waypoint Bearing - Gt Circle", new string[] { "Nav.Dest.WP.Bearing+True", "Nav.Dest.WP.Bearing+Mag" });
            AddUserChannel("Nav.HTD", "Heading To Destination", new string[] { "Nav.HTD+True", "Nav.HTD+Mag" });
            AddUserChannel("Nav.Dest", "Bearing Destination To Origin", new string[] { "Nav.Dest+True", "Nav.Dest+Mag" });
            AddUserChannel("Nav.Dest.Bearing", "Bearing Origin To Destination", new string[] { "Nav.Dest.Bearing+True", "Nav.Dest.Bearing+Mag" });
            // Unlike the CALC pair above, this selector's sources are the two NMEA 2000 wind
            // direction channels.
            AddUserChannel("Wind.True.Direction", "True Wind Direction", new string[] { "Wind.True.Direction+True-NMEA2000", "Wind.True.Direction+Mag-NMEA2000" });
            // Six sources: NMEA 2000, NMEA 0183, then both calculated headings. One missing source
            // skips the whole selector.
            AddUserChannel("Vessel.Heading.Compass", "Heading", new string[] { "Vessel.Heading.Compass+Mag-NMEA2000", "Vessel.Heading.Compass+True-NMEA2000",
                                                                               "Vessel.Heading.Compass+Mag-NMEA0183", "Vessel.Heading.Compass+True-NMEA0183",
                                                                               "Vessel.Heading.Compass.Calc+Mag", "Vessel.Heading.Compass.Calc+True"});
 
            // Four sources, the last of them the calculated magnetic COG, which must already
            // exist.
            AddUserChannel("Vessel.Heading.Ground", "Course Over Ground", new string[] { "Vessel.Heading.Ground+Mag-NMEA2000", "Vessel.Heading.Ground+True-NMEA2000",
                                                                                         "Vessel.Heading.Ground+True-NMEA0183", "Vessel.Heading.Ground.Calc+Mag"});
            // Single source: the APP-calculated VMG, not the NMEA 2000 one.
            AddUserChannel("Nav.Waypoint.Next.VMG", "Velocity Made Good to waypoint", new string[]{"Nav.Waypoint.Next.VMG.Calc"});

 
            // Each per-index user channel wraps exactly one system channel: the ID with the flag
            // false names the user channel and the ID with the flag true names its source.
            for (byte i = 0; i < SimNetVariables.NumberOfSupportedEngines; ++i)
            {
                AddUserChannel(SimNetVariables.GetEngineSpeedChannelID(i, false), SimNetVariables.GetEngineSpeedChannelName(i), new string[] {SimNetVariables.GetEngineSpeedChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetEngineBoostPressureChannelID(i, false), SimNetVariables.GetEngineBoostPressureChannelName(i), new string[] { SimNetVariables.GetEngineBoostPressureChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetEngineTiltTrimChannelID(i, false), SimNetVariables.GetEngineTiltTrimChannelName(i), new string[] { SimNetVariables.GetEngineTiltTrimChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetEngineFuelRateChannelID(i, false), SimNetVariables.GetEngineFuelRateChannelName(i), new string[] { SimNetVariables.GetEngineFuelRateChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetEngineOilPressureChannelID(i, false), SimNetVariables.GetEngineOilPressureChannelName(i), new string[] { SimNetVariables.GetEngineOilPressureChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetEngineOilTempChannelID(i, false), SimNetVariables.GetEngineOilTempChannelName(i), new string[] { SimNetVariables.GetEngineOilTempChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetEngineTempChannelID(i, false), SimNetVariables.GetEngineTempChannelName(i), new string[] { SimNetVariables.GetEngineTempChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetEngineAlternatorPotentialChannelID(i, false), SimNetVariables.GetEngineAlternatorPotentialChannelName(i), new string[] { SimNetVariables.GetEngineAlternatorPotentialChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetEngineTotalHoursChannelID(i, false), SimNetVariables.GetEngineTotalHoursChannelName(i), new string[] { SimNetVariables.GetEngineTotalHoursChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetEngineCoolantPressureChannelID(i, false), SimNetVariables.GetEngineCoolantPressureChannelName(i), new string[] { SimNetVariables.GetEngineCoolantPressureChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetEngineFuelPressureChannelID(i, false), SimNetVariables.GetEngineFuelPressureChannelName(i), new string[] { SimNetVariables.GetEngineFuelPressureChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetEnginePercentLoadChannelID(i, false), SimNetVariables.GetEnginePercentLoadChannelName(i), new string[] { SimNetVariables.GetEnginePercentLoadChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetEnginePercentTorqueChannelID(i, false), SimNetVariables.GetEnginePercentTorqueChannelName(i), new string[] { SimNetVariables.GetEnginePercentTorqueChannelID(i, true) });
            }
            for (byte i = 0; i < SimNetVariables.NumberOfSupportedBatteries; ++i)
            {
                AddUserChannel(SimNetVariables.GetBatteryCurrentChannelID(i, false), SimNetVariables.GetBatteryCurrentChannelName(i), new string[] { SimNetVariables.GetBatteryCurrentChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetBatteryVoltageChannelID(i, false), SimNetVariables.GetBatteryVoltageChannelName(i), new string[] { SimNetVariables.GetBatteryVoltageChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetBatteryTempChannelID(i, false), SimNetVariables.GetBatteryTempChannelName(i), new string[] { SimNetVariables.GetBatteryTempChannelID(i, true) });
            }
            for (byte i = 0; i < SimNetVariables.NumberOfSupportedTanks; ++i)
            {
                AddUserChannel(SimNetVariables.GetTankFuelLevelChannelID(i, false), SimNetVariables.GetTankFuelLevelChannelName(i), new string[] { SimNetVariables.GetTankFuelLevelChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetTankOilLevelChannelID(i, false), SimNetVariables.GetTankOilLevelChannelName(i), new string[] { SimNetVariables.GetTankOilLevelChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetTankFreshWaterLevelChannelID(i, false), SimNetVariables.GetTankFreshWaterLevelChannelName(i), new string[] { SimNetVariables.GetTankFreshWaterLevelChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetTankWasteWaterLevelChannelID(i, false), SimNetVariables.GetTankWasteWaterLevelChannelName(i), new string[] { SimNetVariables.GetTankWasteWaterLevelChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetTankSewageLevelChannelID(i, false), SimNetVariables.GetTankSewageLevelChannelName(i), new string[] { SimNetVariables.GetTankSewageLevelChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetTankCapacityChannelID(i, false), SimNetVariables.GetTankCapacityChannelName(i), new string[] { SimNetVariables.GetTankCapacityChannelID(i, true) });
            }
            for (byte i = 0; i < SimNetVariables.NumberOfSupportedEngines; ++i)
            {
                AddUserChannel(SimNetVariables.GetTransmissionGearChannelID(i, false), SimNetVariables.GetTransmissionGearChannelName(i), new string[] { SimNetVariables.GetTransmissionGearChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetTransmissionOilPressureChannelID(i, false), SimNetVariables.GetTransmissionOilPressureChannelName(i), new string[] { SimNetVariables.GetTransmissionOilPressureChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetTransmissionOilTempChannelID(i, false), SimNetVariables.GetTransmissionOilTempChannelName(i), new string[] { SimNetVariables.GetTransmissionOilTempChannelID(i, true) });
            }

            for (byte i = 0; i < SimNetVariables.NumberOfSupportedEngines; ++i)
            {
                AddUserChannel(SimNetVariables.GetRudderDirectionOrderChannelID(i, false), SimNetVariables.GetRudderDirectionOrderChannelName(i), new string[] { SimNetVariables.GetRudderDirectionOrderChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetRudderAngleOrderChannelID(i, false), SimNetVariables.GetRudderAngleOrderChannelName(i), new string[] { SimNetVariables.GetRudderAngleOrderChannelID(i, true) });
                AddUserChannel(SimNetVariables.GetRudderPositionChannelID(i, false), SimNetVariables.GetRudderPositionChannelName(i), new string[] { SimNetVariables.GetRudderPositionChannelID(i, true) });
            }
        }

        /// <summary>
        /// Create the Channels now
        /// Note that is possible that some channels work  for NMEA data source but does not work for the SIM.
        /// In such as case we do not add the channel.
        /// </summary>
        public void Initialize()
        {
            // Same lock as Shutdown, so a concurrent Shutdown waits until initialization is
            // complete.
            lock (this)
            {
                if (_Initialized) { return; }

                // New containers on every run, so after a Shutdown the next Initialize starts with
                // empty ones.
                _SystemChannels = new SystemChannels();
                _UserChannels = new UserChannels();
                _ClientChannels = new ClientChannelContainer();

                // Get the channeldefinitions for the current setup
                _ChannelFailoverConfig = ConfigurationResourceRetriever.GetDataSet<ChannelFailoverConfig>();
                _ChannelAttributes = ConfigurationResourceRetriever.GetDataSet<ChannelAttributes>();

                // Settings are cached before CreateChannels because the constant channels are
                // seeded from these fields while they are built.
                _PositionMagneticDeviation = _GlobalProperties.PositionMagneticDeviation;
                // Keel offset and draft are stored as metre values converted to text; the
                // variation stays a double in degrees.
                _SounderKeelOffset = Convert.ToString(_GlobalProperties.SounderKeelOffset.InMeters);
                _VesselStatisticsDraft = _GlobalProperties.VesselStatisticsDraft.InMeters.ToString();
                _MagneticVariation = _GlobalProperties.PositionManualVariation.InDeg;

                // The server is created only while the field is null and only if the network is
                // available at this moment; otherwise this run has no server.
                if (_DataChannelServer == null && NetworkAvailabilityHandler.Instance.IsNetworkAvailable)
                {
                    var ipAddressList = IPAddressListHelper.IPAddressList;

                    // FindIndex gives the position of the first address that IsNotLoopBack
                    // accepts.
                    int ipIndex = ipAddressList.FindIndex(IsNotLoopBack);

                    // The server listens on that address at port 4111 and is handed the same user
                    // channel container that CreateChannels fills afterwards.
                    _DataChannelServer = new DataChannelServer(new IPEndPoint(ipAddressList[ipIndex], 4111), _UserChannels);

                    _DataChannelServer.Initialise();
                }

                CreateChannels();

                // Set last, so an exception from CreateChannels leaves initialization unmarked and
                // a later call tries again.
                _Initialized = true;
            }
        }

        /// <summary>
        /// Returns false for the loopback address
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        private bool IsNotLoopBack(System.Net.IPAddress address)
        {
            if (address.Equals(IPAddress.Loopback))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tagged with the event-args type it handles; it passes the selected heading's bearing
        /// mode and the calc flag on to NauticalFormatProvider.
        /// </summary>
        [EventHandler(typeof(HeadingChangedEventArgs))]
        private void OnHeadingChanged(Angle heading, BearingMode channel, bool calc)
        {
            NauticalFormatProvider.Instance.UpdatedSelectedHeadingChannel(channel);
            NauticalFormatProvider.Instance.UpdateMagVarAvailability(calc);
        }


        /// <summary>
        /// Looks the ID up under the instance lock. An unknown ID returns null; a channel that does
        /// not implement IUserChannel makes the cast throw an InvalidCastException.
        /// </summary>
        public IUserChannel GetUserChannelByID(string id)
        {
            IUserChannel userChannel;

            lock (this)
            {
                userChannel = (IUserChannel)_UserChannels.GetChannelID(id);
            }
            
            return userChannel;
        }

        /// <summary>
        /// Returns null for an unknown ID; the lock keeps the lookup from running in the middle of
        /// Initialize or Shutdown.
        /// </summary>
        public IChannel GetSystemChannelByID(string id)
        {
            IChannel channel = null;

            lock (this)
            {
                channel = _SystemChannels.GetChannelID(id);
                
            }
            return channel;
        }

        /// <summary>
        /// Returns the channel wrapped by a user facade. Unlike the other lookups it takes no lock.
        /// </summary>
        public IChannel GetFacadeChannel(string ChannelID)
        {
            IChannel UserChannel = _UserChannels.GetChannelID(ChannelID);
            ChannelFacade UserFacadeChannel = UserChannel as ChannelFacade;
            return UserFacadeChannel.FacadeChannel;

        }

        /// <summary>
        /// Rebuilds the client channel list from the current user channels and copies its entries
        /// into a new container, so the caller's result is not emptied when the next call clears
        /// the shared list. The entries are the same ClientChannel objects, not copies.
        /// </summary>
        public IClientChannels GetClonedClientChannels()
        {
            ClientChannelContainer channels = new ClientChannelContainer();
            // The rebuild runs under a toolkit TimeLock on this object, the same object the other
            // methods lock.
            using (Torrimex.Toolkit.DisposableBase.TimeLock.Try(this))
            {
                PopulateClientChannels();
                foreach (IClientChannel channel in _ClientChannels)
                {
                    channels.Add(channel);
                }
            }
            return channels;
        }

        /// <summary>
        /// Returns the Abbreviation column or an empty string. The raw column is tested for DBNull
        /// first because a typed DataSet row property throws when its column holds a null value.
        /// </summary>
        private string GetDisplayTitle(string channelID)
        {
            ChannelAttributes.ChannelAttributeRow channelAttributeRow = _ChannelAttributes.ChannelAttribute.FindByChannelID(channelID);

            string result = string.Empty;

            if (channelAttributeRow != null && channelAttributeRow["Abbreviation"] != DBNull.Value)
            {
                result = channelAttributeRow.Abbreviation;
            }

            return result;
        }

        /// <summary>
        /// Replaces the shared client list with one snapshot per user channel, taking the value,
        /// availability, text, group, title and instance data as they are at this moment. A channel
        /// that throws while being copied is left out; all such IDs are collected and logged once
        /// at error level with their count, so two failures log both IDs followed by = 2 channels.
        /// </summary>
        private void PopulateClientChannels()
        {
            _ClientChannels.Clear();
            StringBuilder failed = null;
            int failCount = 0;

            foreach (IChannel channel in _UserChannels)
            {
                try
                {
                    _ClientChannels.Add(new ClientChannel(
                        channel.ChannelID, 
                        channel.ChannelName, 
                        channel.CurrentValue, 
                        channel.IsAvailable, 
                        channel.MeasurementType, 
                        channel.TextValue, 
                        GetUserChannelGroup(channel), 
                        GetDisplayTitle(channel.ChannelID),
                        this.HasUserChannelMultyInstances(channel.ChannelID),
                        this.GetUserChannelInstanceID(channel.ChannelID)));
                }
                catch
                {
                    // The builder is created on the first failure only, so nothing is logged when
                    // every channel copies.
                    if (failed == null)
                    {
                        failed = new StringBuilder("Cannot create client channels:").AppendLine();
                    }
                    failed.Append(channel.ChannelID).AppendLine();
                    failCount++;
                }
            }

            if (failed != null)
            {
                TraceLogFilter.WriteLine(TraceLevel.Error, "{0}{1}= {2} channels", failed.ToString(), Environment.NewLine, failCount);
            }
        }

        /// <summary>
        /// Debug dump of channels whose ID matches the pattern, in three sections each followed by
        /// a blank line: every matching system channel, then only available user channels, both
        /// sorted by ID, then available client channels in the order the last
        /// GetClonedClientChannels call left them.
        /// </summary>
        public string GetSnapshot(System.Text.RegularExpressions.Regex r)
        {
            StringBuilder sb = new StringBuilder();
            foreach (IChannel channel in new ChannelSorter(_SystemChannels).Sort())
            {
                if (r.IsMatch(channel.ChannelID))
                {
                    sb.Append("System: ").AppendLine(channel.ToDebugInfo());
                }
            }
            sb.AppendLine();
            foreach (IChannel channel in new ChannelSorter(_UserChannels).Sort())
            {
                // User and client entries are filtered on availability as well; system entries are
                // listed whether available or not.
                if (channel.IsAvailable && r.IsMatch(channel.ChannelID))
                {
                    sb.Append("User: ").AppendLine(channel.ToDebugInfo());
                }
            }
            sb.AppendLine();
            foreach (ClientChannel channel in _ClientChannels)
            {
                if (channel.IsAvailable && r.IsMatch(channel.ChannelID))
                {
                    sb.Append("Client: ").AppendLine(channel.ToDebugInfo());
                }
            }
            sb.AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// Support snapshot sorting 
        /// </summary>
        private class ChannelSorter : IComparer<IChannel>
        {
            /// <summary>
            /// Container whose channels are copied and sorted; the container itself is never
            /// reordered.
            /// </summary>
            BaseChannelContainer _Container;

            internal ChannelSorter(BaseChannelContainer container)
            {
                _Container = container;
            }

            /// <summary>
            /// Copies the container into a new array and sorts that array, so the caller gets an
            /// ordered copy.
            /// </summary>
            internal IChannel[] Sort()
            {
                IChannel[] channels = new IChannel[_Container.Count];
                _Container.CopyTo(channels, 0);
                Array.Sort(channels, this);
                return channels;
            }

            #region IComparer<IChannel> Members
            /// <summary>
            /// Orders by string.Compare on the IDs, which compares by the current culture rather
            /// than ordinally.
            /// </summary>
            public int Compare(IChannel x, IChannel y)
            {
                return string.Compare(x.ChannelID, y.ChannelID);
            }
            #endregion
        }
    }
}
