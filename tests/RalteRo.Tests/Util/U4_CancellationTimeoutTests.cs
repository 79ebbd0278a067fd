/*
 * Checks AddTimeout, which returns a disposable source whose token is cancelled by the timeout or
 * by the parent token. The token is cancelled at once when the timeout does not exceed the margin.
 */
using System;
using System.Threading;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U4_CancellationTimeoutTests
    {
        [Fact]
        public void U4_AddTimeout_CancelsAfterTheTimeout()
        {
            // Token is a method here; with no parent, only the 50 ms timer can cancel it.
            using (var s = CancellationToken.None.AddTimeout(TimeSpan.FromMilliseconds(50)))
            {
                Assert.False(s.Token().IsCancellationRequested);
                // The wait handle is set on cancellation, and 5000 ms bounds the wait so a missing
                // cancel fails instead of hanging.
                Assert.True(s.Token().WaitHandle.WaitOne(5000));
            }
        }

        [Fact]
        public void U4_AddTimeout_FollowsTheParentToken()
        {
            using (var parent = new CancellationTokenSource())
            using (var s = parent.Token.AddTimeout(TimeSpan.FromHours(1)))
            {
                Assert.False(s.Token().IsCancellationRequested);
                // The one-hour timeout cannot fire during the test, so this cancellation must come
                // from the parent.
                parent.Cancel();
                Assert.True(s.Token().IsCancellationRequested);
            }
        }

        [Fact]
        public void U4_AddTimeout_NotLongerThanMarginIsCancelledAtOnce()
        {
            // A 100 ms timeout with a 200 ms margin leaves no time to run, so the token is already
            // cancelled on return.
            var s = CancellationToken.None.AddTimeout(TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(200));
            Assert.True(s.Token().IsCancellationRequested);
            s.Dispose();
            // A zero timeout with the default margin is likewise cancelled at once.
            Assert.True(CancellationToken.None.AddTimeout(TimeSpan.Zero).Token().IsCancellationRequested);
        }
    }
}
