/*
 * Tests the comparer helpers: composed, inverted and projected orderings, equality built from
 * lambdas and projections, element-by-element list and sequence comparison, and identity matching.
 * Each fact applies a comparer through LINQ or a set and asserts the resulting order or equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalteRo.Util;
using RalteRo.Util.Collections.Generic;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U8_ComparersTests
    {
        /// <summary>
        /// Box hashes and compares by V, so a content-based set would lose an instance whose V
        /// changes; the identity test depends on this.
        /// </summary>
        class Box { public int V; public override int GetHashCode() => V; public override bool Equals(object o) => (o as Box)?.V == V; }

        [Fact]
        public void U8_ComposedComparers_SortAsTheCallerAsks()
        {
            var words = new[] { "bb", "a", "ccc", "dd" };
            var byLen = Compare<string>.By(s => s.Length);
            Assert.Equal(new[] { "a", "bb", "dd", "ccc" }, words.OrderBy(x => x, byLen));
            // Inverting length-then-text gives longest first, and "dd" before "bb".
            Assert.Equal(new[] { "ccc", "dd", "bb", "a" }, words.OrderBy(x => x, byLen.ThenBy(s => s).Invert()));
            Assert.Equal(new[] { "dd", "a", "bb", "ccc" }, words.OrderBy(x => x, Compare.Prefer("dd", "a", "bb", "ccc")));
            // Prefer orders by position in its list; a value not listed, such as "z", makes
            // Compare throw.
            Assert.Throws<KeyNotFoundException>(() => Compare.Prefer("a").Compare("a", "z"));
            // Inverting twice is expected to return the same instance.
            Assert.Same(byLen, byLen.Invert().Invert());
            // y.Length - x.Length is positive when x is shorter, so longer strings sort first;
            // OrderBy is stable, so "bb" stays before "dd".
            Assert.Equal(new[] { "ccc", "bb", "dd", "a" }, words.OrderBy(x => x, "".DeclareFunctionComparer((x, y) => y.Length - x.Length)));
            Assert.True(Comparer<int>.Default.ProjectFrom((string s) => s.Length).Compare("ab", "x") > 0);
        }

        [Fact]
        public void U8_EqualityComparers_MatchByTheirRule()
        {
            var ci = ((IEqualityComparer<string>)StringComparer.OrdinalIgnoreCase).ProjectFrom((Tuple<string> t) => t.Item1);
            Assert.True(ci.Equals(Tuple.Create("A"), Tuple.Create("a")));
            Assert.Equal(ci.GetHashCode(Tuple.Create("A")), ci.GetHashCode(Tuple.Create("a")));
            var mod3 = ((Func<int, int, bool>)((x, y) => x % 3 == y % 3)).AsEqualityComparer();
            // Distinct keeps the first of each remainder: 1, 2, then 4 is dropped as a repeat of
            // 1, 3 is kept, and 5 repeats 2.
            Assert.Equal(new[] { 1, 2, 3 }, new[] { 1, 2, 4, 3, 5 }.Distinct(mod3));
            Assert.True(new[] { "a", "B" }.EqualsContent(new[] { "A", "b" }, StringComparer.OrdinalIgnoreCase));
            var lists = new ListEqualityComparer<int>();
            Assert.False(lists.Equals(new[] { 1, 2 }, new[] { 1, 2, 3 }));
            // null equals only null, not an empty list.
            Assert.False(lists.Equals(null, new int[0]));
            Assert.True(lists.Equals(null, null));
        }

        [Fact]
        public void U8_ReferenceEqualityComparer_KeepsIdentityWhenContentChanges()
        {
            var a = new Box { V = 1 };
            var set = new HashSet<Box>(ReferenceEqualityComparer<Box>.Default) { a };
            // An equal-valued but different Box is not found, because the set matches references.
            Assert.DoesNotContain(new Box { V = 1 }, set);
            a.V = 2;
            Assert.Contains(a, set);
        }

        [Fact]
        public void U8_EnumeratorAndEnumerableComparers_CompareElementsAndLength()
        {
            var seq = EqualityComparer<int>.Default.ForEnumerable();
            Assert.True(seq.Equals(new[] { 1, 2 }, new List<int> { 1, 2 }));
            Assert.False(seq.Equals(new[] { 1, 2 }, new[] { 1, 2, 3 }));
            Assert.False(seq.Equals(new[] { 1, 3 }, new[] { 1, 2 }));
            var cmp = new EnumeratorComparer<int>(Comparer<int>.Default);
            IEnumerator<int> x = new List<int> { 5 }.GetEnumerator(), y = new List<int> { 3 }.GetEnumerator();
            x.MoveNext(); y.MoveNext();
            Assert.True(cmp.Compare(x, y) > 0);
            // A null enumerator sorts before a non-null one, and the reverse on the next line.
            Assert.True(cmp.Compare(null, y) < 0);
            Assert.True(cmp.Compare(x, null) > 0);
        }
    }
}
