/*
 * Adds a FluentAssertions equivalency rule that compares arrays element by element and names the
 * index of a mismatch, plus an entry point for two-dimensional arrays. ShouldAllBeEquivalentTo
 * wraps both arrays so the array becomes a member, then UsingArrayValueComparison().For<T>()
 * installs the rule. An expression tree limits the rule to array members whose element type is
 * assignable to T. The rule checks nulls, rank and per-dimension bounds, walks every index with
 * CompareArraysAlongDimensions, and finishes with a strict-order equivalency check of the whole
 * arrays.
 */
using FluentAssertions;
using FluentAssertions.Equivalency;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace RalteRo.Util.Test
{
    public static class FluentAssertionExtensions
    {
        public static ArrayValueComparison<T> UsingArrayValueComparison<T>(this EquivalencyAssertionOptions<T> cfg)
        {
            return new ArrayValueComparison<T>(cfg);
        }
        /// <summary>
        /// Intermediate step of the fluent chain so the element type can be supplied separately
        /// through For&lt;TElement&gt;().
        /// </summary>
        public class ArrayValueComparison<T>
        {
            readonly EquivalencyAssertionOptions<T> _parent;
            internal ArrayValueComparison(EquivalencyAssertionOptions<T> parent)
            {
                _parent = parent;
            }
            public EquivalencyAssertionOptions<T> For<TElement>()
            {
                return UsingArrayValueComparisonFor<TElement, T>(_parent);
            }
        }
        /// <summary>
        /// Compared with strict ordering, so arrays must agree on the lower and upper bound of each
        /// dimension in turn.
        /// </summary>
        private struct DimensionDescription
        {
            public Int32 Dimension;
            public Int32 LowerBound;
            public Int32 UpperBound;
        }

        /// <summary>
        /// Private helper class for formatting indexes of array access in error messages
        /// </summary>
        private class FormatIndex
        {
            /// <summary>
            /// Holds the caller's index array itself, so the text reflects the index at the moment
            /// the message is formatted.
            /// </summary>
            private readonly Int32[] _index;

            public FormatIndex(Int32[] index)
            {
                _index = index;
            }

            /// <summary>
            /// Returns a user friendly string of the index
            /// </summary>
            public override String ToString()
            {
                return String.Join(", ", _index);
            }
        }
        static EquivalencyAssertionOptions<T> UsingArrayValueComparisonFor<TElement, T>(this EquivalencyAssertionOptions<T> cfg)
        {
            // The handler casts both values to Array, so it relies on the When condition below to
            // be applied only to array members.
            var restriction = cfg.Using<Object>(ctx =>
            {
                Array sub = (Array)ctx.Subject;
                Array exp = (Array)ctx.Expectation;

                // Here try to do the comparison, dynamically using the correct generic parameter

                if (exp == null)
                {
                    ((object)sub).Should().BeNull();
                    return;
                }

                // Rank is taken from the subject's runtime type and must equal the expectation's
                // rank before any bounds are read.
                Int32 rank = sub.GetType().GetArrayRank();

                rank.Should().Be(exp.Rank, "Arrays should have same rank");

                // Example: a zero-based 2 by 3 subject gives dimensions {0, 0, 1} and {1, 0, 2},
                // and the expectation must produce the same list.
                var dims = Enumerable.Range(0, rank)
                    .Select(x => new DimensionDescription { Dimension = x, LowerBound = sub.GetLowerBound(x), UpperBound = sub.GetUpperBound(x) })
                    .ToList();

                dims
                    .ShouldAllBeEquivalentTo(Enumerable.Range(0, rank)
                        .Select(x => new DimensionDescription { Dimension = x, LowerBound = exp.GetLowerBound(x), UpperBound = exp.GetUpperBound(x) }),
                        options => options.WithStrictOrdering(),
                        "Dimensions should match"
                    );

                CompareArraysAlongDimensions<TElement>(ctx.SubjectProperty, dims, sub, exp);
                sub.ShouldBeEquivalentTo(exp, o => o.WithStrictOrdering());
            });
            // The condition is built as an expression tree and requires an array runtime type
            // whose element type is assignable to TElement.
            var subjectInfo = Expression.Parameter(typeof(ISubjectInfo), "subjectInfo");
            var expr1 = 
                Expression.Lambda<Func<ISubjectInfo, bool>>(
                    Expression.AndAlso(
                        Expression.Property(
                            Expression.Property(
                                subjectInfo,
                                typeof(ISubjectInfo).GetMethod("get_RuntimeType", BindingFlags.NonPublic |
                                    BindingFlags.Public | BindingFlags.Instance, null, new Type[0], null)),
                            typeof(Type).GetMethod("get_IsArray", new Type[0])), 
                        Expression.Call(
                            Expression.Constant(typeof(TElement), typeof(Type)), 
                            typeof(Type).GetMethod("IsAssignableFrom", new Type[] { typeof(Type) }),
                            Expression.Call(
                                Expression.Property(
                                    subjectInfo, 
                                    typeof(ISubjectInfo).GetMethod("get_RuntimeType", BindingFlags.NonPublic | 
                                        BindingFlags.Public | BindingFlags.Instance, null, new Type[0], null)),
                                typeof(Type).GetMethod("GetElementType", new Type[0]))
                            )
                        ),
                    subjectInfo
                );
            return restriction.When(expr1);
        }

        /// <summary>
        /// Recursively compare each item in the dimension providing a nice assert message using an index to value access.
        /// </summary>
        private static void CompareArraysAlongDimensions<T>(SelectedMemberInfo selectedMemberInfo, IList<DimensionDescription> dimension, Array sub, Array exp)
        {
            // One shared index buffer, filled level by level during the recursion and read whole
            // at the innermost level.
            Int32[] index = new Int32[dimension.Count];
            CompareArraysAlongDimensions<T>(selectedMemberInfo, dimension, sub, exp, index, 0);
        }

        /// <summary>
        /// Recursively compare each item in the dimension providing a nice assert message using an index to value access.
        /// </summary>
        private static void CompareArraysAlongDimensions<T>(SelectedMemberInfo selectedMemberInfo, IList<DimensionDescription> dimension, Array sub, Array exp, Int32[] index, Int32 level)
        {
            // Each level fixes one coordinate; the outer loop sets index[level] and recurses one
            // level deeper.
            DimensionDescription dim = dimension[level];

            if (level + 1 == dimension.Count)
            {
                // innermost level, do comparisons at this level
                for (Int32 x = dim.LowerBound; x <= dim.UpperBound; x++)
                {
                    index[level] = x;

                    // Elements come back boxed from GetValue and are unboxed to the element type
                    // given to For<T>().
                    T subValue = (T)sub.GetValue(index);
                    T expValue = (T)exp.GetValue(index);

                    subValue.Should().Be(expValue, "{0}[{1}] should be equivalent", selectedMemberInfo.Name, new FormatIndex(index));

                    // This one should not throw, but let's be redundant.
                    if(!EqualityComparer<T>.Default.Equals(subValue, expValue))
                    {
                        throw new FluentAssertions.Execution.AssertionFailedException(String.Format(
                            "ShouldBeEquivalent did not catch difference at {0}[{1}]",
                            selectedMemberInfo.Name, new FormatIndex(index)
                            ));
                    }
                }
                return;
            }

            // branch out to next higher rank
            for (Int32 x = dim.LowerBound; x <= dim.UpperBound; x++)
            {
                index[level] = x;
                CompareArraysAlongDimensions<T>(selectedMemberInfo, dimension, sub, exp, index, level + 1);
            }
        }
        public static void ShouldAllBeEquivalentTo<T>(this T[,] subject, T[,] expectation, string because = "", params object[] reasonArgs)
        {
            // Wrapping turns each array into the Value member, so the custom rule matches it and
            // the member name prefixes index messages.
            new Wrapper<T[,]>(subject).ShouldBeEquivalentTo(new Wrapper<T[,]>(expectation), op => op.UsingArrayValueComparison().For<T>(), because, reasonArgs);
        }

        /// <summary>
        /// Holds a value as its one member, so that member-based equivalency rules apply to it.
        /// </summary>
        public class Wrapper<T>
        {
            public Wrapper(T value)
            {
                Value = value;
            }

            public T Value { get; }
        }
    }
}
