/*
 * Holds per-track readings, looked up by track number or null.
 */
using RalteRo.CardReader;
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.CardReader.Crt388
{
    public class ReadState : IReadState
    {
        public IEnumerable<ITrackReading> Readings;

		public ITrackReading this[int track] => Readings.FirstOrDefault(x => x.Track == track);

        IEnumerable<ITrackReading> IReadState.Readings => Readings;

        /// <summary>
        /// Succeeds when any payload has more than one byte; a single byte is not enough.
        /// </summary>
        public bool Success => Readings != null && Readings.Any(x => x.Payload != null && x.Payload.Count() > 1);
    }
}
