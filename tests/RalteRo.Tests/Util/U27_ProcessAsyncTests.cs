/*
 * Tests ProcessAsync, which enumerates a source away from the reading thread and hands items to
 * the reader. The tests check that items arrive in order, that the source runs on another thread,
 * that a source exception reaches the reader, that a bounded capacity keeps the producer from
 * running far ahead, and that a cancelled token stops reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U27_ProcessAsyncTests
    {
        /// <summary>
        /// Records the thread id at every produced item so the test can see where enumeration ran,
        /// and throws only after all three items when fail is set.
        /// </summary>
        static IEnumerable<int> Source(List<int> threads, bool fail)
        {
            for (int i = 0; i < 3; i++)
            {
                threads.Add(Thread.CurrentThread.ManagedThreadId);
                yield return i;
            }
            if (fail) throw new InvalidOperationException("source failed");
        }

        [Fact]
        public void U27_ProcessAsync_EnumeratesTheSourceOnTheScheduler()
        {
            var threads = new List<int>();
            var items = Source(threads, false).ProcessAsync().ToList();
            Assert.Equal(new[] { 0, 1, 2 }, items);
            // No recorded id matches the test thread, so the source never ran on the reader's
            // thread.
            Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, threads);
        }

        [Fact]
        public void U27_ProcessAsync_HandsTheSourceErrorToTheReader()
        {
            var it = Source(new List<int>(), true).ProcessAsync();
            // The exception is thrown inside the producer yet surfaces from MoveNext with its own
            // type and message.
            var ex = Assert.Throws<InvalidOperationException>(() => { while (it.MoveNext()) { } });
            Assert.Equal("source failed", ex.Message);
        }

        [Fact]
        public void U27_ProcessAsync_StaysWithinItsCapacityAndStopsOnCancellation()
        {
            var produced = 0;
            // The counter rises as the producer pulls items, so it shows how far production has
            // got beyond what was read.
            using (var it = Enumerable.Range(0, 200).Select(i => Interlocked.Increment(ref produced)).ProcessAsync(boundedCapacity: 2))
            {
                Assert.True(it.MoveNext());
                Thread.Sleep(300);
                // After one read and a 300 ms pause, at most four of the 200 items may have been
                // produced with capacity 2, showing the producer blocks instead of draining the
                // source.
                Assert.InRange(Volatile.Read(ref produced), 1, 4);
            }
            using (var cts = new CancellationTokenSource())
            {
                // The token is cancelled before ProcessAsync is even called, so the first MoveNext
                // must already throw; ThrowsAny also accepts derived types such as
                // TaskCanceledException.
                cts.Cancel();
                var it = Enumerable.Range(0, 3).ProcessAsync(cancellationToken: cts.Token);
                Assert.ThrowsAny<OperationCanceledException>(() => it.MoveNext());
            }
        }
    }
}
