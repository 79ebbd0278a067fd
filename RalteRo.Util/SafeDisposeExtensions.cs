using System;
using NLog;
using NLog.Fluent;

namespace RalteRo.Util
{
    // These extension methods CAN and MAY NOT be used for some sophisticated "already disposed problem ignore" schemes.

    // Only meant to be used on last disposes of high-in-chain stack-like nested using statements to see if disposal worked.
    public static class SafeDisposeExtensions
    {
        static Logger Logger = LogManager.GetCurrentClassLogger();

        // Here generic type is used to drive better extension method calls in certain overload scenarios
        public static bool TrySafeDispose<T>(this T o)
        {
            // Returns false for null, for a value that is not IDisposable, and when Dispose threw.
            // It is true only after a clean dispose.
            return o != null && o is IDisposable && SafeDispose((IDisposable)o) == null;
        }

        public static System.Exception SafeDispose(this IDisposable o)
        {
            if (o == null)
                return null;

            // Exceptions are not rethrown. The caller gets the exception back and can decide what
            // to do.
            try
            {
                o.Dispose();
                return null;
            }
            catch (Exception e)
            {
                // Logged only at Trace level, so failures stay invisible unless tracing is
                // enabled.
                Logger.Log(LogLevel.Trace).Message("Dispose of {0} threw exception", o.GetType()).Exception(e).Write();
                return e;
            }
        }
    }
}
