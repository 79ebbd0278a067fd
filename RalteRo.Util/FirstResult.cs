/*
 * Runs several asynchronous factories at once and returns the first successful result. Every
 * factory receives the same linked token, which is cancelled as soon as one task succeeds. Faulted
 * or cancelled tasks have their exceptions collected, and when none succeeds those exceptions go
 * to a fallback callback that supplies the answer. Results from tasks still running when the
 * method leaves are disposed later if they implement IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace RalteRo.Util
{
    public static class FirstResult
    {
        private static Task FromExAsync(Exception ex)
        {
            ExceptionDispatchInfo ei = ExceptionDispatchInfo.Capture(ex);
            Task task = new(() => ei.Throw());
            task.RunSynchronously();
            return task;
        }

        // Allows specifying a default value when there are no results.
        public static async Task<T> FirstResultOrDefault<T>(
          this IEnumerable<Func<CancellationToken, Task<T>>> tasks,
          T defaultTo,
          CancellationToken cancellationToken = default)
        {
            // The fallback ignores the exceptions and yields the given value.
            return await tasks.FirstResultOrDefault(cancellationToken, (exs) => Task.FromResult(defaultTo));
        }

         public static async Task<T> FirstResultOrDefault<T>(
          this IEnumerable<Func<CancellationToken, Task<T>>> tasks,
          CancellationToken cancellationToken = default,
          Func<IEnumerable<Exception>, Task<T>> defaultTo = null)
        {
            if (defaultTo == null)
                defaultTo = (exs) => Task.FromResult(default(T));

            // Empty input calls the fallback with an empty exception list without starting
            // anything.
            if (!tasks.Any())
                return await defaultTo(Enumerable.Empty<Exception>());
            var exceptions = new List<Exception>();
            using CancellationTokenSource cts = new();
            using CancellationTokenSource combine = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, cancellationToken);
            var token = combine.Token;
            // All factories start here. The HashSet keeps a single entry if two factories return
            // the same Task instance.
            var pending = new HashSet<Task<T>>(tasks.Select((x) => x(token)));
            try
            {
                while (pending.Any())
                {
                    Task<T> task = await Task.WhenAny(pending.ToArray());
                    pending.Remove(task);
                    if (task.IsFaulted)
                    {
                        // Stores the task's AggregateException, while the catch below stores the
                        // unwrapped exception from await, such as an OperationCanceledException
                        // from a cancelled task.
                        exceptions.Add(task.Exception);
                        continue;
                    }
                    try
                    {
                        T value = await task;
                        // Cancels the shared token so the losing tasks can stop. The winner was
                        // already removed from pending, so the finally block never disposes it.
                        combine.Cancel();
                        return value;
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add(ex);
                    }
                }
            }
            finally
            {
                foreach (Task<T> result in pending)
                {
                    // The continuation runs only for tasks that complete successfully, so reading
                    // Result cannot throw here.
                    result.ContinueWith(
                        (tsk => {
                            #pragma warning disable S1215
                            var r = tsk.Result;
                            if (r is IDisposable disposable)
                            {
                                try
                                {
                                    disposable.Dispose();
                                }
                                catch (Exception _)
                                {
                                    //  ignore
                                }
                            }
                        }),
                        TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously
                    );
                }
            }
            return await defaultTo(exceptions);
        }
    }
}
