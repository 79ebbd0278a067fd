/*
 * Partitions a sequence into k clusters using caller-supplied centroid and distance functions.
 * Items start round-robin. Each pass recomputes the centroids, moves items to their nearest
 * centroid and refills empty clusters, and the loop stops when a pass moves nothing or
 * maxIterations runs out. The groups list and the cluster sets hold the same assignment from both
 * sides and are updated together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalteRo.Util.Linq;

namespace RalteRo.Util.Collections.Generic
{
    public static class KMeansClustering
    {
        public class KMeansClusters<T>
        {
            public int K;
            public ILookup<int, T> Clusters;
            public ILookup<int, int> ClusterIndexes;
            public IList<T> Centroids;
        }

        public static KMeansClusters<T> KMeans<T>(this IEnumerable<T> source, int k,
            Func<IEnumerable<T>, T> centroid, Func<T, T, double> distance, int maxIterations)
        {
            // The source is enumerated twice, once by Count and once by ToList.
            int numInstances = source.Count();

            if (k > numInstances)
                throw new ArgumentOutOfRangeException("Number of groups must not exceed number of elements.");

            var data = source.ToList();
            // For 5 items and k = 2, the starting groups are 0, 1, 0, 1, 0.
            var groups = Enumerable.Range(0, numInstances).Select(i => i % k).ToList();
            var clusters = Enumerable.Range(0, k).Select(_ => new HashSet<int>()).ToList();

            for (int i = 0; i < numInstances; i++)
                clusters[groups[i]].Add(i);

            var centroids = new T[k];

            bool changed = true;

            while (maxIterations-- > 0 & changed)
            {
                for (int i = 0; i < k; i++)
                    centroids[i] = centroid(clusters[i].Select(ii => data[ii]));

                changed = false;

                for (int i = 0; i < numInstances; i++)
                {
                    double minDist = double.PositiveInfinity, dist = 0;
                    int minIdx = 0;

                    for (int j = 0; j < k; j++)
                        if ((dist = distance(data[i], centroids[j])) < minDist)
                        {
                            minDist = dist;
                            minIdx = j;
                        }

                    if (groups[i] != minIdx)
                    {
                        changed = true;
                        clusters[groups[i]].Remove(i);
                        groups[i] = minIdx;
                        clusters[groups[i]].Add(i);
                    }
                }

                int t = 0;

                for (int i = 0; i < k; i++)
                    if (!clusters[i].Any())
                    {
                        // An empty cluster takes the first element the set yields from the next
                        // cluster that has at least two members, so the donor cluster is never
                        // left empty.
                        while (t < k && clusters[t].Count < 2)
                            t++;

                        int last = clusters[t].First();

                        clusters[t].Remove(last);
                        clusters[i].Add(last);
                        groups[last] = i;
                    }
            }

            return new KMeansClusters<T>
            {
                K = k,
                Clusters = clusters.Select((c, i) => new { c, i }).ToLookupMany(ic => ic.i, ic => ic.c.Select(ii => data[ii])),
                ClusterIndexes = clusters.Select((c, i) => new { c, i }).ToLookupMany(ic => ic.i, ic => ic.c),
                Centroids = centroids
            };
        }
    }
}
