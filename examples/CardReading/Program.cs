// Example: reads one card inserted into the CRT-388 device stand-in (stubs/Crt388Device) with
// CardReaderDriver and Crt388CardReader, and prints the analysis result.
// Start: mono examples/CardReading/bin/Debug/net48/CardReading.exe
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalteRo.CardReader;
using RalteRo.CardReader.Crt388;

namespace CardReading
{
    /// <summary>The caller's part of the analysis: its own lightning estimate.</summary>
    class Analysis : AbstractCardAnalysis
    {
        public Analysis(IList<Reading> readings = null) : base(readings: readings) { }

        public override ICardAnalysis SnapshotReadStates() => new Analysis(Readings.ToList()) { CardId = CardId };

        // A plain estimate for the example: the mean length of the high-cohesion track-3 readings.
        protected override LightningEstimate EstimateLightning(IEnumerable<Reading> readings)
        {
            var groups = ResultsByHighCohesion();
            var high = groups[true].Select(r => (double)r.Count).ToList();
            return new LightningEstimate
            {
                Estimate = high.DefaultIfEmpty().Average() * CardOffset,
                Quality = high.Count,
                CardLength = MaxByteCount,
                HiCoLengths = high,
                LoCoLength = groups[false].Select(r => (double)r.Count).ToList()
            };
        }
    }

    static class Program
    {
        /// <summary>Track 2 bits as CardReadInfo reads them: four data bits, lowest first, then an odd parity bit.</summary>
        static byte[] Track2(string symbols)
        {
            var bits = symbols.SelectMany(c =>
            {
                var d = Enumerable.Range(0, 4).Select(i => ((c - '0') >> i) & 1).ToList();
                d.Add(1 - d.Sum() % 2);
                return d;
            }).ToList();
            return Enumerable.Range(0, (bits.Count + 7) / 8)
                .Select(i => (byte)Enumerable.Range(0, 8).Sum(j => i * 8 + j < bits.Count ? bits[i * 8 + j] << (7 - j) : 0)).ToArray();
        }

        static int Main()
        {
            var device = new Crt388Device.Crt388Device();
            // Card 123456, high cohesion ('=' before the number), 120 bytes on track 3.
            device.Insert(null, Track2("<7=123456<7=123456<7"), Enumerable.Range(0, 120).Select(i => (byte)i).ToArray());

            var driver = new CardReaderDriver(new Analysis()) { DelayBetweenReadings = TimeSpan.FromMilliseconds(200) };
            IAnalysisResult result = null;
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
            {
                driver.AnalysisUpdated += (s, e) => { result = e.Result; cts.Cancel(); };
                driver.AnalysisException += (s, e) => Console.Error.WriteLine("reader: " + e.Exception.Message);
                try
                {
                    driver.DriveReadings(async () =>
                    {
                        var reader = new Crt388CardReader(device, TimeSpan.FromSeconds(1));
                        await reader.Initialize(cts.Token).ConfigureAwait(false);
                        return (ICardReader)reader;
                    }, null, cts.Token).Wait();
                }
                catch (AggregateException e) when (e.InnerException is OperationCanceledException)
                {
                }
            }

            if (result == null)
            {
                Console.WriteLine("No card read");
                return 1;
            }
            Console.WriteLine($"Card {result.CardId}: estimate {result.Ampere}, quality {result.Quality}, high-cohesion complete {result.HighCoComplete:P0}");
            return 0;
        }
    }
}
