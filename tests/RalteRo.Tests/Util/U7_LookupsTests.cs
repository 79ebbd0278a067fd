/*
 * Checks lookups that join elements per key across several lookups, and a lookup that reads
 * through a dictionary. It also covers single-key and empty lookups, plain and union groupings,
 * and CountGroup, which tallies keys while the sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalteRo.Util.Collections.Generic;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U7_LookupsTests
    {
        [Fact]
        public void U7_UnionOfLookups_JoinsElementsPerKey()
        {
            var l1 = new[] { "a1", "b1" }.ToLookup(s => s.Substring(0, 1));
            var l2 = new[] { "a2", "c2" }.ToLookup(s => s.Substring(0, 1));
            // Elements for a shared key come from the first lookup, then the second.
            var u = l1.Union(l2);
            Assert.Equal(new[] { "a1", "a2" }, u["a"]);
            // Count is the number of distinct keys, and enumeration follows first appearance: a,
            // b, c.
            Assert.Equal(3, u.Count);
            Assert.True(u.Contains("c"));
            // A missing key gives an empty sequence rather than an exception.
            Assert.Empty(u["x"]);
            Assert.Equal(new[] { "a:a1,a2", "b:b1", "c:c2" }, u.Select(g => g.Key + ":" + string.Join(",", g)));
            // With a case-insensitive comparer, "a" and "A" merge into one key, leaving two keys.
            var ci = new[] { l1, new[] { "A3" }.ToLookup(_ => "A") }.UnionAll(StringComparer.OrdinalIgnoreCase);
            Assert.Equal(new[] { "a1", "A3" }, ci["A"]);
            Assert.Equal(2, ci.Count);
        }

        [Fact]
        public void U7_DictionaryLookup_FollowsTheDictionaryAndThrowsOnMissingKey()
        {
            var d = new Dictionary<string, IEnumerable<int>> { ["a"] = new[] { 1, 2 } };
            var l = new DictionaryLookup<string, int>(d);
            // The grouping is taken before the dictionary changes.
            var g = l.Single();
            d["a"] = new[] { 3 };
            d["b"] = new int[0];
            // The grouping reads the dictionary when enumerated, so it shows the replaced value,
            // and the added key is counted too.
            Assert.Equal(new[] { 3 }, g);
            Assert.Equal(2, l.Count);
            Assert.True(l.Contains("b"));
            Assert.Equal(new[] { "a", "b" }, l.Select(x => x.Key));
            // Unlike the union, this lookup throws on a missing key.
            Assert.Throws<KeyNotFoundException>(() => l["x"]);
        }

        [Fact]
        public void U7_SingleAndEmptyLookups_AnswerForTheirKeysOnly()
        {
            var s = new SingleLookup<string, int>("K", new[] { 1, 2 }, StringComparer.OrdinalIgnoreCase);
            // The comparer matches "k", while the grouping keeps the key "K" as given.
            Assert.Equal(new[] { 1, 2 }, s["k"]);
            Assert.Empty(s["x"]);
            Assert.False(s.Contains("x"));
            var g = Assert.Single(s);
            Assert.Equal("K", g.Key);
            Assert.Equal(new[] { 1, 2 }, g);
            Assert.Equal(0, EmptyLookup<string, int>.Default.Count);
            Assert.Empty(EmptyLookup<string, int>.Default["a"]);
            Assert.Empty(EmptyLookup<string, int>.Default);
            var grouping = new Grouping<string, int>("k", new List<int> { 4 });
            Assert.Equal(new[] { 4 }, grouping);
            // The inner sequences are concatenated in order, and duplicates are kept.
            Assert.Equal(new[] { 1, 2, 1 }, new UnionGrouping<int, int>(0, new[] { new[] { 1, 2 }, new[] { 1 } }));
        }

        [Fact]
        public void U7_CountGroup_CountsKeysWhileEnumerated()
        {
            var counter = new Dictionary<bool, long>();
            var seq = new[] { 1, 2, 3, 5 }.CountGroup(x => x % 2 == 0, counter);
            // Nothing is counted until the sequence is enumerated.
            Assert.Empty(counter);
            Assert.Equal(4, seq.Count());
            // 1, 3 and 5 are odd, while 2 is even.
            Assert.Equal(3, counter[false]);
            Assert.Equal(1, counter[true]);
        }
    }
}
