/*
 * Runs CardReaderDriver against a scripted in-memory reader to pin down its read loop. QueueReader
 * hands out one queued read state per ReadTracks call and counts reads, ejects and disposals, so
 * each test can check how often the driver touched the reader. The DoReadings tests cover retries
 * after failed reads, each decision taken when the card id changes, and the zero result when every
 * try fails. The DriveReadings test covers the outer loop, which takes readers from a factory,
 * reports their failures, disposes each one and stops on cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalteRo.CardReader;
using Xunit;

namespace RalteRo.Tests.CardReader
{
    public class C3_CardReaderDriverTests
    {
        /// <summary>A reader that gives the queued read states (null: a failed read), then failed reads.</summary>
        private class QueueReader : ICardReader
        {
            public readonly Queue<IReadState> States = new Queue<IReadState>();
            public int Reads, Ejects, Disposed;
            public Exception Fails;

            public Task<IReadState> ReadTracks(TrackMode mode, TrackSelection trackSelection, CancellationToken cancellationToken)
            {
                Reads++;
                // Fails is thrown directly from ReadTracks rather than returned as a faulted task,
                // so the driver sees the exception at the moment it calls the reader.
                if (Fails != null) throw Fails;
                // Once the queue is empty, every further call gives a failed read with a count of
                // 0, so a reader never runs out of answers.
                return Task.FromResult(States.Count > 0 ? States.Dequeue() : Cards.State(null, 0));
            }

            public Task<bool> EjectCard(CancellationToken cancellationToken) { Ejects++; return Task.FromResult(true); }
            public Task<bool> Reload(CancellationToken cancellationToken) => EjectCard(cancellationToken);
            public Task<bool> ReaderPresent(CancellationToken cancellationToken) => Task.FromResult(true);
            public Task Initialize(CancellationToken cancellationToken) => Task.FromResult(0);
            public void Dispose() => Disposed++;
        }

        private static CardReaderDriver Driver(int? maxTries = null) =>
            new CardReaderDriver(new TestAnalysis(), maxTries: maxTries) { DelayBetweenReadings = TimeSpan.FromMilliseconds(1) };

        [Fact]
        public async Task C3_DoReadings_SameIdAddsEachReading()
        {
            var driver = Driver();
            var reader = new QueueReader();
            reader.States.Enqueue(null);
            reader.States.Enqueue(Cards.Card(5));
            reader.States.Enqueue(Cards.Card(5));
            var updates = 0;
            driver.AnalysisUpdated += (s, e) => updates++;
            driver.CardRead += (s, e) => Assert.True(e.ReadState.Success);

            // The first call reads the queued failure, then retries and gets card 5, and the
            // second call gets card 5 again, which makes three reads in total. Only the two
            // successful reads reach the analysis, as the two AnalysisUpdated events and the two
            // stored readings show.
            Assert.Equal(1, await driver.DoReadings(reader, null, CancellationToken.None));
            Assert.Equal(1, await driver.DoReadings(reader, null, CancellationToken.None));
            Assert.Equal(3, reader.Reads);
            Assert.Equal(2, updates);
            Assert.Equal(5, driver.Result.CardId);
            Assert.Equal(2, driver.Result.RawReadStates.Count());
        }

        [Theory]
        [InlineData(CardIdUpdateDecision.ClearAndContinue, 7, 1, 0)]
        [InlineData(CardIdUpdateDecision.MixCardIds, 5, 2, 0)]
        [InlineData(CardIdUpdateDecision.Ignore, 5, 1, 1)]
        public async Task C3_DoReadings_ChangedCardId(CardIdUpdateDecision decision, int id, int readings, int ejects)
        {
            var driver = Driver();
            var reader = new QueueReader();
            reader.States.Enqueue(Cards.Card(5));
            reader.States.Enqueue(Cards.Card(7));
            await driver.DoReadings(reader, null, CancellationToken.None);
            ICardReadInfo asked = null;
            // The callback receives the info of the new read, with id 7. ClearAndContinue keeps
            // only that read, MixCardIds stores both reads while the id stays 5, and Ignore drops
            // the read and ejects the card once.
            Assert.Equal(1, await driver.DoReadings(reader, (i, a) => { asked = i; return Task.FromResult(decision); }, CancellationToken.None));
            Assert.Equal(7, asked.CardId);
            Assert.Equal(id, driver.Result.CardId);
            Assert.Equal(readings, driver.Result.RawReadStates.Count());
            Assert.Equal(ejects, reader.Ejects);
        }

        [Fact]
        public async Task C3_DoReadings_ChangedCardIdAbortsWithoutDecision()
        {
            var driver = Driver();
            var reader = new QueueReader();
            reader.States.Enqueue(Cards.Card(5));
            reader.States.Enqueue(Cards.Card(7));
            await driver.DoReadings(reader, null, CancellationToken.None);
            // With no callback to decide on the changed id, DoReadings throws, and the analysis is
            // expected to be left with no card id.
            await Assert.ThrowsAsync<NotSupportedException>(() => driver.DoReadings(reader, null, CancellationToken.None));
            Assert.Null(driver.CardAnalysis.CardId);
        }

        [Fact]
        public async Task C3_DoReadings_NoSuccessfulReadReturnsZero()
        {
            var reader = new QueueReader();
            // With maxTries set to 2, the reader is asked three times before DoReadings gives up
            // and returns 0.
            Assert.Equal(0, await Driver(2).DoReadings(reader, null, CancellationToken.None));
            Assert.Equal(3, reader.Reads);
        }

        [Fact]
        public async Task C3_DriveReadings_ReportsFailingReadersDisposesThemAndEndsOnCancellation()
        {
            var driver = Driver();
            var aborting = new QueueReader();
            aborting.States.Enqueue(Cards.Card(5));
            aborting.States.Enqueue(Cards.Card(7));
            var readers = new[] { aborting, new QueueReader { Fails = new IOException("port gone") }, new QueueReader() };
            var given = 0;
            var errors = new List<Exception>();
            using (var cts = new CancellationTokenSource())
            {
                driver.AnalysisException += (s, e) => errors.Add(e.Exception);
                var run = driver.DriveReadings(() =>
                {
                    // The token is cancelled just before the last reader is handed out, so the
                    // first two readers run normally and the loop stops while it works with the
                    // third.
                    if (given == readers.Length - 1) cts.Cancel();
                    return Task.FromResult<ICardReader>(readers[given++]);
                }, null, cts.Token);
                // The 10-second race keeps a hanging loop from stalling the test; the run must
                // finish first and then end with a cancellation exception.
                Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(10))));
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => run);
            }
            // The first reader fails on the changed id and the second on its IOException;
            // cancellation itself is not reported through AnalysisException, so exactly these two
            // errors arrive, in this order.
            Assert.Equal(new[] { typeof(NotSupportedException), typeof(IOException) }, errors.Select(e => e.GetType()));
            // Each reader is disposed exactly once, whether it failed, threw or was interrupted by
            // cancellation.
            Assert.Equal(new[] { 1, 1, 1 }, readers.Select(r => r.Disposed));
        }
    }
}
