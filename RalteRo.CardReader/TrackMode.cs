/*
 * Track read modes as byte codes; ToByte maps Default to Binary, so it yields 0x31 rather than 0.
 */
namespace RalteRo.CardReader
{
    public enum TrackMode
    {
        Default = 0,
        Ascii = 0x30,
        Binary = 0x31
    }

    public static class TrackModeExtensions
    {
        public static byte ToByte(this TrackMode mode)
        {
            return (byte)(mode == TrackMode.Default ? TrackMode.Binary : mode);
        }
    }
}
