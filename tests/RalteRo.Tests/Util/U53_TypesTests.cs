/*
 * Checks MarshalSizeOf, which gives the unmanaged size of primitive, enum and struct types and
 * refuses reference types.
 */
using System;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U53_TypesTests
    {
        private enum Small : byte { A }
        private struct Point { public static readonly Point Origin = default; public int X, Y; }

        [Fact]
        public void U53_MarshalSizeOf_PrimitivesEnumsAndRefusesReferenceTypes()
        {
            Assert.Equal(8, typeof(double).MarshalSizeOf());
            // An enum takes the size of its underlying byte.
            Assert.Equal(1, typeof(Small).MarshalSizeOf());
            // Two ints make 8 bytes, and the static field adds nothing.
            Assert.Equal(8, typeof(Point).MarshalSizeOf());
            Assert.Throws<NotSupportedException>(() => typeof(string).MarshalSizeOf());
        }
    }
}
