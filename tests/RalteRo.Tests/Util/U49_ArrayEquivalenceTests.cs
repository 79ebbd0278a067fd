/*
 * Checks the two-dimensional array equivalence assertion, which passes for equal arrays and fails
 * on a differing cell or shape.
 */
using System;
using RalteRo.Util.Test;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U49_ArrayEquivalenceTests
    {
        [Fact]
        public void U49_ShouldAllBeEquivalentTo_PassesEqualAndFailsOnOneCell()
        {
            var a = new[,] { { 1, 2, 3 }, { 4, 5, 6 } };
            a.ShouldAllBeEquivalentTo(new[,] { { 1, 2, 3 }, { 4, 5, 6 } });
            var ex = Assert.ThrowsAny<Exception>(() => a.ShouldAllBeEquivalentTo(new[,] { { 1, 2, 3 }, { 4, 0, 6 } }));
            // The failure message names the differing cell as row, then column.
            Assert.Contains("Value[1, 1] should be equivalent", ex.Message);
            // The same six values in a 3×2 shape still fail.
            Assert.ThrowsAny<Exception>(() => a.ShouldAllBeEquivalentTo(new[,] { { 1, 2 }, { 3, 4 }, { 5, 6 } }));
        }
    }
}
