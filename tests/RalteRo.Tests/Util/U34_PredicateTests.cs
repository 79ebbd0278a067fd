/*
 * Tests IsSingle, which is true only when exactly one item matches a value, comparer or predicate.
 */
using System;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U34_PredicateTests
    {
        [Fact]
        public void U34_IsSingle_IsTrueOnlyForOneMatchingItem()
        {
            Assert.True(new[] { "a" }.IsSingle("a"));
            // The comparer overload lets "A" match "a".
            Assert.True(new[] { "A" }.IsSingle("a", StringComparer.OrdinalIgnoreCase));
            Assert.False(new[] { "a", "a" }.IsSingle("a"));
            Assert.False(new[] { "b" }.IsSingle("a"));
            // The single match may be anywhere in the sequence.
            Assert.True(new[] { "b", "a", "c" }.IsSingle("a"));
            Assert.False(new string[0].IsSingle("a"));
            // A null source is not a single match and gives false.
            Assert.False(((string[])null).IsSingle(x => true));
        }
    }
}
