/*
 * Clamps a long to the int range; 3,000,000,000 becomes int.MaxValue.
 */
namespace RalteRo.Util
{
    public static class LimitRange
    {
        public static int LimitInt(this long value)
        {
            if (value < int.MinValue) return int.MinValue;
            if (value > int.MaxValue) return int.MaxValue;
            return (int) value;
        }
    }
}
