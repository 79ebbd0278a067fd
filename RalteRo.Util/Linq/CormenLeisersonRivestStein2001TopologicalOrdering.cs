using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RalteRo.Util.Linq {
    /// <summary>
    /// Provides functionality for topological ordering of directed acyclic graphs (DAGs)
    /// using a recursive depth-first search algorithm. This class supports efficient 
    /// traversal with optional custom equality comparison for graph node identification.
    /// </summary>
    public static class CormenLeisersonRivestStein2001TopologicalOrdering {
        /// <summary>
        /// Performs topological ordering on a directed acyclic graph using a recursive depth-first search algorithm.
        /// </summary>
        /// <typeparam name="TNode">The type of the nodes within the graph.</typeparam>
        /// <param name="outEdges">A lookup table representing the outbound edges of each node in the graph.</param>
        /// <param name="startFrom">An optional collection of starting nodes for the traversal. If not provided, the algorithm will choose nodes from the graph that should come first.</param>
        /// <param name="comparer">An optional equality comparer for comparing nodes. If not provided, the default equality comparer for the node type is used.</param>
        /// <returns>An enumerable collection of nodes in an order that respects their dependencies.</returns>
        /// <exception cref="NotDagException{TNode}"> Thrown when a cycle is detected during the traversal indicating the graph is not a directed acyclic graph.</exception >
        public static IEnumerable<TNode> TopologicOrdered<TNode>(
            this ILookup<TNode, TNode> outEdges,
            IEnumerable<TNode> startFrom = null,
            IEqualityComparer<TNode> comparer = null) {
            // Both mark sets and the start-node set use this comparer, so node identity is the
            // same everywhere.
            comparer ??= EqualityComparer<TNode>.Default;

            var marked = new HashSet<TNode>(comparer);
            var tempMarked = new HashSet<TNode>(comparer);

            if (startFrom == null) {
                // With no edges, no node can be discovered, so the result is empty.
                if (!outEdges.Any())
                    return Enumerable.Empty<TNode>();

                // The candidate start nodes are the keys with outgoing edges minus every edge
                // target. A node that only ever appears as a target is reached through its
                // sources.
                var allNodes = outEdges.ToHashSet(x => x.Key, comparer);
                allNodes.ExceptWith(outEdges.SelectMany(x => x));
                // Every key is some edge's target, so no node is free of incoming edges and a
                // cycle must exist. The first key is reported only as a representative.
                if (!allNodes.Any()) {
                    throw new NotDagException<TNode>(outEdges, outEdges.First().Key);
                }

                // All nodes that are not targets of edges are the starting point for topological
                // ordering; every other key follows, so a cycle no such node reaches is still visited.
                startFrom = allNodes.Concat(outEdges.Select(x => x.Key));
            }

            // Only the outer SelectMany is deferred, so traversal and cycle checks run as the
            // result is enumerated, and the same marked set carries over between start nodes. A
            // start node already emitted inside an earlier start node's subtree is skipped, so
            // each node appears at most once.
            // Visit gives finishing order; reversed, every node comes before its targets.
            return startFrom.SelectMany(n => marked.Contains(n) ? Enumerable.Empty<TNode>() : Visit(n, outEdges, marked, tempMarked)).Reverse();
        }

        /// <summary>
        /// Recursively visits nodes during the graph traversal to compute their topological order
        /// in a directed acyclic graph (DAG). This method ensures cycle detection and manages
        /// visited states through temporary and permanent marks.
        /// </summary>
        /// <typeparam name="TNode">The type representing the nodes in the graph.</typeparam>
        /// <param name="n">The current node being visited in the traversal.</param>
        /// <param name="outEdges">A lookup collection mapping each node to its outgoing edges, defining the graph's edges.</param>
        /// <param name="marked">A set used to track nodes that have been fully visited during the traversal.</param>
        /// <param name="tempMarked">A set used to temporarily mark nodes during the traversal of a sub-tree to detect cycles.</param>
        /// <returns>An enumerable sequence of nodes in topological order starting from the current node.</returns>
        /// <exception cref="NotDagException{TNode}">Thrown when a cycle is detected in the graph, indicating that the graph is not a directed acyclic graph (DAG).</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static IEnumerable<TNode> Visit<TNode>(TNode n, ILookup<TNode, TNode> outEdges, ISet<TNode> marked,
            ISet<TNode> tempMarked) {
            // A node that is temp-marked is on the current DFS path, so reaching it again means a
            // cycle through n.
            if (tempMarked.Contains(n))
                throw new NotDagException<TNode>(outEdges, n);
            if (marked.Contains(n))
                return Enumerable.Empty<TNode>();

            tempMarked.Add(n);

            // ToList forces the whole subtree to be visited while n is still temp-marked, so a
            // back edge to n is seen and throws. A lazy sequence would visit children only after n
            // had been unmarked.
            var children = outEdges[n].SelectMany(m => Visit(m, outEdges, marked, tempMarked)).ToList();

            marked.Add(n);
            tempMarked.Remove(n);
            // The node follows its descendants (finishing order). For a→b, a→c, c→b: visiting b
            // yields [b], then c yields [c], so the result is [b, c, a].
            return children.Postfix(n);
        }
    }
}
