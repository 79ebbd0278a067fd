/*
 * Turns a WaitHandle into a Task without blocking a thread. A one-shot thread-pool registration
 * completes the task when the handle is signalled, and the registration is unregistered once the
 * task finishes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RalteRo.Util
{
    public static class WaitOneAsyncExtension
    {
        public static Task WaitOneAsync(this WaitHandle waitHandle)
        {
            if(waitHandle == null)
                throw new ArgumentNullException("waitHandle");

            var tcs = new TaskCompletionSource<bool>();
            var rwh = ThreadPool.RegisterWaitForSingleObject(waitHandle,
                delegate { tcs.TrySetResult(true); }, null, Timeout.Infinite, true);
            var t = tcs.Task;
            t.ContinueWith(_ => rwh.Unregister(null));
            return t;
        }
        
        public static async Task WaitForCancellation(this CancellationToken cts)
            => await cts.WaitHandle.WaitOneAsync();
    }
}
