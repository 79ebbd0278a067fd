/*
 * Result of one track read; the indexer returns a track's reading by its number.
 */
using System.Collections.Generic;

namespace RalteRo.CardReader
{
    public interface IReadState
    {
        bool Success { get; }

        IEnumerable<ITrackReading> Readings { get; }
        ITrackReading this[int track] { get; }
    }
}
