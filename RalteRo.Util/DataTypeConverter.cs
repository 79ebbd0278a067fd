using System.Runtime.InteropServices;

namespace RalteRo.Util
{
    /// <summary>
    ///     Conversion between simple data structures.
    /// </summary>
    /// <remarks>
    ///     In the future, we might need a generalized conversion framework, but for
    ///     now the ability to define these casual static methods for optimized conversion
    ///     is sufficient.
    /// </remarks>
    /// <seealso cref="https://stackoverflow.com/a/3090576/94819" />
    public static class DataTypeConverter
    {
        /// <summary>
        ///     Float to Uint32 via bit union referencing.
        /// </summary>
        /// <remarks>
        ///     <see cref="FloatAndUIntUnion" />.
        /// </remarks>
        public static uint ToUintBits(this float s)
        {
            // Reinterprets the IEEE 754 bits without conversion; for example 1.0f gives
            // 0x3F800000.
            return new FloatAndUIntUnion(s).UIntBits;
        }

        /// <summary>
        ///     Uint32 to float via bit union referencing.
        /// </summary>
        /// <remarks>
        ///     <see cref="FloatAndUIntUnion" />.
        /// </remarks>
        public static float ToFloat(this uint b)
        {
            // Inverse of ToUintBits: any bit pattern, NaN payloads included, comes back as the
            // float with the same bits.
            return new FloatAndUIntUnion(b).FloatValue;
        }

        /// <remarks>
        ///     Sadly, the constructed value inside union is still readable from outside,
        ///     it is just still up to the user to determine which one is valid to read.
        /// </remarks>
        [StructLayout(LayoutKind.Explicit)]
        internal struct FloatAndUIntUnion
        {
            /// <summary>
            ///     Float value for buffer reference.
            /// </summary>
            [FieldOffset(0)] public readonly float FloatValue;

            /// <summary>
            ///     UINT32 value for buffer reference.
            /// </summary>
            [FieldOffset(0)] public readonly uint UIntBits;

            /// <summary>
            ///     Construct a buffer from float, result <see cref="UIntBits" />.
            /// </summary>
            public FloatAndUIntUnion(float floatValue)
            {
                // Both overlapping fields have to be assigned in a struct constructor; the zero is
                // written first so the second assignment overwrites it.
                UIntBits = 0;
                FloatValue = floatValue;
            }

            /// <summary>
            ///     Construct a buffer from uint, result <see cref="FloatValue" />.
            /// </summary>
            public FloatAndUIntUnion(uint uintBits)
            {
                // Same order as above, so the zero write cannot overwrite the value passed in.
                FloatValue = 0;
                UIntBits = uintBits;
            }
        }
    }
}
