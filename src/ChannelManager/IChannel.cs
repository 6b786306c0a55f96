using System;
using Torrimex.Obdatra.Common.UnitConversion;
using System.ComponentModel;

namespace Torrimex.Obdatra.ChannelManager
{
    /// <summary>
    /// Facilitates exposure of channel information to the consumers
    /// </summary>
    /// <remarks>
    /// Access to this interface is thread safe
    /// </remarks>
	public interface IChannel : IDisposable , IFormattable
	{
        #region Channel Event Handling

		/// <summary>Raised when an IChannel item is updated</summary>
        /// <remarks>
        /// Most consumers should work off this event as this event will fire whenever the channel value
        /// or availability state changes
        /// </remarks>
        event EventHandler ChannelChanged;

        /// <summary>
        /// Raised when units or availabilty changes for a particular channel.
        /// </summary>
        event EventHandler ChannelUnitInfoChanged;

        /// <summary>
        /// Raised when the value stored by a channel has changed
        /// </summary>
        event EventHandler CurrentValueChanged;

        /// <summary>
        /// Raised when the availability of a channel changes.
        /// </summary>
		event EventHandler IsAvailableChanged;

		#endregion

        #region Channel Identification

        /// <summary>Returns some channel information e.g.Channel Name, </summary>
        /// <returns>Debug information.</returns>
        string ToDebugInfo();
        /// <summary>Unique Guid for this channel</summary>
        string ChannelID { get; }

        /// <summary>
        /// Gets the name of the channel 
        /// </summary>
        string ChannelName { get; }
 
        #endregion

        /// <summary>
        /// Gets the format object that knows how to format this channel. If the calculated channel's source's channels
        /// have more than one unit conversion type, then the format of the actual value returned by the current
        /// channel cannot be represented by channel. In this case the ChannelUnitInfo returns null.
        /// </summary>
        [Bindable(false)]
        IUnitConversionInformation ChannelUnitInfo { get; }

        /// <summary>
        /// Gets the time of the last time the data associated with this channel changed
        /// </summary>
        [Bindable(false)]
        long TimeStamp { get; }
        
        #region Current Value Handling

        /// <summary>
        /// Setting the current value of the channel will cause the channel changed events to take place. 
        /// This is a change notification from the calculated channels that they should update 
        /// their values
        /// </summary>
        object CurrentValue { get; set; }

  
        /// <summary>Returns a string representation of the current value</summary>
		string TextValue { get; }

        /// <summary>Tells wheather a particular channel is returning valid data or not</summary>
        bool IsAvailable { get; }

        #endregion

        /// <summary>Returns the type of measurement that this channel reports</summary>
        string MeasurementType { get; }
    }
}
