/*
 * Observer helpers that ignore null observers, a do-nothing observer, and a wrapper that reports
 * an enumeration's outcome to a progress observer. ProgressCompletion returns the source unchanged
 * when there is nothing to report to. Otherwise an iterator forwards each item and signals errors
 * or completion.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RalteRo.Util.Rx
{
    public static class Utility
    {
        /// <summary>
        /// Each Push method does nothing for a null observer and returns the observer so calls can
        /// be chained.
        /// </summary>
        public static IObserver<T> PushNext<T>(this IObserver<T> observer, T value)
        {
            if (observer != null)
                observer.OnNext(value);

            return observer;
        }
        public static IObserver<T> PushCompleted<T>(this IObserver<T> observer)
        {
            if (observer != null)
                observer.OnCompleted();

            return observer;
        }
        public static IObserver<T> PushError<T>(this IObserver<T> observer, Exception ex)
        {
            if (observer != null)
                observer.OnError(ex);

            return observer;
        }
        public static IObserver<T> NoneIfNull<T>(this IObserver<T> other)
        {
            return other ?? NoObserver<T>.Default;
        }
        public sealed class NoObserver<T> : IObserver<T>
        {
            /// <summary>
            /// One shared instance; ProgressCompletion recognizes observers of this type and skips
            /// wrapping.
            /// </summary>
            public static NoObserver<T> Default = new NoObserver<T>();

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void OnNext(T value) { }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void OnError(Exception error) { }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void OnCompleted() { }
        }
        public static IEnumerable<TSource> ProgressCompletion<TSource, TProgress>(this IEnumerable<TSource> items, IObserver<TProgress> progress)
        {
            // This check sits outside the iterator, so it runs when ProgressCompletion is called
            // rather than on first enumeration.
            if (progress == null || progress is NoObserver<TProgress>)
                return items;

            return _progressCompletion(items, progress);
        }
        /// <summary>
        /// Lazy: nothing is reported until the result is enumerated; a null source yields an empty
        /// sequence and reports completion.
        /// </summary>
        static IEnumerable<TSource> _progressCompletion<TSource, TProgress>(IEnumerable<TSource> items, IObserver<TProgress> progress)
        {
            if (items == null)
            {
                progress.OnCompleted();
                yield break;
            }

            var it = default(IEnumerator<TSource>);

            try
            {
                it = items.GetEnumerator();
            }
            catch (Exception ex)
            {
                progress.OnError(ex);
                throw;
            }

            var current = default(TSource);
            bool hadMore;
            try
            {
                do
                {
                    // MoveNext and Current sit in their own try because C# forbids yield return
                    // inside a try with a catch; any failure is reported through OnError and
                    // rethrown.
                    try
                    {
                        hadMore = it.MoveNext();
                        if (hadMore)
                            current = it.Current;
                    }
                    catch (Exception ex)
                    {
                        progress.OnError(ex);
                        throw;
                    }
                    if (hadMore)
                        yield return current;
                } while (hadMore);
            }
            finally
            {
                // Runs on completion, on failure and when the caller stops early.
                it.Dispose();
            }

            // Reached only after the source runs to its end; a caller that stops early gets
            // disposal but no OnCompleted.
            progress.OnCompleted();
        }
    }
}
