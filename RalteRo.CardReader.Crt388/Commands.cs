/*
 * Byte codes for commands; Move's parameter picks front or holding position.
 */
namespace RalteRo.CardReader.Crt388
{
    public static class Commands
    {
        public const byte Twinkle = (byte)'I';
        public const byte Move = (byte)'2'; // (2-->Front, 1-->Holding)
        public const byte Read = (byte)'E';
    }
}
