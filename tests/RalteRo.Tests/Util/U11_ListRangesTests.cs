/*
 * Checks list views built by Range, IndexRange and Step, which read from and write through to the
 * parent list.
 */
using RalteRo.Util.Collections.Generic;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U11_ListRangesTests
    {
        [Fact]
        public void U11_Range_ViewsEveryStepFromOffsetAndWritesThrough()
        {
            var parent = new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            // Count -1 puts no limit on the view. Taking every third element from index 1 gives 1,
            // 4, 7; the next index, 10, is past the end.
            var range = parent.Range(offset: 1, count: -1, step: 3);

            Assert.Equal(new[] { 1, 4, 7 }, range);
            Assert.Equal(2, range.IndexOf(7));
            // View index 1 is parent index 4.
            range[1] = 40;
            Assert.Equal(40, parent[4]);
        }

        [Fact]
        public void U11_CountLimitBoundsTheViewAndIndexerRejectsPastIt()
        {
            // IndexRange(1, 4) covers indexes 1 to 3, because the end index is excluded. Reading
            // past it throws, and Add is not supported.
            var range = new[] { 0, 1, 2, 3, 4, 5 }.IndexRange(1, 4);

            Assert.Equal(new[] { 1, 2, 3 }, range);
            Assert.Throws<System.ArgumentOutOfRangeException>(() => range[3]);
            Assert.Throws<System.NotImplementedException>(() => range.Add(9));

            var ten = new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            // Range takes a count, here three elements. IndexRange takes an end index, so 2, 5, 8
            // stop before 10.
            Assert.Equal(new[] { 0, 3, 6 }, ten.Range(0, 3, 3));
            Assert.Equal(new[] { 2, 5, 8 }, ten.IndexRange(2, 10, 3));
        }

        [Fact]
        public void U11_StepOfOneIsTheListItselfAndStepBelowOneIsRefused()
        {
            var list = new[] { 1, 2 };
            // A step of 1 returns the list itself, and a step of 0 throws ArgumentException.
            Assert.Same(list, list.Step(1));
            Assert.Throws<System.ArgumentException>(() => list.Step(0));
        }
    }
}
