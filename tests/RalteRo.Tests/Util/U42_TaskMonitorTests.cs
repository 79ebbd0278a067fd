using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalteRo.Util.Monitor;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U42_TaskMonitorTests
    {
        // Mono 6.8 has the scheduler hooks ScheduledTaskAccess reads by reflection, so queued tasks are seen.
        [Fact]
        public void U42_TaskMonitor_SeesQueuedTasksComeAndGo()
        {
            Assert.NotNull(ScheduledTaskAccess.GetTaskSchedulersForDebugger());
            var monitor = new TaskMonitor();
            using (var gate = new ManualResetEventSlim())
            {
                var tasks = Enumerable.Range(0, 100).Select(_ => Task.Run(() => gate.Wait())).ToArray();
                var added = monitor.Update()[1].Intersect(tasks).ToList();
                Assert.NotEmpty(added);
                // A worker may dequeue some queued tasks between two updates; those still queued stay unchanged.
                var kept = monitor.Update()[0].Intersect(added).ToList();
                Assert.NotEmpty(kept);
                Assert.Contains(monitor, d => d.Task == kept.Last() && d.FirstSeen.Kind == System.DateTimeKind.Utc);
                gate.Set();
                Task.WaitAll(tasks);
                Assert.Subset(monitor.Update()[-1].ToHashSet(), kept.ToHashSet());
                Assert.DoesNotContain(monitor, d => tasks.Contains(d.Task));
            }
        }
    }
}
