/*
 * Tests that an ActionThrottle runs the first call, drops calls made within AtMostEvery of it, and
 * uses a changed AtMostEvery on later calls.
 */
using System;
using System.Collections.Generic;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U3_ActionThrottleTests
    {
        [Fact]
        public void U3_ActionThrottle_RunsFirstCallAndDropsCallsWithinTheSpan()
        {
            var seen = new List<int>();
            var throttle = ((Action<int>)seen.Add).ActionThrottle(TimeSpan.FromHours(1));
            throttle.Invoke(1);
            throttle.Invoke(2);
            // The second call falls within the one-hour span and is dropped.
            Assert.Equal(new[] { 1 }, seen);
            // A negative span means no later call is ever too soon, so call 3 runs.
            throttle.AtMostEvery = TimeSpan.FromTicks(-1);
            throttle.Invoke(3);
            Assert.Equal(new[] { 1, 3 }, seen);
        }
    }
}
