/*
 * Creates the ChannelManager singleton and reports on standard error, exiting with 1, if its
 * static setup fails. Otherwise it waits for SIGINT or SIGTERM, whose handlers cancel the default
 * termination and set the stop event. Main then calls Shutdown and returns 0.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Torrimex.Obdatra.ChannelManager
{
    /// <summary>
    /// Runs the Channel Manager until Ctrl+C or SIGTERM
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            ChannelManager channelManager;
            try
            {
                channelManager = ChannelManager.Instance;
            }
            catch (TypeInitializationException exception)
            {
                // The inner exception is the one thrown while the ChannelManager type was being
                // initialized.
                Console.Error.WriteLine(exception.InnerException.Message);
                return 1;
            }

            using (ManualResetEvent stop = new ManualResetEvent(false))
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); }))
            {
                Console.WriteLine("ChannelManager is running; press Ctrl+C to stop");
                // Blocks the main thread until one of the signal handlers sets the event.
                stop.WaitOne();
            }

            channelManager.Shutdown();
            Console.WriteLine("ChannelManager stopped");
            return 0;
        }
    }
}
