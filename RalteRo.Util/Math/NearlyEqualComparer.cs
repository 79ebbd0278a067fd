using System;
using System.Collections.Generic;

namespace RalteRo.Util.Math
{
    /// <summary>
    /// Factory for tolerant float and double comparers built on the NearlyEqual extensions.
    /// </summary>
    public static class NearlyEqualComparer
    {
        public static IEqualityComparer<float> Float => NearlyEqualComparerFloat.Default;

        /// <summary>
        /// Overloaded on parameter type, so the argument's type picks the float or double comparer.
        /// </summary>
        public static IEqualityComparer<float> Epsilon(Single epsilon)
        {
            return new NearlyEqualComparerFloat(epsilon);
        }

        public static IEqualityComparer<double> Double => NearlyEqualComparerDouble.Default;

        public static IEqualityComparer<double> Epsilon(Double epsilon)
        {
            return new NearlyEqualComparerDouble(epsilon);
        }
    }

    public class NearlyEqualComparerFloat : IEqualityComparer<float>
    {
        /// <summary>
        /// Shared mutable static; assigning Epsilon on it changes every user of Float.
        /// </summary>
        public static NearlyEqualComparerFloat Default = new NearlyEqualComparerFloat();
        public Single Epsilon;

        public NearlyEqualComparerFloat(Single epsilon = 1.1920929E-07f) { this.Epsilon = epsilon; }

        public Boolean Equals(Single x, Single y)
        {
            return x.NearlyEqual(y, Epsilon);
        }

        /// <summary>
        /// Every value hashes to 0 so nearly-equal values always land in the same bucket; hashed
        /// collections using this comparer degrade to linear scans.
        /// </summary>
        public Int32 GetHashCode(Single obj)
        {
            return 0;
        }
    }

    public class NearlyEqualComparerDouble : IEqualityComparer<double>
    {
        public static NearlyEqualComparerDouble Default = new NearlyEqualComparerDouble();
        public Double Epsilon;

        public NearlyEqualComparerDouble(Double epsilon = 2.220446049250313E-16) { this.Epsilon = epsilon; }

        public Boolean Equals(Double x, Double y)
        {
            return x.NearlyEqual(y, Epsilon);
        }

        /// <summary>
        /// Constant hash keeps hashing consistent with tolerant Equals, at the cost of linear
        /// lookups in hashed collections.
        /// </summary>
        public Int32 GetHashCode(Double obj)
        {
            return 0;
        }
    }
}
