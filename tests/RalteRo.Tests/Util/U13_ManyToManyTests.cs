/*
 * Exercises ManyToMany, a two-way relation whose T12 and T21 views look up second values by a
 * first value and first values by a second value. Additions and removals through either side must
 * show in both views. Duplicate pairs are ignored, and a key with no pairs left disappears from
 * its view. Reads wait on the instance's monitor while another thread holds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalteRo.Util.Collections;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U13_ManyToManyTests
    {
        [Fact]
        public void U13_ManyToMany_KeepsBothDirectionsInStep()
        {
            var m = new ManyToMany<string, int>();
            // The repeated 2 is a duplicate pair, so only two of the three values count as added.
            Assert.Equal(2, m.Add1("a", new[] { 1, 2, 2 }));
            Assert.True(m.AddTuple("b", 1));
            Assert.False(m.AddTuple("a", 1));
            Assert.Equal(new[] { "a", "b" }, m.T21[1].OrderBy(x => x));
            Assert.Equal(new[] { 1, 2 }, m.T12["a"].OrderBy(x => x));
            Assert.Equal(3, m.Count());
            Assert.True(m.ContainsTuple("b", 1));

            Assert.True(m.RemoveTuple("a", 2));
            Assert.False(m.RemoveTuple("a", 2));
            Assert.False(m.T21.Contains(2));
            Assert.Equal(1, m.T21.Count);
            // Removing 1 drops both ("a",1) and ("b",1). Since "a" has now lost its last pair, T12
            // ends up empty.
            Assert.Equal(2, m.Remove2(1));
            Assert.Equal(0, m.T12.Count);
            Assert.False(m.ContainsTuple("a", 1));
        }

        [Fact]
        public void U13_ManyToMany_RemovesByEitherSideAndThrowsOnMissingLookupKey()
        {
            var m = new ManyToMany<string, int>();
            m.Add2(7, new[] { "x", "y" });
            m.AddTuple("x", 8);
            Assert.Equal(2, m.Remove1("x"));
            Assert.Equal(new[] { "y" }, m.T21[7]);
            Assert.False(m.T21.Contains(8));
            Assert.Equal(0, m.Remove1("x"));
            Assert.Equal(new[] { Tuple.Create("y", 7) }, m);
            // An emptied key is removed rather than mapped to an empty group, so the indexer
            // throws.
            Assert.Throws<KeyNotFoundException>(() => m.T12["x"]);
            Assert.Equal(new[] { "y" }, m.T12.Select(g => g.Key));
        }

        [Fact]
        public void U13_ManyToMany_ReadsWaitWhileAWriterHoldsTheLock()
        {
            var m = new ManyToMany<string, int>();
            m.AddTuple("a", 1);
            Task<bool> contains;
            Task<List<string>> keys;
            lock (m)
            {
                contains = Task.Run(() => m.ContainsTuple("a", 1));
                keys = Task.Run(() => m.T12.Select(g => g.Key).ToList());
                // WaitAny returning -1 means neither read finished within 300 ms while the test
                // thread held the monitor on m.
                Assert.Equal(-1, Task.WaitAny(new Task[] { contains, keys }, 300));
            }
            Assert.True(contains.Result);
            Assert.Equal(new[] { "a" }, keys.Result);
        }
    }
}
