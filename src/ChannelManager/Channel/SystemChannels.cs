using System.Diagnostics.CodeAnalysis;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
	/// <summary>
	/// This is a specialised object and should only be ginstanciated by the ChannelManager.
	/// </summary>
    public class SystemChannels : BaseChannelContainer
	{

        /// <summary>
        /// Adds nothing to the base and exists as a distinct type for system channels.
        /// </summary>
        public SystemChannels()
            : base()
		{
        }
    }
}
