using System;
using System.Globalization;
using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.UDPChannelDataListener;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
	/// <summary>
	/// User channel  source for depth channel
	/// </summary>
	internal class UDPDepthInputChannel : UDPInputChannel
	{
		/// <summary>
		/// Updates are matched against this name. All other state variables are ignored.
		/// </summary>
		private string _DepthStateVariableName = "DepthBelowTransducer";

        /// <summary>
        /// Constructor used to create empty input channels
        /// </summary>
        /// <param name="channelID"></param>
        /// <param name="channelName"></param>
		/// <param name="measurementType"></param>
        internal UDPDepthInputChannel(string channelID, string channelName, string measurementType)
            : base(channelID, channelName, measurementType, string.Empty)
        {
			// The base class gets an empty state variable name, and the depth variable is
			// subscribed here instead.
			UDPChannelDataListenerFacade.Subscribe(this, _DepthStateVariableName);
		}

		/// <summary>
		/// Initiate the UDP connection
		/// </summary>
		protected override void OnHookUpDataSourceEvents()
		{
			base.OnHookUpDataSourceEvents();
		}

		/// <summary>
		/// UnHook UDP event subscription
		/// </summary>
		protected override void OnUnHookDataSourceEvents()
		{
			base.OnUnHookDataSourceEvents();
		}

		/// <summary>
		/// delegate called when the channel is updated
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		[System.Reflection.ObfuscationAttribute(Feature = "renaming")]
		protected override void OnUDPStateVariableChanged(object sender, UDPStateVariableData args)
		{
			if (args.UDPStateVariableName == this._DepthStateVariableName)
			{
				if (args.UDPStateVariableState == UDPStateVariableState.VALID)
				{
					SetChannelAvailability(true);
				}
				else
				{
					// On an invalid state only availability is cleared. The current value keeps
					// the last reading.
					SetChannelAvailability(false); 
					return;
				}

				// Invariant culture means a text value such as "3.5" converts the same on any
				// system locale.
				double value = Convert.ToDouble(args.UDPStateVariableValue, CultureInfo.InvariantCulture);
				this.SetCurrentValue(value);		
			}
		}	
	}
}
