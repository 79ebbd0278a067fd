/*
 * Carries one reading's raw bytes. Its first byte names the card side that was read.
 */
using System.Collections.Generic;

namespace RalteRo.LightningReader
{
    public class CardData
    {
        public IEnumerable<byte> data;
    }
}
