/*
 * One track's number together with the raw payload bytes read from it.
 */
using System.Collections.Generic;

namespace RalteRo.CardReader
{
    public interface ITrackReading
    {
        int Track { get; }
        IList<byte> Payload { get; }
    }
}
