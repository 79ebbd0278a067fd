/*
 * Plain mutable track result: a track number and its payload, both settable after construction.
 */
using RalteRo.CardReader;
using System.Collections.Generic;

namespace RalteRo.CardReader.Crt388
{
    public class TrackReading : ITrackReading
    {
        public TrackReading(int track, IList<byte> payload)
        {
            Track = track;
            Payload = payload;
        }

        public int Track { get; set; }
        public IList<byte> Payload { get; set; }
    }
}
