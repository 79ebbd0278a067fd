/*
 * Wraps an action so it runs at most once per AtMostEvery interval. The first call always runs,
 * because the stopwatch is not yet running. A later call runs only once more than the interval has
 * passed since the last run, and calls in between are dropped, not deferred.
 */
using System;
using System.Diagnostics;

namespace RalteRo.Util
{
    public class ActionThrottle<T>    
    {        
        public TimeSpan AtMostEvery { get; set; }
        public Stopwatch Stopwatch { get; private set; }
        public Action<T> Action { get; private set; }

        public ActionThrottle(Action<T> a, TimeSpan atMostEvery)
        {
            Action = a;
            Stopwatch = new Stopwatch();
            AtMostEvery = atMostEvery;
        }

        public void Invoke(T t)
        {
            if (!Stopwatch.IsRunning || Stopwatch.Elapsed > AtMostEvery)
            {
                // Restarting before the action runs times the interval from the start of each run.
                Stopwatch.Restart();
                Action.Invoke(t);
            }
        }
    }

    public static class ActionThrottleExtensions
    {
        public static ActionThrottle<T> ActionThrottle<T>(this Action<T> action, TimeSpan atMostEvery)
        {
            return new ActionThrottle<T>(action, atMostEvery);
        }
    }
}
