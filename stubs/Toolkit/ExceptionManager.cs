// Stand-in for the maker's Torrimex.Toolkit exception manager: publishing an exception traces it.
using System;
using System.Diagnostics;

namespace Torrimex.Toolkit.ExceptionManagement
{
    /// <summary>
    /// Publishes exceptions to the trace listeners
    /// </summary>
    public static class ExceptionManager
    {
        public static void Publish(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }
    }
}
