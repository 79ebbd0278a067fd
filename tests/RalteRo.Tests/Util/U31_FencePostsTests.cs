/*
 * Tests FencePosts, which pairs each element with the one after it, for both enumerables and
 * observables.
 */
using System.Linq;
using System.Reactive.Linq;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U31_FencePostsTests
    {
        [Fact]
        public void U31_FencePosts_PairsNeighbours()
        {
            Assert.Equal(new[] { "ab", "bc" }, "abc".FencePosts().Select(f => "" + f.Left + f.Right));
            // One element has no neighbour, so no pair is made.
            Assert.Empty("a".FencePosts());
            // The observable overload yields the same pairs; ToEnumerable blocks until the
            // observable completes.
            var fromObservable = "abc".ToObservable().FencePosts().Select(f => "" + f.Left + f.Right).ToEnumerable();
            Assert.Equal(new[] { "ab", "bc" }, fromObservable);
        }
    }
}
