/*
 * Checks the lightning reader. CardReader.Run publishes readings whose first data byte names a
 * side, and CardAnalyzer turns side readings into progress flags and a result.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using RalteRo.LightningReader;
using Xunit;

namespace RalteRo.Tests.LightningReader
{
    public class L1_CardReaderTests
    {
        [Fact]
        public void L1_Run_EmitsReadingsInPairsOfBothSides()
        {
            var reader = new RalteRo.LightningReader.CardReader();
            var readings = new BlockingCollection<byte>();
            // Each reading's first byte goes into a blocking collection, so the test can wait up
            // to five seconds for each one. The subscription ends with the using block.
            using (reader.Readings.Subscribe(d => readings.Add(d.data.First())))
            {
                reader.Run().Wait();
                var sides = Enumerable.Range(0, 4).Select(_ =>
                {
                    Assert.True(readings.TryTake(out var side, TimeSpan.FromSeconds(5)));
                    return side;
                }).ToList();

                // Readings come in pairs that hold both sides in either order, so each pair is
                // sorted before comparing.
                Assert.Equal(new byte[] { 0, 1 }, sides.Take(2).OrderBy(s => s));
                Assert.Equal(new byte[] { 0, 1 }, sides.Skip(2).OrderBy(s => s));
            }
        }
    }

    public class L2_CardAnalyzerTests
    {
        private static CardData Side(byte side) => new CardData { data = new[] { side } };

        [Fact]
        public void L2_Update_TracksSidesThenCountsCards()
        {
            var analyzer = new CardAnalyzer();
            // After one side-1 reading, progress still reports NeedSide1. A second side-1 reading
            // yields card id 987, and two side-0 readings then raise it to 988 with Ampere 5.
            analyzer.Update(Side(1));
            Assert.Equal(AnalysisProgress.NeedSide1, analyzer.Progress);
            analyzer.Update(Side(1));
            Assert.Equal(987, analyzer.Result.CardId);

            analyzer.Update(Side(0));
            analyzer.Update(Side(0));
            Assert.Equal(988, analyzer.Result.CardId);
            Assert.Equal(5f, analyzer.Result.Ampere);

            // Restart sets both side flags again.
            analyzer.Restart();
            Assert.Equal(AnalysisProgress.NeedSide1 | AnalysisProgress.NeedSide2, analyzer.Progress);
        }
    }
}
