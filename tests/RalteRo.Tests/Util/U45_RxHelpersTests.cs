/*
 * Checks helpers that tie an observer to the enumeration of a sequence, reporting completion or
 * error when the sequence ends. It also checks the Push methods that forward single notifications
 * and tolerate a null observer. A recorder writes every notification into a list, so the order of
 * items and notifications can be compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalteRo.Util.Rx;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U45_RxHelpersTests
    {
        class Recorder : IObserver<int>
        {
            public readonly List<string> Log = new List<string>();
            public void OnNext(int v) => Log.Add("next " + v);
            public void OnError(Exception e) => Log.Add("error " + e.Message);
            public void OnCompleted() => Log.Add("done");
        }

        /// <summary>
        /// Yields one item, then throws on the next MoveNext, to exercise the error path.
        /// </summary>
        static IEnumerable<int> Failing()
        {
            yield return 1;
            throw new InvalidOperationException("broken");
        }

        [Fact]
        public void U45_ProgressCompletion_CompletesAfterTheLastItem()
        {
            var observer = new Recorder();
            var log = observer.Log;
            // Wrapping is lazy: nothing is reported until the sequence is enumerated.
            var items = new[] { 1, 2 }.ProgressCompletion(observer);
            Assert.Empty(log);
            foreach (var i in items) log.Add("item " + i);
            // Items are not sent as OnNext; only completion is reported, after the last item is
            // consumed.
            Assert.Equal(new[] { "item 1", "item 2", "done" }, log);

            log.Clear();
            Assert.Throws<InvalidOperationException>(() => Failing().ProgressCompletion(observer).ToList());
            // The exception is reported once through OnError and still rethrown to the caller,
            // with no completion after it.
            Assert.Equal(new[] { "error broken" }, log);
            log.Clear();
            // A null source acts as an empty sequence and completes at once when enumerated.
            Assert.Empty(((IEnumerable<int>)null).ProgressCompletion(observer));
            Assert.Equal(new[] { "done" }, log);
            log.Clear();
            // Each Push returns the observer, so the calls chain.
            observer.PushNext(3).PushError(new Exception("e")).PushCompleted();
            Assert.Equal(new[] { "next 3", "error e", "done" }, log);
            var disposed = false;
            IEnumerable<int> Source() { try { yield return 1; yield return 2; } finally { disposed = true; } }
            // Taking only the first item still runs the source's finally block, so the enumerator
            // is disposed when enumeration stops early.
            Assert.Equal(1, Source().ProgressCompletion(observer).First());
            Assert.True(disposed);
        }

        [Fact]
        public void U45_NullObservers_AreSkipped()
        {
            var items = new[] { 1 };
            // With no observer, the original sequence object is returned unwrapped.
            Assert.Same(items, items.ProgressCompletion<int, int>(null));
            Assert.Same(items, items.ProgressCompletion(((IObserver<int>)null).NoneIfNull()));
            // Pushing to a null observer does nothing and returns null, so the chain continues
            // without throwing.
            Assert.Null(((IObserver<int>)null).PushNext(1).PushCompleted().PushError(new Exception()));
        }
    }
}
