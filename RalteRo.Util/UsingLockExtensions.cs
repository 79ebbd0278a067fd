/*
 * Monitor-based locking that reports timing to callbacks. UsingLockWithStats enters the monitor,
 * optionally with a timeout, and passes the stopwatch and the acquired flag to a waited callback.
 * It then returns a disposable that exits the monitor and passes the same stopwatch and a released
 * flag to a second callback. Both stages share one stopwatch, so the callbacks decide whether to
 * restart it between them. The second overload turns the callbacks into threshold checks. Because
 * Monitor.Exit requires ownership, the returned object must be disposed on the thread that
 * acquired the lock.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading;

namespace RalteRo.Util
{
    public static class UsingLockExtensions
    {
        public static IEnumerable<T> EnumerateLocked<T>(this IEnumerable<T> source)
        {
            // Inside an iterator, the UsingLock is created on the first MoveNext, not at the call.
            // It is disposed when enumeration ends or the enumerator is disposed early.
            using(new UsingLock(source))
            {
                foreach(var e in source)
                    yield return e;
            }
        }

        public static IDisposable UsingLockWithStats(
            this object objectToLock, 
            Action<System.Diagnostics.Stopwatch, bool> waitedAction,
            Action<System.Diagnostics.Stopwatch,bool> releasedAction,
            TimeSpan? timeOut = null,
            System.Diagnostics.Stopwatch stopwatch = null)
        {
            // A default stopwatch starts before the attempt, so the waited callback sees the time
            // spent waiting.
            if(stopwatch == null)
                stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var acquired = false;
            try
            {
                if(timeOut.HasValue)
                    acquired = System.Threading.Monitor.TryEnter(objectToLock, timeOut.Value);
                else
                {
                    System.Threading.Monitor.Enter(objectToLock);
                    acquired = true;
                }
            }
            finally
            {
                // This runs in a finally block, so the callback reports even when Enter throws.
                waitedAction?.Invoke(stopwatch, acquired);
            }
            // The waited callback has already seen acquired = false before this exception is
            // thrown.
            if(!acquired)
                throw new TimeoutException("Failed to acquire lock before timeout");
            return new LockWithStats(objectToLock, stopwatch, releasedAction);
        }

        public static IDisposable UsingLockWithStats(
            this object objectToLock, 
            TimeSpan expectAcquireSpan, TimeSpan expectReleaseSpan,
            Action<System.Diagnostics.Stopwatch> acquisitionTimeExceeded,
            Action<System.Diagnostics.Stopwatch> releaseTimeExceeded,
            TimeSpan? timeOut = null)
            => UsingLockWithStats(objectToLock,
                (sw, acquired) =>
                {
                    // Stopping first keeps the callback's own run time out of the measurement.
                    // Example: with a 10 ms expectation and a 25 ms wait, acquisitionTimeExceeded
                    // receives the stopwatch showing 25 ms.
                    sw.Stop();
                    if(sw.Elapsed > expectAcquireSpan)
                        acquisitionTimeExceeded?.Invoke(sw);
                    // The restart makes the release stage measure only the time the lock was held.
                    sw.Restart();
                },
                (sw, released) =>
                {
                    sw.Stop();
                    if(sw.Elapsed > expectReleaseSpan)
                        releaseTimeExceeded?.Invoke(sw);
                    sw.Restart();
                },
                timeOut);
        
        private sealed class LockWithStats : IDisposable
        {
            private readonly object _holdingLockOn;
            private readonly Action<System.Diagnostics.Stopwatch, bool> _heldAction;
            private readonly System.Diagnostics.Stopwatch _stopwatch;
            /// <summary>
            /// An int, so that Interlocked can ensure that only the first Dispose releases the
            /// monitor.
            /// </summary>
            private int _disposed;

            public LockWithStats(
                object holdingLockOn, 
                System.Diagnostics.Stopwatch stopwatch, 
                Action<System.Diagnostics.Stopwatch, bool> heldAction)
            {
                _holdingLockOn = holdingLockOn;
                _stopwatch = stopwatch;
                _heldAction = heldAction;
            }
            
            public void Dispose()
            {
                // Suppressing the finalizer first means an explicitly disposed lock is never
                // revisited by the finalizer.
                GC.SuppressFinalize(this);
                // Later calls return here, so the monitor is exited and the callback runs at most
                // once.
                if(Interlocked.Increment(ref _disposed) != 1)
                    return;
                // Stopped before Exit, so the reported hold time excludes the release itself.
                _stopwatch.Stop();
                var released = false;
                try
                {
                    System.Threading.Monitor.Exit(_holdingLockOn);
                    released = true;
                }
                finally
                {
                    // If Exit throws, for example on a thread that does not own the lock, the
                    // callback still runs, with released = false.
                    _heldAction?.Invoke(_stopwatch, released);
                }
            }

            /// <summary>
            /// A finalizer runs on another thread, where Monitor.Exit on a lock it does not own
            /// throws, so it releases only a lock its own thread holds.
            /// </summary>
            ~LockWithStats()
            {
                if (System.Threading.Monitor.IsEntered(_holdingLockOn))
                    Dispose();
            }
        }
    }
}
