using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RalteRo.Util.Linq
{
    /// <summary>
    /// Raised when no source is free of incoming edges; carries the lookup and a sample node.
    /// </summary>
    public class NotDagException<TNode> : InvalidOperationException
    {
        public ILookup<TNode, TNode> OutEdges { get; set; }
        public TNode CyclicNode { get; set; }

        public NotDagException(ILookup<TNode, TNode> outEdges, TNode cyclicNode) :
            base($"{cyclicNode} in {outEdges} is cyclic")
        {
            OutEdges = outEdges;
            CyclicNode = cyclicNode;
        }

    }

    /// <summary>
    ///  Contains functions for doing depth first and breadth first traversals
    /// </summary>
    public static class DepthFirstOrdering
    {
        /// <summary>
        /// Lets a lambda receive itself as recurse so the traversals can recurse without a named
        /// method.
        /// </summary>
        private delegate Func<TIn, TOut> FixedPointFunction<TIn, TOut>(Func<TIn, TOut> f);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Func<T, TRes> Fix<T, TRes>(FixedPointFunction<T, TRes> f) =>
        f(x => Fix(f)(x));

        /// <summary>
        /// Returns all unique nodes of DAG starting from nodes, traversed in depth first manner
        /// </summary>
        /// <typeparam name="TSource">type of the nodes</typeparam>
        /// <param name="outEdges">adjacency lookup, based on actual type keys</param>
        /// <param name="root">origin node</param>
        /// <param name="comparer">node comparer</param>
        /// <param name="seen">nodes already encountered (which will be ignored)</param>
        /// <returns>nodes in depth first order</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<TSource> PreOrder<TSource>(this ILookup<TSource, TSource> outEdges,
            TSource root, IEqualityComparer<TSource> comparer = null,
            ICollection<TSource> seen = null)
        {
            return PreOrder(outEdges,new[] {root}, comparer, seen);
        }

        /// <summary>
        /// Returns all unique nodes of DAG starting from nodes, traversed in depth first manner
        /// </summary>
        /// <typeparam name="TSource">type of the nodes</typeparam>
        /// <param name="outEdges">adjacency lookup, based on actual type keys</param>
        /// <param name="roots">origin nodes</param>
        /// <param name="comparer">node comparer</param>
        /// <param name="seen">nodes already encountered (which will be ignored)</param>
        /// <returns>nodes in depth first order</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<TSource> PreOrder<TSource>(this ILookup<TSource, TSource> outEdges,
            IEnumerable<TSource> roots, IEqualityComparer<TSource> comparer = null,
            ICollection<TSource> seen = null)
        {
            // Each level filters and marks a whole frontier at once, so the order is level by
            // level rather than a strict depth first walk.
            FixedPointFunction<IEnumerable<TSource>, IEnumerable<TSource>> f = recurse => nodes =>
            {
                // ToList forces the filter before the marking below; if it ran lazily, seen would
                // hide the nodes being emitted.
                var list = nodes.Where(x=> !seen.Contains(x)).Distinct(comparer).ToList();
                if (!list.Any()) return Enumerable.Empty<TSource>();

                // Marking before recursing keeps shared descendants from being emitted twice and
                // ends recursion on repeated nodes.
                seen.AddAll(list);

                // The current level comes before its descendants; the rest is evaluated lazily as
                // the result is enumerated.
                return list.Concat(recurse(list.SelectMany(x => outEdges[x])));
            };

            if (comparer == null) comparer = EqualityComparer<TSource>.Default;
            // The default seen set is created per call, but seen is captured by f, so enumerating
            // the result twice finds every node already seen and yields nothing.
            if (seen == null) seen = new HashSet<TSource>(comparer);

            return Fix(f)(roots);
        }

        /// <summary>
        /// Returns all unique nodes of DAG starting from nodes descendants, traversed in depth first manner
        /// </summary>
        /// <typeparam name="TSource">type of the nodes</typeparam>
        /// <param name="outEdges">adjacency lookup, based on actual type keys</param>
        /// <param name="root">origin node</param>
        /// <param name="comparer">node comparer</param>
        /// <param name="seen">nodes already encountered (which will be ignored)</param>
        /// <returns>nodes in depth first order</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<TSource> PostOrder<TSource>(this ILookup<TSource, TSource> outEdges,
            TSource root, IEqualityComparer<TSource> comparer = null,
            ICollection<TSource> seen = null)
        {
            return PostOrder(outEdges, new[] { root }, comparer, seen);
        }

        /// <summary>
        /// Returns all unique nodes of DAG starting from nodes descendants, traversed in depth first manner
        /// </summary>
        /// <typeparam name="TSource">type of the nodes</typeparam>
        /// <param name="outEdges">adjacency lookup, based on actual type keys</param>
        /// <param name="roots">origin nodes</param>
        /// <param name="comparer">node comparer</param>
        /// <param name="seen">nodes already encountered (which will be ignored)</param>
        /// <returns>nodes in depth first order</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<TSource> PostOrder<TSource>(this ILookup<TSource, TSource> outEdges,
            IEnumerable<TSource> roots, IEqualityComparer<TSource> comparer = null,
            ICollection<TSource> seen = null)
        {
            FixedPointFunction<IEnumerable<TSource>, IEnumerable<TSource>> f = recurse => nodes =>
            {
                var list = nodes.Where(x => !seen.Contains(x)).Distinct(comparer).ToList();
                if (!list.Any()) return Enumerable.Empty<TSource>();

                seen.AddAll(list);

                // Descendants are emitted before the level that reached them.
                return recurse(list.SelectMany(x => outEdges[x])).Concat(list);
            };

            if (comparer == null) comparer = EqualityComparer<TSource>.Default;
            if (seen == null) seen = new HashSet<TSource>(comparer);

            return Fix(f)(roots);
        }

        /// <summary>
        /// Traverse <see cref="outEdges"/> until reaching one of <see cref="sources"/>
        /// The path is pruned for nodes already visited
        /// </summary>
        public static IEnumerable<TSource> ReduceToFrontier<TSource>(
            this ILookup<TSource, TSource> outEdges, TSource origin, ISet<TSource> sources, IEqualityComparer<TSource> comparer)
        {
            // This seen set uses the comparer argument, so equivalent nodes are pruned too.
            var seen = new HashSet<TSource>(new [] { origin}, comparer);

            // Splits the unseen direct successors of the given nodes into those in sources (true)
            // and the rest (false).
            Func<IEnumerable<TSource>, ILookup<bool, TSource>> selectPendingBySources = origins =>
                origins.SelectMany(node => outEdges[node].Where(x=> !seen.Contains(x)))
                    .Distinct(comparer)
                    .ToLookup(sources.Contains);

            var pending = selectPendingBySources(new[] {origin} /* graph root */);
            while (pending.Any())
            {
                // Reached sources are yielded but not expanded, so a path stops at the first
                // source it meets.
                foreach (var x in pending[true]) yield return x;// take and leave unexplored

                // pending are seen, and recurse only on non-sources
                seen.AddAll(pending.SelectMany(x => x));

                // Only nodes outside sources are expanded further; the loop ends when a level has
                // no new successors.
                pending = selectPendingBySources(pending[false]);
            }
        }

        /// <summary>
        /// Returns results of <see cref="selector"/> applied to all nodes in DAG, starting from <see cref="sources"/>,
        /// such that results are fed in the order that each node in DAG is fed before any of its out edges. This is breadth first search.
        /// </summary>
        /// <typeparam name="TSource">Type of the nodes</typeparam>
        /// <typeparam name="TResult">Type of the selected results</typeparam>
        /// <param name="outEdges">adjacency lookup, based on actual type keys</param>
        /// <param name="sources">the outer-most sources</param>
        /// <param name="selector">(result, depth in DAG) selector</param>
        /// <param name="comparer">node comparer</param>
        /// <returns>result sets, such that all predecessors result at earlier index in return value</returns>
        public static IEnumerable<TResult> DependencyAnalysis<TSource, TResult>(this ILookup<TSource, TSource> outEdges,
            IEnumerable<TSource> sources, Func<TSource, int, TResult> selector, IEqualityComparer<TSource> comparer = null)
        {
            if (comparer == null) comparer = EqualityComparer<TSource>.Default;

            // Duplicate sources collapse under the comparer.
            var inSet = sources.ToHashSet(comparer);

            if (!inSet.Any()) return Enumerable.Empty<TResult>();

            // Maps each source to the nearest sources it reaches without passing through another
            // source.
            var reduced = inSet.ToLookupMany(
                x => x,
                x => outEdges.ReduceToFrontier(x, inSet, comparer),
                comparer);

            var nodes = new HashSet<TSource>(inSet, comparer);
            // Sources that no other source reaches are the starting points; if every source is
            // reached by another one, the sources must form a cycle.
            nodes.ExceptWith(reduced.SelectMany(x => x));

            if (!nodes.Any())
                throw new NotDagException<TSource>(outEdges, inSet.First());

            // Traverses breadth first from the starting points, passing each node's depth to
            // selector.
            return reduced.BreadthFirstFlatten(nodes.AsEnumerable(), selector, comparer);
        }
    }
}
