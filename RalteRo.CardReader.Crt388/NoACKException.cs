/*
 * IO exception whose message is always the fixed text "Expected ACK".
 */
using System.IO;

namespace RalteRo.CardReader.Crt388
{
    public class NoACKException : IOException
    {
        public NoACKException() : base("Expected ACK")
        {
        }
    }
}
