using System;
using System.Linq;
using RalteRo.Util;
using RalteRo.Util.Linq;

namespace RalteRo.Examples.Util
{
    /// <summary>
    /// Calls a few Util jobs on input it makes and prints the results.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Intervals: parse "15m", round a time to it and count its steps in an hour.
            var quarter = Interval.FromString("15m");
            var t = new DateTime(2024, 5, 17, 10, 38, 12, DateTimeKind.Utc);
            Console.WriteLine($"interval {quarter} = {quarter.AsTimeSpan()}");
            Console.WriteLine($"  floor {t:HH:mm:ss} -> {quarter.Floor(t):HH:mm:ss}, ceil -> {quarter.Ceil(t):HH:mm:ss}");
            Console.WriteLine($"  steps in one hour: {quarter.IndexCount(TimeSpan.FromHours(1))}");

            // Topological ordering: build steps, each pointing at the steps that follow it.
            var edges = new[]
            {
                ("fetch", "compile"), ("compile", "test"), ("compile", "package"), ("test", "release"), ("package", "release"),
            }.ToLookup(e => e.Item1, e => e.Item2);
            Console.WriteLine("topological order: " + string.Join(" -> ", edges.TopologicOrdered()));

            // TwoPowBins: a histogram with power-of-two bin widths.
            var random = new Random(7);
            var samples = Enumerable.Range(0, 1000).Select(_ => random.NextDouble() * 10 + random.NextDouble() * 10).ToList();
            Console.WriteLine("histogram of 1000 sums of two uniform [0,10) values:");
            foreach (var bin in samples.TwoPowBins(binCount: 10).Interpret())
                Console.WriteLine($"  [{bin.BinMin,6:0.##}, {bin.BinMax,6:0.##}) {new string('#', (int)(bin.Count / 5))} {bin.Count}");
        }
    }
}
