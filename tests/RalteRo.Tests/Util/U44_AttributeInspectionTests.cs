/*
 * Checks that GetCurrentAttributes walks the call stack and collects the requested attribute from
 * each calling method and its declaring type, innermost frame first.
 */
using System;
using System.Linq;
using RalteRo.Util.Reflection;
using Xunit;

namespace RalteRo.Tests.Util
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class U44MarkAttribute : Attribute
    {
        public U44MarkAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [U44Mark("class")]
    public class U44_AttributeInspectionTests
    {
        [U44Mark("caller")]
        static string[] Caller() => Callee();

        [U44Mark("callee")]
        static string[] Callee() => AttributeInspection.GetCurrentAttributes<U44MarkAttribute>().Select(a => a.Name).ToArray();

        [Fact]
        public void U44_GetCurrentAttributes_CollectsFromEveryCallerAndItsType()
        {
            // Callee contributes "callee" and its class, and Caller contributes "caller" and its
            // class. The test method has no mark of its own, so it adds only its class.
            Assert.Equal(new[] { "callee", "class", "caller", "class", "class" }, Caller());
        }
    }
}
