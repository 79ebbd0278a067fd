/*
 * Tests the Iterator wrapper, whose HasNext looks ahead without consuming an item, and
 * Utility.Generate, which unfolds a state into a sequence.
 */
using System.Collections.Generic;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U29_IteratorTests
    {
        [Fact]
        public void U29_AsIterator_LooksAheadWithHasNext()
        {
            var it = new[] { 1, 2 }.AsIterator();
            Assert.True(it.HasNext);
            Assert.Equal(1, it.Next());
            Assert.True(it.HasNext);
            Assert.Equal(2, it.Next());
            Assert.False(it.HasNext);
            // AsIterator also wraps a bare IEnumerator; on an empty source HasNext is false from
            // the start.
            Assert.False(((IEnumerable<int>)new int[0]).GetEnumerator().AsIterator().HasNext);
        }

        [Fact]
        public void U29_Generate_StartsWithTheInitialStateAndStopsAtTheCondition()
        {
            // The initial state 0 is emitted first and stepping stops at 3, which fails x < 3.
            Assert.Equal(new[] { 0, 1, 2 }, Utility.Generate(0, x => x < 3, x => x + 1, x => x));
        }
    }
}
