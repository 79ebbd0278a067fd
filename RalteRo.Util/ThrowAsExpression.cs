using System;

namespace RalteRo.Util
{
    // For usage as expression e. g. on ? : 2nd and 3rd sub-expressions.
    // DO NOT USE TO FORCE MY HAND OVER BAD TECH

    public static class ThrowAsExpression
    {
        public static T AsExpression<T>(this Exception ex)
        {
            // Never returns. The generic T lets a throw sit where an expression of any type is
            // expected.
            throw ex;
        }
    }
}
