/*
 * Checks FilterKeys, a dictionary view that exposes only the listed keys found in the parent and
 * writes changes back to it.
 */
using System.Collections.Generic;
using System.Linq;
using RalteRo.Util.Collections.Generic;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U10_FilterKeysTests
    {
        [Fact]
        public void U10_FilterKeys_ShowsOnlyFilteredKeysAndWritesThrough()
        {
            var parent = new Dictionary<string, int> { ["a"] = 1, ["b"] = 2, ["c"] = 3 };
            // "x" is not in the parent, so the view holds only a and c.
            var view = parent.FilterKeys("a", "c", "x");

            Assert.Equal(new[] { "a", "c" }, view.Keys.OrderBy(k => k));
            Assert.False(view.ContainsKey("b"));
            Assert.False(view.TryGetValue("b", out _));
            view["a"] = 10;
            Assert.Equal(10, parent["a"]);
            // Adding a key outside the filter throws ArgumentException.
            Assert.Throws<System.ArgumentException>(() => view.Add("b", 5));
        }

        [Fact]
        public void U10_FilterKeys_CopiesTheViewIntoAList()
        {
            var parent = new Dictionary<string, int> { ["a"] = 1, ["b"] = 2, ["c"] = 3 };

            // ToList copies the view's pairs, here a=1 and c=3.
            Assert.Equal(new[] { "a=1", "c=3" }, parent.FilterKeys("a", "c").ToList().Select(p => $"{p.Key}={p.Value}"));
        }
    }
}
