/*
 * Splits a read reply into per-track results: ParseReplyInner calls ParseTrackBlock once per track
 * and drops the consumed bytes so the next block starts at the front. A block starts at an 0x1F
 * separator and holds a status byte, then either data up to the next separator or one more byte.
 * ParitySelect separately splits each byte into its low seven bits and an odd-parity flag.
 */
using RalteRo.CardReader;
using RalteRo.Util;
using RalteRo.Util.Collections.Generic;
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.CardReader.Crt388
{
    public static class ReplyParserCrt388
    {
        private class TrackReading : ITrackReading
        {
            protected IList<byte> _payload;

            public TrackReading(int track, byte statusByte, IList<byte> payload)
            {
                Track = track;
                StatusByte = statusByte;
                _payload = payload;
            }

            public IList<byte> Payload
            {
                get
                {
                    // Payload is withheld unless the status is 'Y', so every failed or missing
                    // track reports null.
                    if (StatusByte != Crt388CardReader._MagReadStatusOk)
                    {
                        return null;
                    }

                    return _payload;
                }
            }

            public byte StatusByte { get; set; }

            public int Track { get; protected set; }
        }

        public static IEnumerable<ITrackReading> ParseReplyInner(TrackMode mode, TrackSelection tracks, IList<byte> buffer)
        {
            // Always yields three readings, for tracks 1 to 3, whatever the selection; parsing is
            // lazy and runs as the caller enumerates.
            foreach (int track in Enumerable.Range(1, 3))
            {
                int used = ParseTrackBlock(out TrackReading trackReading, mode, track, buffer);
                yield return trackReading;
                buffer = buffer.Range(offset: used, count: buffer.Count() - used); // Remove first used buffer
            }
        }

        private static int ParseTrackBlock(out TrackReading trackReading, TrackMode mode, int track, IList<byte> buffer)
        {
            if (buffer == null)
            {
                throw new System.ArgumentNullException("buffer");
            }

            int bi = 0;
            int l = buffer.Count;
            int st0 = 0xFF;
            IList<byte> outbuf = null;
            // Reads a byte and, if it is not the 0x1F separator, skips the next one too, stepping
            // in pairs; bi ends just past the separator.
            while (bi < l && buffer[bi++] != 0x1F)
            {
                ++bi; // Skip LRC
            }

            // Needs the status byte plus one more; otherwise the reading keeps status 0xFF and no
            // payload.
            if (bi <= l - 2)
            {
                // Read ST0
                st0 = buffer[bi++];

                switch (st0)
                {
                    case Crt388CardReader._MagReadStatusOk:
                        {
                            int start = bi;
                            // The closing separator is left in place so it opens the next track's
                            // block; example: 1F 'Y' 'A' 'B' 1F gives data 'A' 'B' and returns 4.
                            for (; bi < l && buffer[bi] != 0x1F; ++bi)
                            {
                            }
                            int end = bi;
                            IList<byte> data = buffer.Range(offset: start, count: end - start);
                            if (mode == TrackMode.Binary)
                            {
                                outbuf = data.BytesFromAsciiNibbles().ToList();
                            }
                            else if (mode == TrackMode.Ascii)
                            {
                                outbuf = data.Select(x => x.ParseAsciiBcd()).ToList();
                            }

                            break;
                        }
                    case Crt388CardReader._MagReadStatusWrongInformation:
                    case Crt388CardReader._MagReadStatusCannotRead:
                    case 0xE1:
                    case 0xE2:
                    case 0xE3:
                    case 0xE4:
                    case 0xE5:
                        {
                            // Read LRC
                            byte lrc = buffer[bi++];
                            break;
                        }
                }
            }

            trackReading = new TrackReading(track, (byte) st0, outbuf);

            return bi;
        }

        /// <summary>
        /// Folds the high nibble into the low one, then looks it up in a 16-bit mask of nibbles
        /// with an odd bit count; e.g. 0x31 becomes 0x32, bit 2 is set, so true.
        /// </summary>
        static bool Parity(byte b)
        {
            b ^= (byte)(b >> 4);
            return ((((1 << 1) | (1 << 2) | (1 << 4) | (1 << 7) | (1 << 8) | (1 << 11) | (1 << 13) | (1 << 14)) >> (b & 0x0F)) & 1) == 1;
        }

        public static IEnumerable<T> ParitySelect<T>(this IEnumerable<byte> source, System.Func<byte, bool, T> selector)
        {
            return source.
                Select(b => new { b, parity = Parity(b) }).
                Select(a => selector((byte)(a.b & 0x7F), a.parity));
        }
    }
}
