/*
 * Tests FirstResultOrDefault, which starts every job with a shared cancellation token, returns the
 * first successful result and cancels the rest. If every job fails, a fallback receives all the
 * exceptions, cancellations included; without a fallback, a plain default value is returned. A
 * disposable result that arrives after a winner has been chosen is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U19_FirstResultTests
    {
        /// <summary>
        /// Disposable result that records whether it was disposed.
        /// </summary>
        sealed class Res : IDisposable
        {
            public bool Disposed;
            public void Dispose() => Disposed = true;
        }

        [Fact]
        public async Task U19_FirstResult_ReturnsFirstSuccessAndCancelsLosers()
        {
            // Completed by the slow job's cancellation callback, which shows that the losers'
            // token was cancelled.
            var loserToken = new TaskCompletionSource<bool>();
            var jobs = new List<Func<CancellationToken, Task<string>>>
            {
                ct => Task.FromException<string>(new InvalidOperationException()),
                async ct => { ct.Register(() => loserToken.TrySetResult(true)); await Task.Delay(-1, ct); return "slow"; },
                async ct => { await Task.Yield(); return "fast"; },
            };
            // The first job faults at once and the second waits forever, so the yielding job wins.
            Assert.Equal("fast", await jobs.FirstResultOrDefault("none"));
            Assert.True(await loserToken.Task);
        }

        [Fact]
        public async Task AllFailed_FallbackGetsEveryException()
        {
            var jobs = new Func<CancellationToken, Task<int>>[]
            {
                ct => Task.FromException<int>(new InvalidOperationException()),
                ct => Task.FromCanceled<int>(new CancellationToken(true)),
            };
            IEnumerable<Exception> seen = null;
            var r = await jobs.FirstResultOrDefault(CancellationToken.None, exs => { seen = exs; return Task.FromResult(-1); });
            Assert.Equal(-1, r);
            // Both the fault and the cancellation reach the fallback.
            Assert.Equal(2, seen.Count());
            // Without a fallback, the given default (7) or default(int) (0) is returned.
            Assert.Equal(7, await jobs.FirstResultOrDefault(7));
            Assert.Equal(0, await jobs.FirstResultOrDefault());
        }

        [Fact]
        public async Task NoJobs_FallbackGetsEmpty()
        {
            IEnumerable<Exception> seen = null;
            // With no jobs, the fallback still runs and receives an empty exception list.
            var r = await new Func<CancellationToken, Task<int>>[0]
                .FirstResultOrDefault(default, exs => { seen = exs; return Task.FromResult(5); });
            Assert.Equal(5, r);
            Assert.Empty(seen);
        }

        [Fact]
        public async Task LateLoserResult_IsDisposed()
        {
            var late = new TaskCompletionSource<Res>();
            var winner = new Res();
            var jobs = new Func<CancellationToken, Task<Res>>[] { ct => late.Task, ct => Task.FromResult(winner) };
            Assert.Same(winner, await jobs.FirstResultOrDefault(default(Res)));
            var loser = new Res();
            // The first job finishes only after the winner was returned. Its late result is
            // disposed, while the winner is left alone.
            late.SetResult(loser);
            Assert.True(loser.Disposed);
            Assert.False(winner.Disposed);
        }
    }
}
