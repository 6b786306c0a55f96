#define TRACE
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

using ComponentModel = System.ComponentModel;
using GlobalProperties = Torrimex.Obdatra.SetupProperties.GlobalProperties;
using ExceptionManager = Torrimex.Toolkit.ExceptionManagement.ExceptionManager;
using TraceLogFilter = Torrimex.Obdatra.Logging.TraceLogFilter;
using TraceLoggingFilters = Torrimex.Obdatra.TraceLoggingFilters.TraceLogFilters;
using ChannelChangedEventArgs = Torrimex.Obdatra.EventMediatorPublishableEvents.ChannelChangedEventArgs;
using PublishableEventArgs = Torrimex.Obdatra.EventMediatorInterface.PublishableEventArgs;
using EventMediatorFacade = Torrimex.Obdatra.EventMediator.EventMediatorFacade;
using LT = Torrimex.Toolkit.LanguageTranslation.LT;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
	/// <summary>
	/// This is a container channel, it holds up to n number of other channels. A single channel is exposed.
	/// The ChannelFacade will provide a boolean function whether it can actually supply values.
	/// Therefore if there is a valid data point for any channel it will call its change event.
	/// </summary>
	[ComponentModel.DefaultEvent("ChannelChanged"), ComponentModel.DefaultProperty("TextValue")]
	public class ChannelFacade : IUserChannel, ISubject
	{
		#region Fields
		/// <summary>
		/// Priority order: SelectChannel picks the first eligible, available entry, so index 0 is
		/// the preferred source. Index 0 also supplies ChannelUnitInfo and MeasurementType,
		/// whichever source is selected.
		/// </summary>
		private readonly IChannel[] _SourceChannels;
		/// <summary>
		/// Counts subscriptions across all public events of this facade, not per event. While it is
		/// above zero, the value and unit events of the selected source are hooked.
		/// </summary>
		private int _EventCount;
		private bool _IsDisposed;
		/// <summary>
		/// Numeric format for Scalar text. For example, DigitalDecimalPlaces 2 gives "F2". It stays
		/// null when the attribute is absent, and double.ToString then uses the general format.
		/// </summary>
		private string _Decimals;
		private readonly string _ChannelID;
		private readonly string _ChannelName;
		private readonly ChannelConfig.MeasurementType _MeasurementType;
		private long _TimeStamp;
		/// <summary>
		/// Keyed by the static Event* objects below, compared by reference; each instance has its
		/// own list.
		/// </summary>
		private ComponentModel.EventHandlerList myChangeEvents = new ComponentModel.EventHandlerList();
		#endregion

		#region Debug information
		/// <summary>
		/// Builds one line: ID, selected index, value, text and availability, then each source,
		/// with "-&gt;" before the selected one. Reading CurrentValue here can run SelectChannel
		/// and so change the selection. Any exception yields "error".
		/// </summary>
		public string ToDebugInfo()
		{
			try
			{
				object cv = CurrentValue;
				string valueText = cv == null ? "null" : cv.ToString();
				StringBuilder sb = new StringBuilder();
				sb.Append("{ ");
				int idx = 0;
				foreach (IChannel c in _SourceChannels)
				{
					if (_CurrentIndex == idx) sb.Append("->");
					sb.Append(c.ToDebugInfo());
					sb.Append(", ");
					++idx;
				}
				// Drops the trailing ", ". With no sources the length is 2, so the opening "{ " is
				// kept.
				if (sb.Length > 2) sb.Length -= 2;
				sb.Append("}");
				string s = String.Format("{0}[{1}] {2} `{3}` {4} := {5}", 
					ChannelID, _CurrentIndex, valueText, TextValue, IsAvailable ? "OK" : "unavailable", sb);
				// Escapes newlines so a multi-line value stays on one log line.
				return s.Replace("\n", @"\n");
			}
			catch
			{
				return "error";
			}
		}
		#endregion

		#region Events
		private static readonly Object EventChannelIsAvailable = new Object();
		private static readonly Object EventChannelChanged = new Object();
		private static readonly Object EventCurrentValue = new Object();
		private static readonly Object EventTextValue = new Object();
		private static readonly Object EventDescriptionChanged = new Object();
		private static readonly Object EventChannelUnitInfo = new Object();
		// Raised when TextValue property has changed
		public event EventHandler TextValueChanged
		{
			add { this.OnEventHandlerAddedOrRemoved(EventTextValue,value,true); }
			remove { this.OnEventHandlerAddedOrRemoved(EventTextValue,value,false); }
		}

		// Raised when CurrentValue property has changed
		public event EventHandler ChannelChanged
		{
			add { this.OnEventHandlerAddedOrRemoved(EventChannelChanged, value, true); }
			remove { this.OnEventHandlerAddedOrRemoved(EventChannelChanged, value, false); }
		}

		// Raised when ChannelUnitInfo property has changed
		public event EventHandler ChannelUnitInfoChanged
		{
			add { this.OnEventHandlerAddedOrRemoved(EventChannelUnitInfo, value, true); }
			remove { this.OnEventHandlerAddedOrRemoved(EventChannelUnitInfo, value, false); }
		}

		// Raised when CurrentValue property has changed
		public event EventHandler CurrentValueChanged
		{
			add { this.OnEventHandlerAddedOrRemoved(EventCurrentValue,value,true); }
			remove { this.OnEventHandlerAddedOrRemoved(EventCurrentValue,value,false); }
		}

		// Raised when IsAvailable property has changed
		public event EventHandler IsAvailableChanged
		{
			add { this.OnEventHandlerAddedOrRemoved(EventChannelIsAvailable,value,true); }
			remove { this.OnEventHandlerAddedOrRemoved(EventChannelIsAvailable,value,false); }
		}
		#endregion

		#region IUserChannel Properties
		// ChannelID property as a string
		public string ChannelID
		{
			get { return _ChannelID; }
		}

		// ChannelName as a string
		public string ChannelName
		{
			get { return _ChannelName; }
		}

		// ChannelUnitInformation as a string
		public Common.UnitConversion.IUnitConversionInformation ChannelUnitInfo
		{
			// Always taken from the first source. The constructor requires all sources to share
			// one measurement type.
			get { return _SourceChannels[0].ChannelUnitInfo; }
		}

		// CurrentValue property points to one of the source channels
		public object CurrentValue
		{
			get
			{
				// Never returns null. When the selected source has no value, the selection is
				// rerun once; if that also fails, the string "(null)" is returned.
				if (this.FacadeChannel != null)
				{
					if (this.FacadeChannel.CurrentValue != null)
						return this.FacadeChannel.CurrentValue;
					else
					{
						SelectChannel();
						if (this.FacadeChannel.CurrentValue != null)
							return this.FacadeChannel.CurrentValue;
						else
							return "(null)";
					}
				}
				else
					return "(null)";
			}

			set
			{
				// Requires a selected source. FacadeChannel is null only when SelectChannel's
				// bearing-mode or variation filters skip every source.
				this.FacadeChannel.CurrentValue = value;
			}
		}

		/// <summary>
		/// Checks to see if the FacadeChannel from the _SourceChannels has changed to a now available channel
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				return FacadeChannel != null ? FacadeChannel.IsAvailable : false;
			}
		}
		#endregion

		#region IChannel interface
		public string MeasurementType 
		{
			// The constructor has checked that every source reports this same string.
			get { return this._SourceChannels[0].MeasurementType; }
		}

		/// <summary>
		/// Will return the current value as a string
		/// </summary>
		public virtual string TextValue
		{
			get 
			{
				double dTextValue;
				// Only a string value that parses as a double is reformatted; for example
				// "3.14159" with "F2" gives "3.14". Non-string values fall through to the source's
				// own TextValue. The "Scalar" match is case-sensitive, unlike the constructor's
				// Enum.Parse.
				if ( string.Equals(MeasurementType, "Scalar") && this.FacadeChannel != null && double.TryParse(this.FacadeChannel.CurrentValue as string, out dTextValue))
				{
					return dTextValue.ToString(_Decimals, LT.NumberFmt);
				}
				else if (this.FacadeChannel != null)
				{
					return this.FacadeChannel.TextValue;
				}
				else
					return "(null)";
			}
		}

		// Returns the Latest TimeStamp Tranmitted from InternalChannel
		// the timestamp is used to track changes in the source channel
		public long TimeStamp
		{
			// Set by FireEvent before any handler runs, so handlers see the stamp of the event
			// being raised. The value is local-time ticks from DateTime.Now.
			get { return _TimeStamp; }
		}
		#endregion

		#region ChannelData
		/// <summary>
		/// This is a helper property that gets the ChannelDescription from the source channel
		/// since the Facade channel can switch between a bunch of channels, we need to 
		/// use that change the description.
		/// </summary>
		public string ChannelDescription
		{
			get
			{
				// Name of the selected source, so it follows the selection; the facade's own name
				// is ChannelName.
				if (this.FacadeChannel != null)
					return this.FacadeChannel.ChannelName;
				else
					return "Not Available";
			}
		}

		// Raised when TextValue property has changed
		public event EventHandler ChannelDescriptionChanged
		{
			add { this.OnEventHandlerAddedOrRemoved(EventDescriptionChanged, value, true); }
			remove { this.OnEventHandlerAddedOrRemoved(EventDescriptionChanged, value, false); }
		}
		#endregion

		#region IDispose members
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool IsDisposing)
		{
			if (!this._IsDisposed)
			{
				// The flag is set first, so a second Dispose does nothing.
				this._IsDisposed = true;
				if ( IsDisposing )
				{
					// Same condition as the constructor's subscription. The static SettingChanged
					// event holds a reference to this instance until the handler is removed.
					if ( this._SourceChannels.Length > 1 )
						SettingChanged -= new SettingChangeHandler(ChannelFacade_SettingChanged);

					// Availability handlers are removed from every source. The call below then
					// detaches only from the selected source.
					foreach( IChannel info in _SourceChannels)
						info.IsAvailableChanged -= new EventHandler(SourceChannel_IsAvailableChanged);

					// Notify the Select Channel that we are Disposing this instance
					this.OnSelectedChannelChanging();
				}
			}
		}
		#endregion

		#region String Formatting
		// Allows you to use Channel.TextValue
		public string ToString(string format, IFormatProvider formatProvider)
		{
			// A source must be selected and it must implement IFormattable, otherwise this throws.
			return ((IFormattable)FacadeChannel).ToString(format, formatProvider);
		}

		// Allows you to Write the string (channel id) just using the Channel
		public override string ToString()
		{
			// Delegates to the selected source and throws when none is selected.
			return FacadeChannel.ToString();
		}
		#endregion

		// Global Properties Object via Singleton
		private static readonly GlobalProperties _GlobalProperties = GlobalProperties.Instance;

		// Get the cached value of the BearingModeType
		internal static Common.BearingMode BearingModeType
		{
			get { return ChannelFacade._BearingModeType; }
			set
			{
				TraceLogFilter.Default.WriteLine(TraceLevel.Verbose, "Bearing Mode Changing Now");

				// Only an actual change notifies. Every facade with more than one source receives
				// it, and those of measurement type BEARING reselect.
				if (ChannelFacade._BearingModeType != value)
				{
					ChannelFacade._BearingModeType = value;
					ChannelFacade.OnSettingChanged(ChannelConfig.MeasurementType.BEARING);
				}
			}
		}
		/// <summary>
		/// Static initializers run in textual order, so _GlobalProperties must stay declared above
		/// this field and _VariationSource.
		/// </summary>
		private static Common.BearingMode _BearingModeType = _GlobalProperties.PositionBearingMode;

		// Get the cached value of the BearingModeType
		internal static Common.VariationSource VariationSource 
		{
			get { return ChannelFacade._VariationSource; }
			set
			{
				if (ChannelFacade._VariationSource != value)
				{
					ChannelFacade._VariationSource = value;
					// Reuses BEARING, so a facade follows the variation source only if its
					// sources' measurement type is BEARING.
					ChannelFacade.OnSettingChanged(ChannelConfig.MeasurementType.BEARING);
				}
			}
		}
		private static Common.VariationSource _VariationSource =_GlobalProperties.PositionVariationSource;

		// Delegate to handle changes in the setting
		private delegate void SettingChangeHandler(object Sender, ChannelConfig.MeasurementType MeasurementType);

		// field to hold the private event, must be static per instunce of the ChannelFacade Class
		private static event SettingChangeHandler SettingChanged;

		// Fires the event for SettingChange
		private static void OnSettingChanged(ChannelConfig.MeasurementType MeasurementType)
		{
			// The sender is the type because the event is static and belongs to no instance.
			if ( SettingChanged != null )
				SettingChanged(typeof(ChannelFacade), MeasurementType);
		}

		// Synchronized methods are bad because we can only support one instance when the events are launched from different sources
		private void ChannelFacade_SettingChanged(object sender, ChannelConfig.MeasurementType MeasurementType)
		{
			// Only facades whose own measurement type matches react to the broadcast.
			if ( MeasurementType == this._MeasurementType )
			{
				TraceLogFilter.Default.WriteLine(TraceLevel.Verbose, "Calling Select Channel Now");
				SelectChannel();
			}
		}

		#region Contructor
		// meant to be used with two channel parameters
		public ChannelFacade(IChannel sourceChannel, IDictionary channelAttributes)
			: this(sourceChannel.ChannelID, sourceChannel.ChannelName, new IChannel[]{ sourceChannel }, channelAttributes)
		{}

		// Constructor used to launch the ChannelFacade. This is able to dynamically flich between channels for display. 
		public ChannelFacade(string channelID, string channelName, IChannel[] sourceChannels, IDictionary channelAttributes)
		{
			// Rules checked below. There must be at least one source. The first source's
			// measurement type must name a ChannelConfig.MeasurementType member; it is parsed
			// ignoring case, and Enum.Parse throws otherwise. Every other source must report the
			// identical string, compared case-sensitively. SelectChannel runs last, after the
			// availability handlers are attached. No subscriber exists yet, so it hooks no value
			// events.
			this._ChannelID = channelID;
			this._ChannelName = channelName;
			this._SourceChannels = sourceChannels;
			// channelAttributes may be null or empty; _Decimals then stays null.
			if (channelAttributes != null && channelAttributes.Count > 0)	// must check for null given CrossChannel case
			{
				var digits = channelAttributes["DigitalDecimalPlaces"];
				// The attribute value is concatenated as given, so 2 gives "F2".
				if (digits != null) this._Decimals = "F" + digits;
			}


			// Check for the correct number of source channels
			if ( this._SourceChannels.Length < 1 )
				throw new ChannelManagerException("Failed to construct facade channel. Requires at least one source channel!");

			// Check the measurement type is the same as the constuctor legnth
			this._MeasurementType = (ChannelConfig.MeasurementType)Enum.Parse(typeof(ChannelConfig.MeasurementType),this._SourceChannels[0].MeasurementType, true);

			// if there are more than one sourceChannels check they are all the same measurement type
			foreach( IChannel c in this._SourceChannels )
				if ( this._SourceChannels[0].MeasurementType != c.MeasurementType )
					throw new ChannelManagerException("To construct a channel facade all source channels must be of the same measurement type!");

			
			// Hook up the available event for all channels
			foreach(IChannel chan in this._SourceChannels)
				chan.IsAvailableChanged += new EventHandler(SourceChannel_IsAvailableChanged);

			// Hook up the SettingChanged
			if ( this._SourceChannels.Length > 1 )
				SettingChanged += new SettingChangeHandler(ChannelFacade_SettingChanged);

			// Set the Max value, and determine the highest priority channel online
			SelectChannel();
		}
		#endregion

		#region FireEvent Method
		// Fires event to all subscribers of the interface
		protected virtual void FireEvent(params object[] keys)
		{
			// A handler exception is published and ends this call, so the remaining keys and
			// ChannelChanged are not raised. Nothing propagates to the source channel that raised
			// the event.
			try
			{
				this.UpdateTimeStamp();
				EventHandler singleHandler;

				for (int i = 0;i < keys.Length; i++ )
				{
					// ChannelChanged is held back and raised once after the loop, however many
					// keys are passed. Notify, by contrast, runs once per matching key.
					if (keys[i] != EventChannelChanged)
					{
						singleHandler = myChangeEvents[keys[i]] as EventHandler;
						if (singleHandler != null)
							singleHandler(this,EventArgs.Empty);
					}

					//Send a notification message to observers
          if (keys[i] == EventCurrentValue || keys[i] == EventChannelIsAvailable || keys[i] == EventChannelUnitInfo)
            Notify();
				}

				// Notify once only
				singleHandler = myChangeEvents[EventChannelChanged] as EventHandler;
				if (singleHandler != null)
					singleHandler(this,EventArgs.Empty);
			}
			catch ( Exception e )
			{
				string message = string.Format("Error Occured firing channel:[{0}] event.",this.ChannelName);
				ExceptionManager.Publish(new ChannelManagerException(message,e));
			}
		}
		#endregion

		#region Event Interface
		// This is what controls the Event destribution throughout the system 
		private void OnEventHandlerAddedOrRemoved(object key, Delegate value, bool Add)
		{
			if( Add )
			{
				// Always add the event to the collection
				myChangeEvents.AddHandler (key, value);

				// The first subscription to any event hooks the selected source's value and unit
				// events.
				if( Interlocked.Increment(ref this._EventCount) == 1)
					this.OnHookUpDataSourceEvents();
			}
			else
			{
				// Only remove the event that was there
				Delegate handlers = myChangeEvents[key];
				if( handlers != null )
				{
					myChangeEvents.RemoveHandler(key,value);
					// Decrements only when RemoveHandler actually changed the list, so removing a
					// handler that was never added leaves the count alone. Removing a key's last
					// handler makes the entry null, which also counts as a change.
					if ( myChangeEvents[key] != handlers && Interlocked.Decrement(ref this._EventCount) == 0)
						this.OnUnHookDataSourceEvents();
				}
			}
		}
		#endregion

		#region Helper Functions
		// Updates the time stamp. Fast TimeStamp.Now() version 1.1
		private void UpdateTimeStamp()
		{
			// Ticks is the most likely to be used. Also it is compatible with SystemTime stucture
			this._TimeStamp = DateTime.Now.Ticks;
		}
		#endregion

		#region Is Select Channel Logic
		/// <summary>
		/// -1 means no source is selected. Starting at -1 makes the constructor's SelectChannel
		/// always count as a change.
		/// </summary>
		private int _CurrentIndex = -1;	// this is the index to the currently "selected" data source

		public IChannel FacadeChannel
		{
			get
			{
				// Reading this property can run SelectChannel and so switch sources and move event
				// hooks.
				if (this._CurrentIndex != -1)
					return this._SourceChannels[this._CurrentIndex];
				else
				{
					SelectChannel();
					if (this._CurrentIndex != -1)
						return this._SourceChannels[this._CurrentIndex];
					else
						return null;
				}
			}
		}

		public IChannel[] SourceChannels
		{
			// Returns the internal array itself, not a copy.
			get { return _SourceChannels; }
		}

		// This function controls which channel is displayed
		// the selection is in order of the priority and which one is currently online
		private bool SelectChannel()
		{
			// Holds the first eligible source, online or not.
			int fallbackIndex = -1;	// used when an active channel has gone offline and there are no active channels

			// A continue inside the nested switch applies to this for loop. A source whose ID
			// names the other bearing mode or variation source is skipped entirely: it is neither
			// selectable nor a fallback. Sources not listed in the inner switch, and all sources
			// of facades with other IDs, are always eligible. Example: a CompassHeadingFixed
			// facade with sources [FixedMag, FixedTru, X] in True mode skips FixedMag. If FixedTru
			// is offline and X is online, X is chosen; if both are offline, FixedTru is kept as
			// the fallback.
			for (int i = 0; i < this._SourceChannels.Length; i++)
			{
				// Selects the position correction bearing mode
				switch( this.ChannelID )
				{
					case ChannelNames.CalculatedMagneticVariation:
						switch( this._SourceChannels[i].ChannelID )
						{
							case ChannelNames.MagneticVariationManual:
								if( _VariationSource != Common.VariationSource.Manual )
									continue;

								break;

							case ChannelNames.MagneticVariationAutomatic:
								if( _VariationSource != Common.VariationSource.Automatic )
									continue;

								break;
						}
						break;

					case ChannelNames.CompassHeadingFixed:
					case ChannelNames.CompassHeadingGround:
					case ChannelNames.WindDirection:
					case ChannelNames.DestinationBearingTo:
					case ChannelNames.BearingToWaypoint:
					case ChannelNames.BearingBetweenWaypoints:
					case ChannelNames.TACKTOSTEER:
						switch( this._SourceChannels[i].ChannelID )
						{
							case ChannelNames.CompassHeadingFixedMag:
							case ChannelNames.CompassHeadingFixedMag0183:
							case ChannelNames.CompassHeadingFixedMag2000:
							case ChannelNames.CompassHeadingCalcMag:
							case ChannelNames.CompassHeadingGroundMag:
							case ChannelNames.CompassHeadingGroundMag0183:
							case ChannelNames.CompassHeadingGroundMag2000:
							case ChannelNames.CompassHeadingCalcGroundMag:
							case ChannelNames.WindDirectionMag:
							case ChannelNames.WindDirectionMag2000:
							case ChannelNames.DestinationBearingToMag:
							case ChannelNames.DestinationTackToSteerMag:
							case ChannelNames.BearingWaypointToWaypointMag:
							case ChannelNames.DestinationMag:
							case ChannelNames.TackToSteerMag:
								if( BearingModeType != Common.BearingMode.Magnetic )
									continue;
								break;

							case ChannelNames.CompassHeadingFixedTru:
							case ChannelNames.CompassHeadingCalcTru:
							case ChannelNames.CompassHeadingFixedTru2000:
							case ChannelNames.CompassHeadingFixedTru0183:
							case ChannelNames.CompassHeadingGroundTru2000:
							case ChannelNames.CompassHeadingGroundTru0183:
							case ChannelNames.CompassHeadingGroundTru:
							case ChannelNames.WindDirectionTru:
							case ChannelNames.WindDirectionTru2000:
							case ChannelNames.DestinationBearingToTru:
							case ChannelNames.DestinationTackToSteerTru:
							case ChannelNames.BearingWaypointToWaypointTru:
							case ChannelNames.DestinationTru:
							case ChannelNames.TackToSteerTru:
								if( BearingModeType != Common.BearingMode.True)
									continue;
								break;
						}
						break;
				}

				// Roll through looking for first available channel and break as soon as 
				// we find one that is available

				if( this._SourceChannels[i].IsAvailable )
				{
					// Select or deselect the current channel as required
					if( this._CurrentIndex != i )
					{
						// Entering this block means the currently selected
						// channel is about to change to another one
						this.OnSelectedChannelChanging();
						// Unhooking reads the old index and hooking reads the new one, so the
						// index must change exactly between the two calls.
						this._CurrentIndex = i;
						this.OnSelectedChannelChanged();
						// Returns true only when the selection changed.
						return true;
					}
					else
						// If we get to here then the current channel hasn't changed
						return false;
				}

				// Provides a default channel if we don't find one online
				if (fallbackIndex == -1)
					fallbackIndex = i;
			}

			// If we haven't found an online channel then look for a default
			if (fallbackIndex != -1)
			{
				// An unchanged fallback returns false and raises nothing.
				if (fallbackIndex != this._CurrentIndex)
				{
					this.OnSelectedChannelChanging();
					this._CurrentIndex = fallbackIndex;
					this.OnSelectedChannelChanged();
					return true;
				}
			}
			else
			{
				// If we haven't found an offline channel then set the 
				// selected channel to an uninitialised state

				this.OnSelectedChannelChanging();
				// Reached only when every source was filtered out. It returns true even if the
				// index was already -1, and OnSelectedChannelChanged is not called, so nothing is
				// hooked.
				this._CurrentIndex = -1;
				return true;
			}
			// If we get here we have no channels available
			return false;
		}
		#endregion

		#region Protected members to handle hooking up to the data source

		// Handles the changing of the current selected channel
		protected virtual void OnSelectedChannelChanging()
		{
			// Relies on _CurrentIndex still naming the outgoing source, because
			// OnUnHookDataSourceEvents reads it through FacadeChannel.
			if(this._CurrentIndex == -1 )
				return;

			IChannel channel = this._SourceChannels[this._CurrentIndex];
			if (channel != null)
			{
				// chan_IsAvailableChanged stays on the selected source whether or not anyone
				// subscribes; value and unit events are hooked only while _EventCount is above
				// zero.
				channel.IsAvailableChanged -= new EventHandler(this.chan_IsAvailableChanged);
				if( this._EventCount > 0 )
					this.OnUnHookDataSourceEvents();
			}
		}
		
		// Handles the changing of the current selected channel
		protected virtual void OnSelectedChannelChanged()
		{
			if(this._CurrentIndex == -1 )
				return;

			IChannel channel = this._SourceChannels[this._CurrentIndex];
			if (channel != null)
			{
				channel.IsAvailableChanged += new EventHandler(this.chan_IsAvailableChanged);
				if ( this._EventCount > 0 )
					this.OnHookUpDataSourceEvents();
			}
		}

		// Handles the Base case for clean unhooking of all Data Source Events
		protected virtual void OnUnHookDataSourceEvents()
		{
			// Acts on whichever source FacadeChannel returns now; with no selection, that getter
			// runs SelectChannel first.
			IChannel channel = this.FacadeChannel;
			if (channel != null)
			{
				channel.ChannelUnitInfoChanged -= new EventHandler(this.chan_ChannelUnitInfoChanged);	
				channel.CurrentValueChanged -= new EventHandler(this.chan_CurrentValueChanged);
			}
		}
		
		// Hook up all possible events
		protected virtual void OnHookUpDataSourceEvents()
		{
			IChannel channel = this.FacadeChannel;
			if (channel != null)
			{
				channel.ChannelUnitInfoChanged += new EventHandler(this.chan_ChannelUnitInfoChanged);	
				channel.CurrentValueChanged += new EventHandler(this.chan_CurrentValueChanged);
			}
		}
		#endregion

		#region Source channel event handlers
		// Passes on unit info changes of the selected channel
		private void chan_ChannelUnitInfoChanged(object sender, EventArgs e)
		{
			this.FireEvent(EventChannelUnitInfo);
		}

		// Passes on value changes of the selected channel
		private void chan_CurrentValueChanged(object sender, EventArgs e)
		{
			this.FireEvent(EventCurrentValue);
		}

		// Passes on availability changes of the selected channel
		private void chan_IsAvailableChanged(object sender, EventArgs e)
		{
			if (this.FacadeChannel != null)
				this.FireEvent(EventChannelIsAvailable);
		}

		// Reselects the channel when any source channel changes its availability
		private void SourceChannel_IsAvailableChanged(object sender, EventArgs e)
		{
			// Any source's availability change triggers a reselect. IsAvailableChanged is raised
			// here only for this ID, or when the facade is left with no available source. A switch
			// to another online source raises nothing here.
			if (this.FacadeChannel != null)
			{
				SelectChannel();
				// The literal equals ChannelNames.CompassHeadingGroundTru, a source ID, and is
				// compared here with this facade's own ID.
				if (this.ChannelID == "Vessel.Heading.Ground+True" || this.FacadeChannel == null || !this.FacadeChannel.IsAvailable)
					this.FireEvent(EventChannelIsAvailable);
			}
		}
		#endregion


		#region observer interface implimentation
		private ArrayList _Observers = new ArrayList();
		private Object _ArraySynchRoot = new Object();

		/// <summary>
		/// Client attachment of Channel Observers where an Observer represents a Tile (TSC) interested the ChannelFacade
		/// </summary>
		/// <param name="channelID"></param>
		/// <param name="channelGuid"></param>
		public void Attach(string channelID, Guid channelGuid)
		{
			// Only this facade's own ID is accepted. A duplicate Guid is ignored, and a mismatched
			// ID throws.
			if( channelID == this._ChannelID)
			{
				lock(_ArraySynchRoot)
				{
					if(!_Observers.Contains(channelGuid))
						_Observers.Add(channelGuid);
				}
			}
			else
			{
				throw new ChannelManagerException(String.Format("Trying to attach Guid for {0} from incorrect channel {1}", channelID, _ChannelID));
			}
		}

		/// <summary>
		/// Client Detachment of Channel Observers 
		/// </summary>
		/// <param name="channelID"></param>
		/// <param name="channelGuid"></param>
		public void Detach(string channelID, Guid channelGuid)
		{
			if( channelID == this._ChannelID)
			{
				lock(_ArraySynchRoot)
				{
					// Detaching a Guid that is not attached does nothing.
					if(_Observers.Contains(channelGuid))
						_Observers.Remove(channelGuid);
				}
			}
			else
			{
				throw new ChannelManagerException(String.Format("Trying to detach Guid for {0} from incorrect channel {1}", channelID, _ChannelID));
			}
		}

		/// <summary>
		/// Sends channel update to all the observers of this channel
		/// </summary>
		public void Notify()
		{
			bool shouldNotify;

			lock(_ArraySynchRoot)
			{
				// The Guids only gate publishing: each call sends one ChannelChangedEventArgs,
				// however many observers are attached. The lock covers only the count check.
				shouldNotify = _Observers.Count > 0;
			}

			if (shouldNotify)
			{
				TraceLogFilter.Default.WriteLine(TraceLevel.Verbose, String.Format("Publishing ChannelChangedEventArgs {0} Notification Value {1} ", this.ChannelID, this.CurrentValue));
				// CurrentValue is read again here and may rerun SelectChannel, so the logged and
				// published values can differ.
				var c = new ChannelChangedEventArgs(this.ChannelID, this.CurrentValue, this.TextValue, this.IsAvailable);
				EventMediatorFacade.Publish(c);
			}
		}

		#endregion
	}
}
