/*
 * Checks that SingleEnumerable wraps an existing enumerator: the first GetEnumerator call yields
 * its items, and any later call returns null.
 */
using System.Collections.Generic;
using RalteRo.Util.Collections.Generic;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U12_SingleEnumerableTests
    {
        [Fact]
        public void U12_SingleEnumerable_HandsOutItsEnumeratorOnce()
        {
            var s = ((IEnumerable<int>)new[] { 1, 2 }).GetEnumerator().SingleEnumerable();
            Assert.Equal(new[] { 1, 2 }, s);
            Assert.Null(s.GetEnumerator());
        }
    }
}
