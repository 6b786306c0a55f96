using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrimex.Obdatra.ChannelManager.Tests
{
    internal static class Setup
    {
        /// <summary>
        /// The NCS server binds to the first non-loopback address of the list: a loopback address that is not 127.0.0.1
        /// </summary>
        [ModuleInitializer]
        internal static void UseLoopbackAddress()
        {
            // Invariant culture on every thread, so expected texts use a decimal point.
            Environment.SetEnvironmentVariable("IPADDRESSLIST", "127.0.0.2");
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }
    }
}
