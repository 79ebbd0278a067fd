/*
 * Tests the locking helpers. UsingLock and UsingLockWithStats hold an object's monitor until
 * disposed, SemaphoreSlim gets disposable Using and UsingAsync wrappers, EnumerateLocked holds a
 * monitor while a sequence is walked, and a WaitHandle or CancellationToken can be awaited.
 * Several tests coordinate a second thread through ManualResetEventSlim pairs, or run
 * continuations by hand through QueueScheduler, so the order of acquire, cancel and release is
 * fixed rather than left to timing. Dispose must release exactly once. A finalizer running on
 * another thread must not exit a monitor it does not own.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U15_LocksTests
    {
        /// <summary>
        /// Takes o's monitor on a dedicated thread, sets held once inside, and keeps the lock until
        /// release is set. LongRunning asks for a dedicated thread because the body blocks.
        /// </summary>
        static Task HoldOnOtherThread(object o, ManualResetEventSlim held, ManualResetEventSlim release) =>
            Task.Factory.StartNew(() => { lock (o) { held.Set(); release.Wait(); } }, TaskCreationOptions.LongRunning);

        /// <summary>
        /// Calls the protected Finalize through reflection on a pool thread and waits for it,
        /// imitating a finalizer that runs on a thread other than the one that took the lock.
        /// </summary>
        static void FinalizeOnOtherThread(object o) =>
            Task.Run(() => o.GetType().GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, null)).Wait();

        /// <summary>
        /// A scheduler that only queues tasks and refuses inline execution, so the test chooses
        /// which queued task runs, when, and on its own thread.
        /// </summary>
        class QueueScheduler : TaskScheduler
        {
            public readonly BlockingCollection<Task> Queued = new BlockingCollection<Task>();
            protected override void QueueTask(Task task) => Queued.Add(task);
            protected override bool TryExecuteTaskInline(Task task, bool wasQueued) => false;
            protected override IEnumerable<Task> GetScheduledTasks() => Queued;
            public void Run(Task task) => TryExecuteTask(task);
        }

        [Fact]
        public void U15_DroppedLocks_AreNotExitedByTheFinalizerThread()
        {
            var o = new object();
            // A UsingLock dropped without Dispose has its finalizer run elsewhere. The monitor
            // stays held by this thread, so the test exits it by hand.
            FinalizeOnOtherThread(new UsingLock(o));
            Assert.True(Monitor.IsEntered(o));
            Monitor.Exit(o);
            var h = o.UsingLockWithStats(null, null);
            // Even after the finalizer has run on another thread, the handle's own Dispose still
            // releases the lock.
            FinalizeOnOtherThread(h);
            h.Dispose();
            Assert.False(Monitor.IsEntered(o));
        }

        [Fact]
        public void U15_SemaphoreUsingAsync_CancelledAfterAcquiringStillHandsOutTheReleaser()
        {
            var sem = new SemaphoreSlim(0);
            var scheduler = new QueueScheduler();
            using (var cts = new CancellationTokenSource())
            {
                // The UsingAsync call itself runs as a task on the queue scheduler. Running that
                // task yields the pending acquisition while the count is still zero.
                var start = Task.Factory.StartNew(() => sem.UsingAsync(cts.Token), CancellationToken.None, TaskCreationOptions.None, scheduler);
                scheduler.Run(scheduler.Queued.Take());
                var pending = start.Result;
                sem.Release();
                // Release lets the wait finish, and its continuation lands on the queue.
                // Cancelling before running that continuation tests cancellation arriving after
                // the semaphore was already acquired. The releaser must still be handed out, so
                // disposing it brings the count back to 1.
                var continuation = scheduler.Queued.Take();
                cts.Cancel();
                scheduler.Run(continuation);
                pending.Result.Dispose();
            }
            Assert.Equal(1, sem.CurrentCount);
        }

        [Fact]
        public void U15_UsingLock_HoldsUntilDisposedAndTimesOutWhenTaken()
        {
            var o = new object();
            using (new UsingLock(o))
                Assert.True(Monitor.IsEntered(o));
            Assert.False(Monitor.IsEntered(o));

            using (var held = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                var t = HoldOnOtherThread(o, held, release);
                held.Wait();
                // The other thread holds o, so a 20 ms timeout must throw instead of blocking.
                Assert.Throws<TimeoutException>(() => new UsingLock(o, TimeSpan.FromMilliseconds(20)));
                var waited = new bool?();
                // The wait callback still runs on timeout and reports acquired as false.
                Assert.Throws<TimeoutException>(() => o.UsingLockWithStats((sw, acquired) => waited = acquired, null, TimeSpan.FromMilliseconds(20)));
                Assert.False(waited);
                release.Set();
                t.Wait();
            }
        }

        [Fact]
        public void U15_UsingLockWithStats_ReportsWaitAndHoldOnce()
        {
            var o = new object();
            bool? waited = null;
            var released = 0;
            var h = o.UsingLockWithStats((sw, acquired) => waited = acquired, (sw, ok) => { if (ok) released++; });
            Assert.True(waited);
            Assert.True(Monitor.IsEntered(o));
            h.Dispose();
            // The second Dispose must do nothing: the release callback is counted once and the
            // monitor is exited once.
            h.Dispose();
            Assert.Equal(1, released);
            Assert.False(Monitor.IsEntered(o));
        }

        [Fact]
        public void U15_EnumerateLocked_HoldsTheLockWhileEnumerating()
        {
            var list = new[] { 1, 2 };
            // Each element is checked while the enumeration is in progress. The lock is gone once
            // ToList has finished enumerating.
            var inside = list.EnumerateLocked().Select(_ => Monitor.IsEntered(list)).ToList();
            Assert.Equal(new[] { true, true }, inside);
            Assert.False(Monitor.IsEntered(list));
        }

        [Fact]
        public async Task U15_SemaphoreUsing_ReleasesOnceAndUsingAsyncWaitsForRelease()
        {
            var sem = new SemaphoreSlim(1, 2);
            var h = sem.Using();
            Assert.Equal(0, sem.CurrentCount);
            // The count is 0 after Using, so this acquisition stays pending until the first handle
            // is disposed. The double Dispose must release only once: the count is 0 while the
            // awaited handle is held and 1 after it is disposed.
            var pending = sem.UsingAsync();
            Assert.False(pending.IsCompleted);
            h.Dispose();
            h.Dispose();
            using (await pending)
                Assert.Equal(0, sem.CurrentCount);
            Assert.Equal(1, sem.CurrentCount);
        }

        [Fact]
        public void U15_SemaphoreUsingAsync_Cancellation()
        {
            var sem = new SemaphoreSlim(0);
            using (var cts = new CancellationTokenSource())
            {
                var pending = sem.UsingAsync(cts.Token);
                cts.Cancel();
                // ContinueWith waits for the task to settle without rethrowing its cancellation.
                Assert.True(pending.ContinueWith(_ => { }).Wait(5000));
                Assert.True(pending.IsCanceled);
                // With the token already cancelled, both the async and sync forms throw
                // OperationCanceledException at the call instead of returning a task. The count
                // stays 0 because nothing was acquired.
                Action usingAsync = () => sem.UsingAsync(cts.Token);
                Assert.Throws<OperationCanceledException>(usingAsync);
                Assert.Throws<OperationCanceledException>(() => sem.Using(cts.Token));
            }
            Assert.Equal(0, sem.CurrentCount);
        }

        [Fact]
        public async Task U15_WaitOneAsync_CompletesWhenSignalled()
        {
            using (var ev = new ManualResetEvent(false))
            using (var cts = new CancellationTokenSource())
            {
                var wait = ev.WaitOneAsync();
                // WaitForCancellation gives a task that completes once the token is cancelled.
                var cancel = cts.Token.WaitForCancellation();
                Assert.False(wait.IsCompleted);
                ev.Set();
                cts.Cancel();
                await Task.WhenAll(wait, cancel).ContinueWith(t => Assert.True(t.IsCompleted)).ConfigureAwait(false);
                Assert.True(wait.IsCompleted && cancel.IsCompleted);
            }
            // A null handle is rejected with ArgumentNullException at the call.
            Action waitNull = () => ((WaitHandle)null).WaitOneAsync();
            Assert.Throws<ArgumentNullException>(waitNull);
        }
    }
}
