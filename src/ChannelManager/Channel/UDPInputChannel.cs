using GlobalProperties = Torrimex.Obdatra.SetupProperties.GlobalProperties;
using System;
using System.Globalization;
using UDPChannelDataListenerFacade = Torrimex.Obdatra.UDPChannelDataListener.UDPChannelDataListenerFacade;
using UDPStateDataEventHandler = Torrimex.Obdatra.UDPChannelDataListener.UDPStateDataEventHandler;
using UDPStateVariableData = Torrimex.Obdatra.UDPChannelDataListener.UDPStateVariableData;
using UDPStateVariableState = Torrimex.Obdatra.UDPChannelDataListener.UDPStateVariableState;
using Reflection = System.Reflection;
using TraceLogFilter = Torrimex.Obdatra.Logging.TraceLogFilter;
using TraceLoggingFilters = Torrimex.Obdatra.TraceLoggingFilters.TraceLogFilters;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
	/// <summary>
	/// Channel fed by a UDP state variable.
	/// </summary>
	public class UDPInputChannel : ChannelBase
	{
		/// <summary>
		/// May list several variables, such as "Latitude,Longitude", because the handler matches
		/// names by substring.
		/// </summary>
		protected string		 _StateVariableName;

		/// <summary>
		/// An empty name subscribes to nothing. Subclasses that pass it subscribe to a fixed name
		/// themselves.
		/// </summary>
		internal UDPInputChannel(string channelID, string channelName, string measurementType,string stateVariableName) : base(channelID, channelName, measurementType)
		{
			_StateVariableName  = stateVariableName;
			if (stateVariableName != string.Empty)
			{
				UDPChannelDataListenerFacade.Subscribe(this, _StateVariableName);
			}
		}

		protected override void Dispose(bool disposing)
		{
			//currently the underlying udp data listener is a singleton class so we don't close it from here
			if(!_IsDisposed)
				base.Dispose(true);
		}

		protected override void OnHookUpDataSourceEvents()
		{}

		protected override void OnUnHookDataSourceEvents()
		{}

		#region UDP State Data Event Handlers
		[Reflection.Obfuscation(Exclude=true,Feature="renaming")]
		protected virtual void OnUDPStateVariableChanged(Object sender, UDPStateVariableData args)
		{
			// Availability is decided before the name check below. An invalid state for any
			// variable delivered to this channel therefore clears it.
			if (args.UDPStateVariableState == UDPStateVariableState.VALID)
			{
				SetChannelAvailability(true);
			}
			else
			{
				// Pass on the clearing of data for networks that are failing,
				//Pass on motion false
				SetCurrentValue(null);
				//Pass on availability false
				SetChannelAvailability(false);
				return;
			}
			string svName = args.UDPStateVariableName;
			
			// If the channel isn't interested, return
			if (_StateVariableName != null)
			{
				// This is a substring match, so "Latitude" is found in "Latitude,Longitude". One
				// channel then takes every listed variable, and each update overwrites the last.
				if (_StateVariableName.IndexOf(svName) != -1)
				{
					// Null text leaves the previous value in place, although availability has
					// already been set to true.
					string text =  args.UDPStateVariableValue;
					if (text != null)
					{
						double number;
						// Parsed with the invariant culture and thousands separators, so "1,234.5"
						// gives 1234.5. Text that does not parse is stored as the string itself.
						if (Double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
						{
							SetCurrentValue(number);
						}
						else
							SetCurrentValue(text);
					}                 
				}
			}
		}
		#endregion UDP State Data Event Handlers

		public static TraceLogFilter TraceLogFilter = TraceLoggingFilters.TraceLogFilters.UDPInputChannel;
	}

	// Class UDPWaterTemperatureInputChannel keeps the Water Temperature State Variable
	public class UDPWaterTemperatureInputChannel : UDPInputChannel
	{
		/// <summary>
		/// Only this fixed name is subscribed, because the base was given an empty name.
		/// </summary>
		private string			_WaterTemperatureStateVariableName = "WaterTemperature";
		
		internal UDPWaterTemperatureInputChannel(string channelID, string channelName, string measurementType) : base(channelID, channelName, measurementType, string.Empty)
		{
			UDPChannelDataListenerFacade.Subscribe(this, _WaterTemperatureStateVariableName);
		}

		protected override void OnHookUpDataSourceEvents()
		{
			base.OnHookUpDataSourceEvents();
		}

		protected override void OnUnHookDataSourceEvents()
		{
			base.OnUnHookDataSourceEvents();
		}

		#region UDP State Data Event Handlers
		[Reflection.Obfuscation(Exclude=true,Feature="renaming")]
		protected override void OnUDPStateVariableChanged(Object sender, UDPStateVariableData args)
		{
			// Select channel events
			if (args.UDPStateVariableName == _WaterTemperatureStateVariableName)
			{
				if (args.UDPStateVariableState == UDPStateVariableState.VALID)
				{
					SetChannelAvailability(true);
					// Convert value in local variable to avoid error when casting
					// a value in UDPStateVariable to double
					// e.g. (double)345.67 cast returns -8.33063446945344E-48
					double waterTemp = Convert.ToDouble(args.UDPStateVariableValue, CultureInfo.InvariantCulture);
					// The configured sounder offset is added to every reading. With an offset of
					// -0.5, a reading of 18.2 becomes 17.7.
					waterTemp = waterTemp + GlobalProperties.Instance.SounderWaterTemperatureOffset;
					SetCurrentValue(waterTemp);
				}
				else
				{
					SetCurrentValue(null);
					SetChannelAvailability(false);
				}
			}
		}
		#endregion UDP State Data Event Handlers
	}

	/// <summary>
	/// Class UDPWaterSpeedInputChannel keeps the Water Speed State Variable
	/// </summary>
	public class UDPWaterSpeedInputChannel : UDPInputChannel
	{
		private string			_WaterSpeedStateVariableName = "WaterSpeed";
		
		internal UDPWaterSpeedInputChannel(string channelID, string channelName, string measurementType) : base(channelID, channelName, measurementType, string.Empty)
		{
			UDPChannelDataListenerFacade.Subscribe(this, _WaterSpeedStateVariableName);
		}

		protected override void OnHookUpDataSourceEvents()
		{
			base.OnHookUpDataSourceEvents();
		}

		protected override void OnUnHookDataSourceEvents()
		{
			base.OnUnHookDataSourceEvents();
		}

		#region UDP State Data Event Handlers
		[Reflection.Obfuscation(Exclude=true,Feature="renaming")]
		protected override void OnUDPStateVariableChanged(Object sender, UDPStateVariableData args)
		{
			// Select channel events
			if (args.UDPStateVariableName == _WaterSpeedStateVariableName)
			{
				if (args.UDPStateVariableState == UDPStateVariableState.VALID)
				{
					SetChannelAvailability(true);
					// Convert value in local variable to avoid error when casting
                    // a value in UDPStateVariable to double
                    // e.g. (double)345.67 cast returns -8.33063446945344E-48
					double waterSpeed = Convert.ToDouble(args.UDPStateVariableValue, CultureInfo.InvariantCulture);
					SetCurrentValue(waterSpeed);
				}
				else
				{
					SetCurrentValue(null);
					SetChannelAvailability(false);
				}
			}
		}
		#endregion UDP State Data Event Handlers
	}

	/// <summary>
	/// Heading channel fed by a true or magnetic UDP heading state variable.
	/// </summary>
	public class UDPHeadingChannel : UDPInputChannel
	{
		/// <summary>
		/// Stores the availability of True Heading in this channel
		/// </summary>
		private static bool TrueHeadingAvailable;

		/// <summary>
		/// Stores the availability of Magnetic Heading in this channel
		/// </summary>
		private static bool MagneticHeadingAvailable;

		/// <summary>
		/// Initialises a new instance of the UDPHeadingChannel class
		/// </summary>
		/// <param name="channelID">The ID of the channel</param>
		/// <param name="channelName">The name of the channel</param>
		/// <param name="measurementType">The measurement type of the channel</param>
		/// <param name="stateVariableName">The UDP state variable to listen to</param>
		internal UDPHeadingChannel(string channelID, string channelName, string measurementType, string stateVariableName) : base(channelID, channelName, measurementType, stateVariableName)
		{
		}

		#region UDP State Data Event Handlers

		/// <summary>
		/// Defines action to take when the UDP state variable changes
		/// </summary>
		/// <param name="sender">The object raised this event</param>
		/// <param name="args">The UDP state variable arguments</param>
		[Reflection.Obfuscation(Exclude=true,Feature="renaming")]
		protected override void OnUDPStateVariableChanged(Object sender, UDPStateVariableData args)
		{
			if (_StateVariableName == null)
			{
				return;
			}

			string svName = args.UDPStateVariableName;

			if (String.IsNullOrEmpty(svName))
			{
				// Don't do anything as we don't know where this came from
				return;
			}

			// The two availability flags are static, so every heading channel instance shares
			// them. This is how each channel sees whether the other heading currently has data.
			// When both are valid, the one that does not match HeadingPriority drops out. With
			// priority Magnetic, a valid true heading clears the true channel, and only the
			// magnetic one keeps a value.
			if (args.UDPStateVariableState == UDPStateVariableState.VALID)
			{
				// Only "Heading" counts as the true heading. Every other name is treated as
				// magnetic.
				if (svName == "Heading")
				{
					// Update the availability flag
					TrueHeadingAvailable = true;
					
					// Remove if this is the default and the other is available
					if (MagneticHeadingAvailable && GlobalProperties.Instance.HeadingPriority == Common.BearingMode.Magnetic)
					{
						// Kill the current value and set the availability to false
						DisableChannel();
						return;
					}
				}
				else
				{
					// Update the availability flag
					MagneticHeadingAvailable = true;
					
					// Remove if this is the default and the other is available
					if (TrueHeadingAvailable && GlobalProperties.Instance.HeadingPriority == Common.BearingMode.True)
					{
						// Kill the current value and set the availability to false
						DisableChannel();
						return;
					}
				}

				// If we get here, then everything's gravy
				SetChannelAvailability(true);
			}
			else
			{
				// Update the availability flag
				if (svName == "Heading")
				{
					TrueHeadingAvailable = false;
				}
				else
				{
					MagneticHeadingAvailable = false;
				}

				// Kill the current value and set the availability to false
				DisableChannel();
				return;
			}

			// Reached only for a valid update that HeadingPriority did not suppress.
			double heading = Convert.ToDouble(args.UDPStateVariableValue, CultureInfo.InvariantCulture);
			SetCurrentValue(heading);
		}

		/// <summary>
		/// Disables the channel
		/// </summary>
		private void DisableChannel()
		{
			SetCurrentValue(null);
			SetChannelAvailability(false);
		}

		#endregion UDP State Data Event Handlers
	}
}
