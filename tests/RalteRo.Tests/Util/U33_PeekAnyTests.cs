/*
 * Tests PeekAny, which answers Any by reading the first item and still returns that item when the
 * whole sequence is read. A counter on the test instance records how often the source's iterator
 * body starts.
 */
using System.Collections.Generic;
using System.Linq;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U33_PeekAnyTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so the count starts at zero in each
        /// fact.
        /// </summary>
        int _starts;

        IEnumerable<int> Once(params int[] items)
        {
            _starts++;
            foreach (var i in items) yield return i;
        }

        [Fact]
        public void U33_PeekAny_AnswersAnyWithoutLosingTheFirstItem()
        {
            var p = Once(1, 2, 3).PeekAny();
            Assert.True(p.Any());
            Assert.True(p.Any());
            Assert.Equal(new[] { 1, 2, 3 }, p.ToList());
            // Two Any calls and a full read started the source only once, so the peeked item was
            // kept and not re-read.
            Assert.Equal(1, _starts);
            Assert.Equal(new[] { 1, 2, 3 }, p);
            // A second full read of the same wrapper starts the source again.
            Assert.Equal(2, _starts);
        }

        [Fact]
        public void U33_PeekAny_EmptyAndNullSources()
        {
            var p = Once().PeekAny();
            Assert.False(p.Any());
            Assert.Empty(p);
            Assert.Equal(1, _starts);
            // A null source gives null rather than an empty wrapper.
            Assert.Null(((IEnumerable<int>)null).PeekAny());
        }
    }
}
