/*
 * Tests ToTreeDictionary, ToTreeDictionaryFromSorted and ToIntervalHeap. The dictionaries keep
 * keys in sorted order, and the heap removes the smallest or largest item from either end.
 */
using System;
using System.Linq;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U39_TreeDictionaryAndIntervalHeapTests
    {
        [Fact]
        public void U39_ToTreeDictionary_OrdersByKey()
        {
            var tree = new[] { "pear", "fig", "banana" }.ToTreeDictionary(w => w.Length, w => w);

            // Keys are the word lengths 3, 4 and 6, so enumeration gives the values in that order.
            Assert.Equal(new[] { "fig", "pear", "banana" }, tree.Select(p => p.Value));
            Assert.Equal("pear", tree[4]);
        }

        [Fact]
        public void U39_ToTreeDictionaryFromSorted_RefusesUnsortedInput()
        {
            var sorted = new[] { 1, 2, 5 }.ToTreeDictionaryFromSorted(x => x, x => x * 2);
            Assert.Equal(3, sorted.Count);
            // The from-sorted variant refuses keys that come out of order.
            Assert.Throws<ArgumentException>(() => new[] { 2, 1 }.ToTreeDictionaryFromSorted(x => x, x => x));
        }

        [Fact]
        public void U39_ToIntervalHeap_GivesMinimumAndMaximumFromBothEnds()
        {
            var heap = new[] { 5, 9, 1, 7, 3, 8, 2 }.ToIntervalHeap();

            Assert.Equal(1, heap.FindMin());
            Assert.Equal(9, heap.FindMax());
            Assert.Equal(new[] { 1, 2, 3 }, new[] { heap.DeleteMin(), heap.DeleteMin(), heap.DeleteMin() });
            // After three minima, the remaining four items come out largest first until the heap
            // is empty.
            Assert.Equal(new[] { 9, 8, 7, 5 }, new[] { heap.DeleteMax(), heap.DeleteMax(), heap.DeleteMax(), heap.DeleteMax() });
            Assert.True(heap.IsEmpty);
            Assert.Null(((int[])null).ToIntervalHeap());
        }
    }
}
