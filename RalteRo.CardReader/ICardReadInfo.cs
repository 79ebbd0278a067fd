/*
 * Parsed view of one reading: card id, cohesion flag, measure bytes, and the raw state.
 */
using System.Collections.Generic;

namespace RalteRo.CardReader
{
    public interface ICardReadInfo
    {
        int? CardId { get; }
        bool? HighCohesion { get; }

        IEnumerable<byte> Measure { get; }
        IReadState RawReadState { get; }
    }
}
