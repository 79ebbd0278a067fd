/*
 * Checks that a progress log writes a step only when its measured duration exceeds the threshold
 * given to Lapse. Output goes at Warn by default or at the level passed to the constructor, and
 * the no-op variant never writes. Each test collects output in an NLog MemoryTarget wired into its
 * own LogFactory.
 */
using System;
using System.Diagnostics;
using NLog;
using NLog.Config;
using NLog.Targets;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U43_ProgressFailLogTests
    {
        [Fact]
        public void U43_ProgressFailLog_WritesOnlyStepsOverTheirDuration()
        {
            // The duration event property is rendered so the test can see the measured time.
            var target = new MemoryTarget { Layout = "${level}|${message}|${event-properties:duration}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(target);
            var logger = new LogFactory(config).GetLogger("progress");
            var log = logger.ProgressFailLog();

            // A one-hour threshold is not reached, so nothing is logged.
            log.Lapse(TimeSpan.FromHours(1)).Message("fast {0}", 1).Write();
            Assert.Empty(target.Logs);

            // A threshold of minus one tick is exceeded by any elapsed time, so this step is
            // always written.
            log.Lapse(TimeSpan.FromTicks(-1)).Message("slow {0}", 2).Write();
            Assert.Single(target.Logs);
            Assert.StartsWith("Warn|slow 2|00:00:00", target.Logs[0]);

            // The level given to the constructor replaces the Warn default.
            new ProgressFailLog(logger, LogLevel.Error).Lapse(TimeSpan.FromTicks(-1)).Message("err").Write();
            Assert.StartsWith("Error|err|", target.Logs[1]);
            // The shared no-op instance accepts the same calls but adds no entry, so the count
            // stays at 2.
            ProgressFailNoLog.Default.Lapse(TimeSpan.FromTicks(-1)).Message("none").Write();
            Assert.Equal(2, target.Logs.Count);
        }

        [Fact]
        public void U43_ProgressFailLog_EachLapseMeasuresItsOwnStep()
        {
            var target = new MemoryTarget { Layout = "${message}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(target);
            var sw = new Stopwatch();
            // Passing a stopwatch lets the test observe the timing that Lapse relies on.
            var log = new ProgressFailLog(new LogFactory(config).GetLogger("p"), stopwatch: sw);
            log.Lapse(TimeSpan.FromTicks(-1)).Message("first").Write();
            // The stopwatch is still running after a write, ready to time the next step.
            Assert.True(sw.IsRunning);
            // The second step takes far less than 60000 ms, so only the first message is in the
            // log.
            log.LapseMillis(60000).Message("second").Write();
            Assert.Equal(new[] { "first" }, target.Logs);
            // A null logger is refused at construction.
            Assert.Throws<ArgumentNullException>(() => new ProgressFailLog(null));
        }
    }
}
