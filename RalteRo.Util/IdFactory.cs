namespace RalteRo.Util
{
    /// <summary>
    /// Process-wide in-memory ID factories
    /// </summary>
    public static class IdFactory
    {
        /// <summary>
        /// Id's counting down, starting from -1, shared by all threads.
        /// </summary>
        public static IdRuntimeDown RuntimeDown => IdRuntimeDown.Default;

        /// <summary>
        /// Id's counting up starting from 1, shared by all threads
        /// </summary>
        public static IdRuntimeUp RuntimeUp => IdRuntimeUp.Default;
    }
}
