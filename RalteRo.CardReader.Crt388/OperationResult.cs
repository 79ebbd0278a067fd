namespace RalteRo.CardReader.Crt388
{
    public static class OperationResult
    {
        /// <summary>Indicates a positive response.</summary>
        public const byte Positive = (byte)'Y'; // Eject
        /// <summary>Indicates a negative response.</summary>
        public const byte Negative = (byte)'N'; // Eject
        /// <summary>Indicates no card exists.</summary>
        public const byte NoCard = (byte)'E'; // Eject
        /// <summary>Indicates the operation cannot be performed.</summary>
        public const byte Inoperable = (byte)'W'; // Eject
    }
}
