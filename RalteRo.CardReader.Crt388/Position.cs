/*
 * Position bytes: P1 and P2 for eject direction, Front and Holding for card location.
 */
namespace RalteRo.CardReader.Crt388
{
    public static class Position
    {
        /// <summary>Eject to inside</summary>
        public const byte P1 = (byte)'.';
        /// <summary>Eject to outside</summary>
        public const byte P2 = (byte)'/';

        public const byte Front = (byte)'0';
        public const byte Holding = (byte)'1';
    }
}
