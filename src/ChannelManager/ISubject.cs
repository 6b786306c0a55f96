using System;

namespace Torrimex.Obdatra.ChannelManager
{
    /// <summary>
    /// Allows observers to attach to and detach from a channel
    /// </summary>
    internal interface ISubject
    {
        /// <summary>
        /// Pairs a channel ID with an observer Guid. Detach expects the same pair.
        /// </summary>
        void Attach(string channelID, Guid channelGuid);

        void Detach(string channelID, Guid channelGuid);
    }
}
