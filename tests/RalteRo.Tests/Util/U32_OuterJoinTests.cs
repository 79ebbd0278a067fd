/*
 * Tests the left, right and full outer joins on short strings keyed by their first letter, where a
 * missing side shows as "-".
 */
using System.Linq;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U32_OuterJoinTests
    {
        static readonly string[] L = { "a1", "b1" }, R = { "a2", "a3", "c2" };
        static string K(string s) => s.Substring(0, 1);
        /// <summary>
        /// null marks the missing side of an outer join and is shown as "-".
        /// </summary>
        static string J(string l, string r) => (l ?? "-") + (r ?? "-");

        [Fact]
        public void U32_OuterJoins_KeepUnmatchedSides()
        {
            Assert.Equal(new[] { "a1a2", "a1a3", "b1-" }, L.LeftOuterJoin(R, K, K, J));
            Assert.Equal(new[] { "a1a2", "a1a3", "-c2" }, L.RightOuterJoin(R, K, K, J));
            // Matches come first, then unmatched left items, then unmatched right items.
            Assert.Equal(new[] { "a1a2", "a1a3", "b1-", "-c2" }, L.FullOuterJoin(R, K, K, J));
            // With ints the missing right side is default 0, so "1:0" looks the same as a real
            // match on 0.
            Assert.Equal(new[] { "0:0", "1:0" }, new[] { 0, 1 }.FullOuterJoin(new[] { 0 }, x => x, x => x, (l, r) => l + ":" + r));
        }
    }
}
