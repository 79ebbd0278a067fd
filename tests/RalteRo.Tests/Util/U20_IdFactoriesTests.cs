/*
 * Tests the id helpers: the IdFactory counters, ManualSequence, and the ToSequence and ToFactory
 * wrappers that turn an ISequence into a factory and back. A wrapper disposes what it wraps only
 * when it was created with an owns flag.
 */
using System.Threading;
using System.Threading.Tasks;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U20_IdFactoriesTests
    {
        /// <summary>
        /// Sequence that always yields 7 and only records disposal, so its flag shows whether a
        /// wrapper passed Dispose through.
        /// </summary>
        class Owned : ISequence
        {
            public bool Disposed;
            public Task<long> Next(CancellationToken ct = default) => Task.FromResult(7L);
            public void Dispose() => Disposed = true;
        }

        [Fact]
        public async Task U20_IdFactory_CountsUpAndDownThroughSequenceWrappers()
        {
            var up = IdFactory.RuntimeUp.ToSequence().ToFactory();
            var a = up.NextId();
            // RuntimeUp is shared, so the sequence wrapper returns the value right after a.
            Assert.Equal(a + 1, await IdFactory.RuntimeUp.ToSequence().Next());
            Assert.True(a > 0);
            var d = IdFactory.RuntimeDown.NextId();
            Assert.True(d < 0);
            // RuntimeDown yields negative values that decrease by one per call.
            Assert.Equal(d - 1, IdFactory.RuntimeDown.NextId());
        }

        [Fact]
        public async Task U20_ManualSequence_GivesTheValueSetAndHonoursCancellation()
        {
            var s = new ManualSequence(5);
            Assert.Equal(5, await s.Next());
            s.NextId = 9;
            Assert.Equal(9, s.ToFactory().NextId());
            await Assert.ThrowsAsync<System.OperationCanceledException>(() => s.Next(new CancellationToken(true)));
            // A SequenceIdFactory built with a cancelled token throws from its synchronous NextId.
            Assert.Throws<System.OperationCanceledException>(() => new SequenceIdFactory(s, false, new CancellationToken(true)).NextId());
        }

        [Fact]
        public void U20_Wrappers_DisposeOnlyWhatTheyOwn()
        {
            var borrowed = new Owned();
            borrowed.ToFactory().ToSequence().Dispose();
            borrowed.ToFactory(ownsSequence: false).Dispose();
            Assert.False(borrowed.Disposed);
            var owned = new Owned();
            // With both owns flags set, disposing the outer sequence reaches the inner Owned.
            // NextId still works afterwards because Owned ignores its own disposed flag.
            owned.ToFactory(ownsSequence: true).ToSequence(ownsIdFactory: true).Dispose();
            Assert.True(owned.Disposed);
            Assert.Equal(7, owned.ToFactory().NextId());
        }
    }
}
