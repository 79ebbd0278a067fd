using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace RalteRo.Util.Linq
{
    public static class EnumerableProcessAsyncExtensions
    {
        /// <summary>
        /// Enumerates <see cref="source"/> on <see cref="scheduler"/> (or <see cref="DefaultBufferScheduler"/>)
        /// and returns an enumerator over the produced items.
        /// </summary>
        public static IEnumerator<TSource> ProcessAsync<TSource>(this IEnumerable<TSource> source,
                                                                 Int32 boundedCapacity = 2,
                                                                 IScheduler scheduler = default,
                                                                 CancellationToken cancellationToken = default)
        {
            // Items are produced on the scheduler into a buffer of boundedCapacity items; the token,
            // or disposing the enumerator, stops the producer, and the token ends the enumeration.
            var buffer = new BlockingCollection<TSource>(boundedCapacity);
            var stop = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            Exception error = null;
            (scheduler ?? DefaultBufferScheduler).Schedule(() =>
            {
                try
                {
                    foreach (var item in source)
                        buffer.Add(item, stop.Token);
                }
                catch (Exception e) { error = e; }
                finally { buffer.CompleteAdding(); }
            });
            return Drain(buffer, stop, () => error, cancellationToken);
        }

        private static IEnumerator<TSource> Drain<TSource>(BlockingCollection<TSource> buffer, CancellationTokenSource stop,
                                                           Func<Exception> error, CancellationToken cancellationToken)
        {
            try
            {
                foreach (var item in buffer.GetConsumingEnumerable(cancellationToken))
                    yield return item;
                if (error() != null)
                    ExceptionDispatchInfo.Capture(error()).Throw();
            }
            finally { stop.Cancel(); }
        }

        public static IScheduler DefaultBufferScheduler = TaskPoolScheduler.Default;
    }
}
