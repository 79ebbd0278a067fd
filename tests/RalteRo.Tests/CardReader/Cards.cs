using System.Collections.Generic;
using System.Linq;
using RalteRo.CardReader;
using RalteRo.CardReader.Crt388;

namespace RalteRo.Tests.CardReader
{
    /// <summary>Card data for the card reader tests.</summary>
    public static class Cards
    {
        /// <summary>
        /// Track 2 bits as CardReadInfo reads them: per symbol four data bits, lowest first, then an
        /// odd parity bit (wrong at badParityAt). "&lt;7" separates the numbers.
        /// </summary>
        public static byte[] Track2(string symbols, int badParityAt = -1)
        {
            var bits = symbols.SelectMany((c, n) =>
            {
                var d = Enumerable.Range(0, 4).Select(i => ((c - '0') >> i) & 1).ToList();
                d.Add((1 - d.Sum() % 2) ^ (n == badParityAt ? 1 : 0));
                return d;
            }).ToList();
            return Enumerable.Range(0, (bits.Count + 7) / 8)
                .Select(i => (byte)Enumerable.Range(0, 8).Sum(j => i * 8 + j < bits.Count ? bits[i * 8 + j] << (7 - j) : 0)).ToArray();
        }

        public static byte[] Bytes(int count) => Enumerable.Range(0, count).Select(i => (byte)i).ToArray();

        /// <summary>A read state with track 2 and track-3 content of the given length.</summary>
        public static ReadState State(byte[] track2, int track3Length = 30) => new ReadState
        {
            Readings = new List<ITrackReading>
            {
                new TrackReading(1, null), new TrackReading(2, track2), new TrackReading(3, Bytes(track3Length))
            }
        };

        /// <summary>A read state of card id with high (H) or low (L) cohesion.</summary>
        public static ReadState Card(int id, bool high = true, int track3Length = 30) =>
            State(Track2($"<7{(high ? '=' : '0')}{id:D6}<7"), track3Length);
    }
}
