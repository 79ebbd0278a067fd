/*
 * Checks the dispose helpers that catch exceptions from Dispose. SafeDispose returns the caught
 * exception or null, and TrySafeDispose reports success as a bool.
 */
using System;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U46_SafeDisposeTests
    {
        class Failing : IDisposable
        {
            public void Dispose() => throw new InvalidOperationException("boom");
        }

        class Counting : IDisposable
        {
            public int Disposed;
            public void Dispose() => Disposed++;
        }

        [Fact]
        public void U46_SafeDispose_ReturnsTheErrorInsteadOfThrowing()
        {
            var ok = new Counting();
            // Null means Dispose ran without error, and it ran exactly once.
            Assert.Null(ok.SafeDispose());
            Assert.Equal(1, ok.Disposed);
            // The thrown exception is returned, not propagated.
            Assert.Equal("boom", new Failing().SafeDispose().Message);
            // A null reference is not treated as an error.
            Assert.Null(((IDisposable)null).SafeDispose());
        }

        [Fact]
        public void U46_TrySafeDispose_TrueOnlyForACleanDispose()
        {
            Assert.True(new Counting().TrySafeDispose());
            Assert.False(new Failing().TrySafeDispose());
            // An object that is not IDisposable gives false, as does null below.
            Assert.False("not disposable".TrySafeDispose());
            Assert.False(((Counting)null).TrySafeDispose());
        }
    }
}
