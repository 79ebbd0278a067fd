/*
 * Checks Base36 encoding to lowercase digits and letters, case-insensitive decoding, a round trip
 * of long.MaxValue, and rejection of negative input.
 */
using System;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U1_Base36Tests
    {
        [Fact]
        public void U1_Base36_EncodesAndDecodesBothWays()
        {
            // 71 = 1×36 + 35, and 35 is the digit z.
            Assert.Equal("1z", Base36.Encode(71));
            Assert.Equal(71, Base36.Decode("1Z"));
            Assert.Equal("0", Base36.Encode(0));
            Assert.Equal(long.MaxValue, Base36.Decode(Base36.Encode(long.MaxValue)));
        }

        [Fact]
        public void Encode_Negative_Throws()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => Base36.Encode(-1));
        }
    }
}
