/*
 * Reads typed values from the test project's app.config through extension methods on
 * ConfigurationManager.AppSettings. Each getter takes a key and a default value. A missing key
 * yields the default, while a present value that fails to parse throws ArgumentException. A
 * TimeSpan setting may also be written as a plain number, which is read as seconds in the thread's
 * current culture.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Threading;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U14_ConfigurationManagerExtensionsTests
    {
        [Fact]
        public void U14_AppSettings_ReadTypedValuesFromAppConfig()
        {
            var s = ConfigurationManager.AppSettings;
            Assert.Equal(TimeSpan.FromSeconds(90), s.TimeSpan("U14.Interval", TimeSpan.Zero));
            Assert.Equal(42, s.Int("U14.Int", 0));
            Assert.Equal(8589934592L, s.Long("U14.Long", 0));
            Assert.True(s.Bool("U14.Bool", false));
        }

        [Fact]
        public void U14_AppSettings_PlainNumbersAreSecondsInTheCurrentCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // Pinning the invariant culture makes the stored decimal values parse with a dot
                // separator on any machine. The finally block restores the previous culture for
                // the tests that follow.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                Assert.Equal(TimeSpan.FromSeconds(2.5), ConfigurationManager.AppSettings.TimeSpan("U14.Seconds", TimeSpan.Zero));
                Assert.Equal(0.25, ConfigurationManager.AppSettings.Double("U14.Double", 0));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void U14_AppSettings_MissingGivesDefaultUnparsableThrows()
        {
            var s = ConfigurationManager.AppSettings;
            Assert.Equal(7, s.Int("U14.Missing", 7));
            Assert.Equal(TimeSpan.FromMinutes(1), s.TimeSpan("U14.Missing", TimeSpan.FromMinutes(1)));
            // Checking the message shows that the error names the failing key.
            Assert.Contains("U14.Bad", Assert.Throws<ArgumentException>(() => s.Bool("U14.Bad", false)).Message);
            Assert.Throws<ArgumentException>(() => s.TimeSpan("U14.Bad", TimeSpan.Zero));
            Assert.Throws<ArgumentException>(() => s.Int("U14.Bad", 0));
            Assert.Throws<ArgumentException>(() => s.Long("U14.Bad", 0));
            Assert.Throws<ArgumentException>(() => s.Double("U14.Bad", 0));
        }
    }
}
