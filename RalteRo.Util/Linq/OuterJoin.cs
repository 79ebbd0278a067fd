using System;
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.Util.Linq
{
    public static class OuterJoin
    {
        /// <summary>
        /// Joins left and right, performing a left outer join: all elements of left are returned
        /// exactly once, with their corresponding matching elements from right. If nothing in right matches
        /// left, (null) is returned from right.
        /// </summary>
        public static IEnumerable<TResult> LeftOuterJoin<TSourceLeft, TSourceRight, TKey, TResult>(
            this IEnumerable<TSourceLeft> lefts,
            IEnumerable<TSourceRight> rights,
            Func<TSourceLeft, TKey> leftKeySelector,
            Func<TSourceRight, TKey> rightKeySelector, Func<TSourceLeft, TSourceRight, TResult> resultSelector)
        {
            // A left with several matching rights yields one result per match; with none,
            // DefaultIfEmpty supplies default(TSourceRight).
            return lefts
                .GroupJoin(
                    rights,
                    left => leftKeySelector(left),
                    right => rightKeySelector(right),
                    (left, rightsForLeft) => new { left, rightsForLeft })
                .SelectMany(
                    a => a.rightsForLeft.DefaultIfEmpty(),
                    (a, right) => resultSelector(a.left, right)
                );
        }

        /// <summary>
        /// Joins left and right, performing a right outer join: all elements of right are returned
        /// exactly once, with their corresponding matching elements from right. If nothing in left matches
        /// right, (null) is returned from left
        /// </summary>
        public static IEnumerable<TResult> RightOuterJoin<TSourceLeft, TSourceRight, TKey, TResult>(
            this IEnumerable<TSourceLeft> lefts,
            IEnumerable<TSourceRight> rights,
            Func<TSourceLeft, TKey> leftKeySelector,
            Func<TSourceRight, TKey> rightKeySelector,
            Func<TSourceLeft, TSourceRight, TResult> resultSelector)
        {
            // Swap right/left
            return LeftOuterJoin<TSourceRight, TSourceLeft, TKey, TResult>(
                rights,
                lefts,
                rightKeySelector,
                leftKeySelector,
                (right, left) => resultSelector(left, right)
            );
        }

        /// <summary>
        /// Joins left and right, performing a full outer join: all elements from both left and right are returned
        /// exactly once. If no match is found, (null) is returned in the place of its match
        /// </summary>
        public static IEnumerable<TResult> FullOuterJoin<TSource1, TSource2, TKey, TResult>(
            this IEnumerable<TSource1> source1, IEnumerable<TSource2> source2,
            Func<TSource1, TKey> key1Selector, Func<TSource2, TKey> key2Selector,
            Func<TSource1, TSource2, TResult> resultSelector)
        {
            // The second pass keeps only rights whose key no left matches; the first pass already
            // emitted every matched pair.
            return LeftOuterJoin(
                source1,
                source2,
                key1Selector,
                key2Selector,
                resultSelector
                )
                .Concat( // each source2 that does not have a sourc1
                    source2.GroupJoin(source1, key2Selector, key1Selector, (right, lefts) => (lefts, right))
                        .Where(item => !item.lefts.Any())
                        .Select(item => resultSelector(default, item.right))
                );
        }
    }
}
