/*
 * Tests sequence-shaping helpers: adding items before or after, cutting into windows, taking every
 * nth item, cycling, grouping neighbours, merging two ordered sequences, and breadth-first
 * flattening of a graph. Several checks show that work is deferred until the sequence is read.
 */
using System;
using System.Linq;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U38_SequenceShapingTests
    {
        [Fact]
        public void U38_Shaping_PrefixPostfixWindowStepAndCycle()
        {
            Assert.Equal("xabcy", string.Concat("abc".Prefix('x').Postfix('y')));
            // A null source still yields the prefix alone.
            Assert.Equal("p", string.Concat(((string)null).Prefix('p')));
            int calls = 0;
            var post = "ab".Postfix(() => { calls++; return 'z'; });
            Assert.Equal("a", string.Concat(post.Take(1)));
            // The postfix factory has not run, because taking one item never reaches the end of
            // the source.
            Assert.Equal(0, calls);
            Assert.Equal("abz", string.Concat(post));

            Assert.Equal(new[] { "ab", "cd", "e" }, "abcde".Window(2).Select(w => string.Concat(w)));
            // With true, the incomplete last window "e" is dropped.
            Assert.Equal(new[] { "ab", "cd" }, "abcde".Window(2, true).Select(w => string.Concat(w)));
            // Every third item from index 0: a, d, g.
            Assert.Equal("adg", string.Concat("abcdefg".Step(3)));
            var bad = "ab".Step(0);
            // Step(0) is accepted when built and throws only when enumerated.
            Assert.Throws<ArgumentException>(() => bad.ToList());
            Assert.Equal("ababa", string.Concat("ab".TakeCyclic(5)));
            // An empty source ends at once instead of cycling forever.
            Assert.Empty("".TakeCyclic(3));
        }

        [Fact]
        public void U38_GroupConsecutive_SplitsWherePredicateFails()
        {
            // With no predicate, equal neighbours are grouped.
            Assert.Equal(new[] { "aa", "b", "a" }, "aaba".GroupConsecutive().Select(w => string.Concat(w)));
            // The predicate sees each previous and next item; 3 to 5 breaks the run, giving groups
            // 1,2,3 and 5,6.
            Assert.Equal(new[] { 3, 2 }, new[] { 1, 2, 3, 5, 6 }.GroupConsecutive((p, n) => n - p == 1).Select(g => g.Count));
            Assert.Empty(new int[0].GroupConsecutive());
        }

        [Fact]
        public void U38_MergeOrdered_MergesStablyWithRemainders()
        {
            var a = new[] { "1a", "3a", "5a" };
            var b = new[] { "2b", "3b", "4b", "8b" };
            // On the tie 3a and 3b the first sequence's item comes first, and 8b is emitted after
            // the first sequence is used up.
            Assert.Equal(new[] { "1a", "2b", "3a", "3b", "4b", "5a", "8b" }, a.MergeOrdered(b, (x, y) => x[0].CompareTo(y[0])));
            Assert.Equal(b, new string[0].MergeOrdered(b, string.CompareOrdinal));
        }

        [Fact]
        public void U38_BreadthFirstFlatten_GivesLevelsAndStopsOnCycles()
        {
            // Edges a→b, a→c, b→d, c→d and d→a contain a cycle back to a.
            var g = new[] { "ab", "ac", "bd", "cd", "da" }.ToLookup(e => e[0], e => e[1]);
            // The level is the distance from a: b and c are 1, d is 2, and a is not visited again
            // through d.
            Assert.Equal(new[] { "a0", "b1", "c1", "d2" }, g.BreadthFirstFlatten('a', (n, level) => n + level.ToString()));
            // The repeated start b is visited once; the order b, d, a, c follows the levels from
            // b.
            Assert.Equal("bdac", string.Concat(g.BreadthFirstFlatten(new[] { 'b', 'b' })));
        }
    }
}
