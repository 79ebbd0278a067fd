using System;
using System.Collections.Generic;
using System.Threading;

namespace RalteRo.Util.Linq
{
    public static class Sequential
    {
        /// <summary>
        /// Iterates <see cref="source"/> applying <see cref="body"/>. Cancellable between each applications.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source">enumerable of items</param>
        /// <param name="body">the body of the loop</param>
        /// <param name="cancellationToken">operation cancellation</param>
        public static void ForEach<TSource>(
                IEnumerable<TSource> source,
                Action<TSource> body,
                CancellationToken cancellationToken = default)
        {
            foreach (var item in source)
            {
                // Checked before each body, so cancellation is seen before the first item and
                // between items but not after the last.
                cancellationToken.ThrowIfCancellationRequested();
                body(item);
            }
        }
    }
}
