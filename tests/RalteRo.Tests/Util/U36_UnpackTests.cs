/*
 * Tests UnList, which unpacks a sequence of exactly two or three items into out variables.
 */
using System;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U36_UnpackTests
    {
        [Fact]
        public void U36_UnList_UnpacksTwoOrThreeItems()
        {
            new[] { 1, 2 }.UnList(out int a, out int b);
            new[] { 3, 4, 5 }.UnList(out int c, out int d, out int e);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, new[] { a, b, c, d, e });
            // ignoreRest lets the sequence hold more items than outputs; a and b get 1 and 2, and
            // 3 is dropped.
            new[] { 1, 2, 3 }.UnList(out a, out b, ignoreRest: true);
            Assert.Equal(2, b);
        }

        [Fact]
        public void U36_UnList_WrongCountsThrow()
        {
            // Too few items throw IndexOutOfRangeException, while too many without ignoreRest
            // throw ArgumentException.
            Assert.Throws<IndexOutOfRangeException>(() => new[] { 1 }.UnList(out int a, out int b));
            Assert.Throws<ArgumentException>(() => new[] { 1, 2, 3 }.UnList(out int a, out int b));
            Assert.Throws<IndexOutOfRangeException>(() => new[] { 1, 2 }.UnList(out int a, out int b, out int c));
            Assert.Throws<ArgumentException>(() => new[] { 1, 2, 3, 4 }.UnList(out int a, out int b, out int c));
        }
    }
}
