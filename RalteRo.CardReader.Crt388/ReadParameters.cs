/*
 * Parameter bytes choosing ASCII or binary output for a read.
 */
namespace RalteRo.CardReader.Crt388
{
    public static class ReadParameters
    {
        public const byte Ascii = (byte)'0';
        public const byte Binary = (byte)'1';
    }
}
