/*
 * Checks the KMeans extension on doubles, using the mean as centroid and absolute difference as
 * distance.
 */
using System;
using System.Linq;
using RalteRo.Util.Collections.Generic;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U9_KMeansTests
    {
        static double Dist(double a, double b) => Math.Abs(a - b);

        [Fact]
        public void U9_KMeans_SeparatesTwoGroups()
        {
            var r = new[] { 1.0, 2, 3, 10, 11, 12 }.KMeans(2, xs => xs.Average(), Dist, 10);
            Assert.Equal(new[] { 1.0, 2, 3 }, r.Clusters[0].OrderBy(x => x));
            // ClusterIndexes holds input positions, so 10, 11 and 12 appear as 3, 4 and 5.
            Assert.Equal(new[] { 3, 4, 5 }, r.ClusterIndexes[1].OrderBy(x => x));
            Assert.Equal(new[] { 2.0, 11 }, r.Centroids);
        }

        [Fact]
        public void U9_KMeans_RefillsAnEmptyClusterAndRejectsTooManyGroups()
        {
            var r = new[] { 5.0, 5, 5, 5 }.KMeans(2, xs => xs.Average(), Dist, 3);
            // With all points equal, one cluster would stay empty; one point is expected to be
            // moved into it.
            Assert.Single(r.ClusterIndexes[1]);
            Assert.Equal(3, r.ClusterIndexes[0].Count());
            Assert.Throws<ArgumentOutOfRangeException>(() => new[] { 1.0 }.KMeans(2, xs => xs.Average(), Dist, 3));
        }
    }
}
