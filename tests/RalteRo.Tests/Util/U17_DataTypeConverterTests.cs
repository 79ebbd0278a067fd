/*
 * Checks that ToUintBits and ToFloat reinterpret a float's IEEE 754 bits without numeric
 * conversion, including a NaN whose exact bit pattern must survive the round trip.
 */
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U17_DataTypeConverterTests
    {
        [Fact]
        public void U17_DataTypeConverter_ReinterpretsFloatBitsBothWays()
        {
            Assert.Equal(0x3F800000u, 1.0f.ToUintBits());
            Assert.Equal(-2.5f, (-2.5f).ToUintBits().ToFloat());
            Assert.Equal(0x7FC00001u, 0x7FC00001u.ToFloat().ToUintBits());
        }
    }
}
