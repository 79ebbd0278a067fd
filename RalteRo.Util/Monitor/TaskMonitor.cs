/*
 * Keeps a set of scheduled tasks, each with the time it was first seen, and refreshes it by
 * diffing the reflected scheduler queues against the tracked set. Update and Count share one lock
 * on the instance, and KeepUpdated calls Update repeatedly.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalteRo.Util.Linq;
using static RalteRo.Util.Linq.Utility;

namespace RalteRo.Util.Monitor
{
    public class TaskMonitor : IEnumerable<TaskData>
    {
        public class TaskEqualityComparer : IEqualityComparer<Task>
        {
            public static TaskEqualityComparer Default = new TaskEqualityComparer();
            public bool Equals(Task x, Task y) => ReferenceEquals(x, y);
            /// <summary>
            /// Equality is by reference, and hashing by Id stays consistent with it because one
            /// task object keeps one Id.
            /// </summary>
            public int GetHashCode(Task obj) => obj.Id;
        }

        private readonly IDictionary<Task, TaskData> _tasks = new ConcurrentDictionary<Task, TaskData>(TaskEqualityComparer.Default);

        public async Task KeepUpdated(TimeSpan interval, CancellationToken cancellationToken)
        {
            while (cancellationToken.IsCancellationRequested == false)
            {
                Update();
                // A cancel during the wait ends the loop by throwing instead of returning.
                await Task.Delay(interval, cancellationToken);
            }
        }

        /// <summary>
        /// Updates internal list of tasks, and return tasks grouped on change state (e.g. new, old)<br />
        /// Key  1 = Added<br />
        /// Key -1 = Removed<br />
        /// Key  0 = No change<br />
        /// </summary>
        public ILookup<int, Task> Update()
        {
            lock (this)
            {
                var now = DateTime.UtcNow;
                var schedulersData = ScheduledTaskAccess.GetTaskSchedulersForDebugger().EmptyIfNull().Select(x => x.GetScheduledTasksForDebugger().EmptyIfNull()).ToList();

                // Joining the current tasks against the tracked ones keys each pair: both present
                // gives 0, only current gives 1, only tracked gives -1. For example, tracked A,B
                // with B,C scheduled gives A -1, B 0, C 1.
                var diff = schedulersData.SelectMany(x => x).FullOuterJoin(_tasks.Keys, x => x, x => x, (current, old) => new { current, old }).ToLookup(x => x.current != null ? x.old != null ? 0 : 1 : -1, x => x.old ?? x.current);
                _tasks.RemoveAll(diff[-1]);
                // All additions from one pass share the same FirstSeen time.
                _tasks.AddAll(diff[1], x => x, x => new TaskData {Task = x, FirstSeen = now});
                return diff;
            }
        }

        public long Count
        {
            get
            {
                lock (this)
                {
                    return _tasks.Count;
                }
            }
        }

        public IEnumerator<TaskData> GetEnumerator() => _tasks.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
