/*
 * Provides the user channel container: a BaseChannelContainer with a public constructor and no
 * members of its own.
 */
using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Toolkit.ExceptionManagement;
using System.Diagnostics.CodeAnalysis;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    public class UserChannels : BaseChannelContainer 
    {

        public UserChannels()
            : base()
        {
        }
    }
}
