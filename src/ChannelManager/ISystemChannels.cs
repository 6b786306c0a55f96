using System.Collections;

namespace Torrimex.Obdatra.ChannelManager
{
    /// <summary>
    /// A collection of channels that can be looked up by name or by ID
    /// </summary>
    public interface ISystemChannels : IList, ICollection, IEnumerable
    {
        /// <summary>
        /// Gets a collection of channel names held by the container
        /// </summary>
        ICollection ChannelNames
        {
            // These are names, not IDs. Use the string indexer to resolve them.
            get;
        }

        /// <summary>
        /// Gets the channel associated with an ID
        /// </summary>
        IChannel GetChannelID(string ID);

        /// <summary>
        /// Gets the channel associated with a channel name
        /// </summary>
        IChannel this[string ChannelName]
        {
            // BaseChannelContainer returns null for an unknown name.
            get;
        }
    }
}
