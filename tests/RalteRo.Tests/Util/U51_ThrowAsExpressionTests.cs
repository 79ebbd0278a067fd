/*
 * Checks AsExpression, which throws the exception it is called on while being typed as a value, so
 * a throw can stand in a ternary branch.
 */
using System;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U51_ThrowAsExpressionTests
    {
        static int Checked(int v) => v >= 0 ? v : new ArgumentOutOfRangeException(nameof(v)).AsExpression<int>();

        [Fact]
        public void U51_ThrowAsExpression_ThrowsFromTernaryBranch()
        {
            Assert.Equal(3, Checked(3));
            var ex = Assert.Throws<ArgumentOutOfRangeException>(() => Checked(-1));
            // ParamName survives, so the exception thrown is the instance that was built.
            Assert.Equal("v", ex.ParamName);
        }
    }
}
