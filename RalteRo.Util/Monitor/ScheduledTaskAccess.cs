/*
 * Uses reflection to call non-public debugger helpers of the task library, which list every task
 * scheduler and the tasks queued on one scheduler; either call returns null when its helper method
 * cannot be found.
 */
using System.Reflection;
using System.Threading.Tasks;

namespace RalteRo.Util.Monitor
{
    public static class ScheduledTaskAccess
    {
        private static readonly BindingFlags _instanceGetSchedulers = BindingFlags.Instance | BindingFlags.NonPublic;
        private static readonly BindingFlags _staticGetSchedulers = BindingFlags.Static | BindingFlags.NonPublic;

        /// <summary> Returns task in given scheduler </summary>
        public static Task[] GetScheduledTasksForDebugger(this TaskScheduler ts)
        {
            // The method is looked up on the scheduler's runtime type under this method's own
            // name.
            var getTasksMethod = ts.GetType().GetMethod(nameof(GetScheduledTasksForDebugger), _instanceGetSchedulers);
            if (getTasksMethod == null)
                return null;
            return (Task[]) getTasksMethod.Invoke(ts, new object[0]);
        }

        /// <summary> Returns schedulers </summary>
        public static TaskScheduler[] GetTaskSchedulersForDebugger()
        {
            // This is a static lookup on TaskScheduler itself, so it is invoked with a null
            // target.
            var getSchedulersMethod = typeof(TaskScheduler).GetMethod(nameof(GetTaskSchedulersForDebugger), _staticGetSchedulers);
            if (getSchedulersMethod == null)
                return null;
            return (TaskScheduler[]) getSchedulersMethod.Invoke(null, new object[0]);
        }
    }
}
