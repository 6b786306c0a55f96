// Stand-in for the maker's Torrimex.Toolkit timed lock: a Monitor lock with a timeout, released on Dispose.
using System;
using System.Threading;

namespace Torrimex.Toolkit.DisposableBase
{
    /// <summary>
    /// A lock that gives up after a timeout instead of waiting forever
    /// </summary>
    public sealed class TimeLock : IDisposable
    {
        private readonly object _Target;

        private TimeLock(object target)
        {
            _Target = target;
        }

        public static TimeLock Try(object target)
        {
            if (!Monitor.TryEnter(target, TimeSpan.FromSeconds(10)))
            {
                throw new TimeoutException("Timed out waiting for a lock");
            }
            return new TimeLock(target);
        }

        public void Dispose()
        {
            Monitor.Exit(_Target);
        }
    }
}
