using System;

namespace Torrimex.Obdatra.ChannelManager
{
    /// <summary>
    /// A channel that carries a user visible description
    /// </summary>
    public interface IUserChannel : IChannel, IDisposable, IFormattable
    {
        /// <summary>
        /// Raised when the description of the channel changes
        /// </summary>
        event EventHandler ChannelDescriptionChanged;

        /// <summary>
        /// Gets the description of the channel
        /// </summary>
        string ChannelDescription
        {
            // Changes are announced through ChannelDescriptionChanged.
            get;
        }
    }
}
