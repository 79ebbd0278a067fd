/*
 * Tests TopItems and TopDescendingItems, which keep the n items with the smallest or largest
 * projected key.
 */
using System.Linq;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U37_TopItemsTests
    {
        [Fact]
        public void U37_TopItems_KeepsTheSmallestProjections()
        {
            var words = new[] { "ccc", "a", "dddd", "bb", "eeeee" };

            // The test sorts the result before comparing, so only which items are kept is checked,
            // not their order.
            Assert.Equal(new[] { "a", "bb" }, words.TopItems(2, w => w.Length).OrderBy(w => w.Length));
            Assert.Equal(new[] { "dddd", "eeeee" }, words.TopDescendingItems(2, w => w.Length).OrderBy(w => w.Length));
        }

        [Fact]
        public void U37_TopItems_KeepsTheEarlierItemOnTies()
        {
            var items = new[] { "x1", "y1", "z2" };

            // x1 and y1 share the key '1', and with room for one item the earlier x1 wins.
            Assert.Equal(new[] { "x1" }, items.TopItems(1, w => w[1]));
        }
    }
}
