/*
 * Tests the graph helpers in RalteRo.Util.Linq on small graphs built as lookups from two-letter
 * edge strings. TopologicOrdered is checked for covering every node and respecting every edge, and
 * for throwing NotDagException on cycles. PreOrder and PostOrder are checked for visiting each
 * reachable node once. DependencyAnalysis is checked for ordering the asked nodes by dependency
 * and giving each its depth.
 */
using System.Linq;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U25_GraphOrderingTests
    {
        /// <summary>
        /// Each edge string names its source by the first character and its target by the rest, so
        /// "ab" is a→b; a node with no outgoing edge is present only as a target and has no group
        /// of its own.
        /// </summary>
        static ILookup<string, string> G(params string[] edges) => edges.ToLookup(e => e.Substring(0, 1), e => e.Substring(1));

        /// <summary>
        /// Walks every edge of the lookup and requires its source to sit earlier in the order than
        /// its target; the message shows the failing edge and the whole order.
        /// </summary>
        static void AssertTopological(ILookup<string, string> g, string[] order)
        {
            foreach (var e in g.SelectMany(x => x.Select(t => new { f = x.Key, t })))
                Assert.True(System.Array.IndexOf(order, e.f) < System.Array.IndexOf(order, e.t), e.f + "->" + e.t + " in " + string.Concat(order));
        }

        [Fact]
        public void U25_TopologicOrdered_PutsEveryNodeBeforeItsTargets()
        {
            var g = G("ab", "ac", "cb", "de", "eb");
            var order = g.TopologicOrdered().ToArray();
            // Sorting the order and comparing it to a..e shows each node appears exactly once,
            // including b, which appears only as a target.
            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, order.OrderBy(x => x));
            AssertTopological(g, order);
        }

        [Fact]
        public void U25_TopologicOrdered_ThrowsNotDagOnACycle()
        {
            // A plain two-node cycle; the exception also names a as the node where the cycle was
            // found.
            var ex = Assert.Throws<NotDagException<string>>(() => G("ab", "ba").TopologicOrdered().ToList());
            Assert.Equal("a", ex.CyclicNode);
            // The cycle a↔b is reached only through s, so cycles deeper than the first step must
            // be found.
            Assert.Throws<NotDagException<string>>(() => G("sa", "ab", "ba").TopologicOrdered().ToList());
            // The cycle x↔y is not connected to a at all, so unconnected components are checked
            // too.
            Assert.Throws<NotDagException<string>>(() => G("ab", "xy", "yx").TopologicOrdered().ToList());
            // With a as the only start node, the cycle b↔c is still reached through a→b and must
            // throw.
            Assert.Throws<NotDagException<string>>(() => G("ab", "bc", "cb").TopologicOrdered(new[] { "a" }).ToList());
            Assert.Empty(G().TopologicOrdered());
        }

        [Fact]
        public void U25_DepthFirstTraversals_VisitEachReachableNodeOnce()
        {
            var g = G("ab", "ac", "bd", "cd");
            // In this diamond d is reachable through both b and c but is listed once, at its first
            // visit through b.
            Assert.Equal(new[] { "a", "b", "c", "d" }, g.PreOrder("a"));
            Assert.Equal(new[] { "d", "b", "c", "a" }, g.PostOrder("a"));
            Assert.Equal(new[] { "c", "d" }, g.PreOrder("c"));
            // Passing a seen list that already holds b skips b, yet d is still reached through c.
            Assert.Equal(new[] { "a", "c", "d" }, g.PreOrder("a", seen: new System.Collections.Generic.List<string> { "b" }));
        }

        [Fact]
        public void U25_DependencyAnalysis_GivesEachSourceItsDepth()
        {
            var g = G("ab", "bc", "ad");
            // Sources are given as c, a, b, but the result follows the chain a→b→c with depths 0,
            // 1, 2; d, though a target of a, is not a source and is absent.
            var r = g.DependencyAnalysis(new[] { "c", "a", "b" }, (n, depth) => n + depth).ToList();
            Assert.Equal(new[] { "a0", "b1", "c2" }, r);
            Assert.Throws<NotDagException<string>>(() => G("ab", "ba").DependencyAnalysis(new[] { "a", "b" }, (n, d) => n).ToList());
        }
    }
}
