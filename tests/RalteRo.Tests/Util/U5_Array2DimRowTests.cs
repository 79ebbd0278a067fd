/*
 * Checks Row, which gives a live, fixed-size list view of one row of a two-dimensional array, and
 * Rows, whose elements are such views.
 */
using System;
using RalteRo.Util.Collections.Generic;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U5_Array2DimRowTests
    {
        [Fact]
        public void U5_Row_ReadsWritesAndCopiesOneRowOfTheArray()
        {
            var a = new int[3, 4];
            for (int r = 0; r < 3; r++) for (int c = 0; c < 4; c++) a[r, c] = r * 10 + c;
            var row = a.Row(2);
            Assert.Equal(new[] { 20, 21, 22, 23 }, row);
            // Writes through the view change the array itself.
            row[1] = 99;
            Assert.Equal(99, a[2, 1]);
            var dst = new int[5];
            // Copying starts at destination index 1, leaving index 0 untouched.
            row.CopyTo(dst, 1);
            Assert.Equal(new[] { 0, 20, 99, 22, 23 }, dst);
            // IndexOf returns the column index, and a missing value gives a negative result.
            Assert.Equal(2, row.IndexOf(22));
            Assert.True(row.IndexOf(5) < 0);
            Assert.Contains(23, row);
            Assert.Equal(new[] { 10, 11, 12, 13 }, a.Rows()[1]);
        }

        [Fact]
        public void U5_Row_OutsideRangeThrowsAndSizeChangesAreRefused()
        {
            var a = new int[2, 3];
            // Row indices outside 0 to 1 throw InvalidOperationException, not an index exception.
            Assert.Throws<InvalidOperationException>(() => a.Row(2));
            Assert.Throws<InvalidOperationException>(() => a.Row(-1));
            // The view has the row's fixed length, so Add is refused.
            Assert.Throws<NotSupportedException>(() => a.Row(0).Add(1));
            // A null array yields a null view.
            Assert.Null(((int[,])null).Row(0));
        }
    }
}
