/*
 * Tests Sequential.ForEach, which runs an action on each item in order and stops by throwing once
 * its token is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U35_SequentialTests
    {
        [Fact]
        public void U35_ForEach_RunsInOrderAndStopsWhenCancelled()
        {
            var seen = new List<int>();
            Sequential.ForEach(new[] { 1, 2, 3 }, seen.Add);
            Assert.Equal(new[] { 1, 2, 3 }, seen);

            var cts = new CancellationTokenSource();
            seen.Clear();
            // The action cancels during the first item; the token is checked before the second
            // item, so only 1 is seen before the throw, and ThrowsAny accepts derived cancellation
            // types.
            Assert.ThrowsAny<OperationCanceledException>(() =>
                Sequential.ForEach(new[] { 1, 2, 3 }, i => { seen.Add(i); cts.Cancel(); }, cts.Token));
            Assert.Equal(new[] { 1 }, seen);
        }
    }
}
