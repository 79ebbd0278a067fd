using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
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
            // Items are produced on the scheduler and buffered by the blocking enumerable;
            // boundedCapacity and cancellationToken are accepted here but not used.
            return source.ToObservable(scheduler ?? DefaultBufferScheduler).ToEnumerable().GetEnumerator();
        }

        public static IScheduler DefaultBufferScheduler = TaskPoolScheduler.Default;
    }
}
