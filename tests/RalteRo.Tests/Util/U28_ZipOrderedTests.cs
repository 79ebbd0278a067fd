/*
 * Tests ZipOrdered, which walks ordered sequences side by side and at each step advances only the
 * sources holding the smallest current value. Exhausted sources either end the zip or, with
 * defaultTo, are filled in.
 */
using System.Linq;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U28_ZipOrderedTests
    {
        [Fact]
        public void U28_ZipOrdered_AdvancesOnlyTheSmallestSources()
        {
            var sources = new[] { new[] { 1, 3, 5 }, new[] { 1, 2, 5 } };

            var zipped = sources.ZipOrdered(xs => string.Join(",", xs)).ToList();

            // Trace: 1,1 are equal so both advance to 3,2; 2 is smallest so only the second
            // advances, giving 3,5; then 3 advances to give 5,5; both then run out.
            Assert.Equal(new[] { "1,1", "3,2", "3,5", "5,5" }, zipped);
        }

        [Fact]
        public void U28_ZipOrdered_FillsExhaustedSourcesWithDefaultTo()
        {
            var sources = new[] { new[] { 1 }, new[] { 1, 2 } };

            // defaultTo is called with the source index, so the exhausted first source (index 0)
            // is filled with -0, shown as 0 beside 2.
            var zipped = sources.ZipOrdered(xs => string.Join(",", xs), defaultTo: (it, i) => -i).ToList();

            Assert.Equal(new[] { "1,1", "0,2" }, zipped);
        }

        [Fact]
        public void U28_ZipOrdered_EndsWithTheShortestSourceWithoutDefaultTo()
        {
            var sources = new[] { new[] { 1, 2, 3 }, new[] { 1, 2 } };

            // Without defaultTo, the zip stops once the second source runs out after 2 2, so 3
            // from the first source is never paired.
            Assert.Equal(new[] { "1 1", "2 2" }, sources.ZipOrdered(xs => string.Join(" ", xs)).ToList());
        }

        [Fact]
        public void U28_ZipOrdered_OfTwoSequencesEndsWithTheShorter()
        {
            // Trace: 1,2 gives 12; 1 is smaller so a advances to 2,2 giving 22; both advance to
            // 4,3 giving 43; b then advances past its end and the zip stops.
            var zipped = new[] { 1, 2, 4 }.ZipOrdered(new[] { 2, 3 }, (a, b) => a * 10 + b, (a, b) => a.CompareTo(b)).ToList();

            Assert.Equal(new[] { 12, 22, 43 }, zipped);
        }
    }
}
