/*
 * Each category owns a TraceSwitch of the same name, and WriteLine passes a message to Trace only
 * when its level is within that switch's level.
 */
using System.Diagnostics;

namespace Torrimex.Obdatra.Logging
{
    /// <summary>
    /// A named trace category that writes what its switch lets through
    /// </summary>
    public class TraceLogFilter
    {
        public static readonly TraceLogFilter Default = new TraceLogFilter("Default");

        public TraceLogFilter(string name)
        {
            // Starts at Warning unless the application configuration sets a switch of this name.
            TraceSwitch = new TraceSwitch(name, name, "Warning");
        }

        public TraceSwitch TraceSwitch { get; private set; }

        public void WriteLine(TraceLevel level, string format, params object[] args)
        {
            // Off is 0, Error 1, Warning 2, Info 3 and Verbose 4; at Warning, Error and Warning
            // messages pass and Info is dropped.
            if (level <= TraceSwitch.Level)
            {
                // Without arguments the text is written as given, so braces in it cannot break
                // string.Format.
                Trace.WriteLine(args.Length == 0 ? format : string.Format(format, args), TraceSwitch.DisplayName);
            }
        }
    }
}

namespace Torrimex.Obdatra.TraceLoggingFilters
{
    using Torrimex.Obdatra.Logging;

    /// <summary>
    /// The trace categories of the Channel Manager
    /// </summary>
    public static class TraceLogFilters
    {
        public static readonly TraceLogFilter ChannelManager = new TraceLogFilter("ChannelManager");
        public static readonly TraceLogFilter UDPInputChannel = new TraceLogFilter("UDPInputChannel");
        public static readonly TraceLogFilter NCSServer = new TraceLogFilter("NCSServer");
    }
}
