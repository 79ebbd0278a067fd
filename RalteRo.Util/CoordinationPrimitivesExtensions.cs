/*
 * Turns SemaphoreSlim waits into IDisposable releasers, so a permit can be held for the length of
 * a using block. Each releaser releases its permit at most once, on Dispose or, if Dispose was
 * never called, from its finalizer. The finalizer path also reports on MissedDispose with a
 * running count. Exceptions thrown by Release are published on DisposeException instead of being
 * thrown. These counters and subjects are static and shared by every semaphore that uses these
 * helpers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

namespace RalteRo.Util
{
    public static class CoordinationPrimitivesExtensions
    {
        /// <summary>
        /// Incremented with Interlocked because finalizers run on their own thread.
        /// </summary>
        private static long _missedDisposeCount = 0L;
        private static Subject<long> _missedDispose = new Subject<long>();
        private static Subject<Exception> _disposeException = new Subject<Exception>();
        
        public static long MissedDisposeCount => _missedDisposeCount;
        public static IObservable<long> MissedDispose => _missedDispose;
        public static IObservable<Exception> DisposeException => _disposeException;

        private sealed class Releaser : IDisposable
        {
            /// <summary>
            /// Cleared after the first release, so a second Dispose does not release again.
            /// </summary>
            internal SemaphoreSlim ToRelease;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
            internal Releaser(SemaphoreSlim toRelease)
            {
                ToRelease = toRelease;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
            private void Dispose(bool disposing)
            {
                // disposing is false only when the finalizer calls this, meaning the owner never
                // disposed the releaser.
                if (!disposing) {
                    // signal no explicit dispose
                    _missedDispose.OnNext(Interlocked.Increment(ref _missedDisposeCount));
                }
                try {
                    if (ToRelease != null) {
                        ToRelease.Release();
                    }
                } catch (Exception ex) {
                    // Errors from Release, such as a semaphore already at its maximum count, are
                    // published here instead of escaping Dispose or the finalizer.
                    _disposeException.OnNext(ex);
                } finally {
                    ToRelease = null;
                }
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
            public void Dispose()
            {
                // Suppressing finalization first means an explicitly disposed releaser never
                // reaches the missed-dispose path.
                GC.SuppressFinalize(this);
                Dispose(true);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
            ~Releaser() { Dispose(false); }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
        public static IDisposable Using(this SemaphoreSlim sem, CancellationToken cancellationToken = default(CancellationToken))
        {            
            // Blocks until a permit is free. Cancellation throws from Wait before any permit is
            // taken, so no releaser exists to release one.
            sem.Wait(cancellationToken);
            return new Releaser(sem);
        }
        /// <summary>
        /// @Deprecated
        /// </summary>
        /// <param name="sem"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Obsolete("Use UsingAsync which slightly optimizes immediatately acquired path")]
        public static async Task<IDisposable> SimpleUsingAsync(this SemaphoreSlim sem, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Always goes through async machinery, even when the permit is free at once.
            await sem.WaitAsync(cancellationToken);
            return new Releaser(sem);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
        public static Task<IDisposable> UsingAsync(this SemaphoreSlim sem, CancellationToken cancellationToken = default(CancellationToken))
        {
            // If the permit is free, WaitAsync is usually already complete, and a finished Task
            // carrying the releaser is returned without scheduling a continuation.
            var t = sem.WaitAsync(cancellationToken);
            if (t.IsCompleted) {
                if (t.IsCanceled) {
                    // A token cancelled before the call throws here, synchronously, rather than
                    // returning a cancelled task.
                    throw new OperationCanceledException(cancellationToken);
                }
                if (t.IsFaulted) {
                    throw new InvalidOperationException();
                }
                return Task.FromResult((IDisposable)new Releaser(sem));
            }
            // If the wait is cancelled or faults, the continuation is skipped and the returned
            // task ends cancelled. Once the wait has acquired, the continuation always runs, so
            // the permit gets its releaser.
            return t.ContinueWith((_,state) => (IDisposable)(new Releaser(sem)), null,
                    CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnFaulted, TaskScheduler.Current);
        }
    }
}
