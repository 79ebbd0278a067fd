/*
 * Times the intervals between consecutive calls and logs an interval only when it ran over a
 * limit. Each Lapse call reads the shared stopwatch, restarts it, and returns one of two builders.
 * If the interval exceeded maxDuration, the builder writes an NLog entry at the configured level
 * with a "duration" property. Otherwise it gets the shared no-op builder, so Message and Write do
 * nothing. ProgressFailNoLog returns the no-op builder every time, and the extension method builds
 * a ProgressFailLog from a Logger.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using NLog;
using NLog.Fluent;

namespace RalteRo.Util
{
    public class ProgressFailLog : IProgressFailLog
    {
        public Logger Logger;
        public LogLevel Level;
        
        /// <summary>
        /// Shared by every Lapse call. It always measures the time since the previous Lapse, or
        /// since the stopwatch was started for the first call.
        /// </summary>
        private readonly Stopwatch _stopwatch;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ProgressFailLog(Logger logger, LogLevel level = null, Stopwatch stopwatch = null)
        {
            if(logger == null) throw new ArgumentNullException(nameof(logger));
            // A null level means Warn, so over-limit lapses log at Warn unless told otherwise.
            if(level == null)
                level = LogLevel.Warn;
            // A stopwatch passed in is used as it is and is not restarted. The first lapse then
            // includes whatever time it had already counted.
            if(stopwatch == null)
                stopwatch = Stopwatch.StartNew();
            Logger = logger;
            Level = level;
            _stopwatch = stopwatch;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IProgressLogBuilder LapseMillis(double millis)
            => Lapse(TimeSpan.FromMilliseconds(millis));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IProgressLogBuilder Lapse(TimeSpan maxDuration)
        {
            var elapsed = _stopwatch.Elapsed;
            // The comparison is strict, so an interval exactly equal to the limit is not logged.
            // Example with a 100 ms limit: 150 ms elapsed gives a logging builder with duration
            // 150 ms, while 80 ms gives the no-op builder.
            var message = elapsed > maxDuration
                ? new ProgressLogBuilder(this, elapsed)
                : ProgressLogBuilderNoLog.Default;
            // The restart happens whether or not anything is logged, so each lapse covers only the
            // span since the previous call.
            _stopwatch.Restart();
            return message;
        }

        protected class ProgressLogBuilder : IProgressLogBuilder
        {
            private readonly LogBuilder _builder;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public ProgressLogBuilder(ProgressFailLog parent, TimeSpan duration, StackTrace stackTrace = null)
            {
                _builder = new LogBuilder(parent.Logger, parent.Level);
                // The measured interval travels as a structured property, not as text in the
                // message.
                _builder.Property("duration", duration);
                // Lapse never passes a stack trace, so entries built from Lapse carry none.
                if(stackTrace != null)
                    _builder.StackTrace(stackTrace, 1);
            }

            public IProgressLogBuilder Message(string format, params object[] args)
            {
                _builder.Message(format, args);
                return this;
            }

            /// <summary>
            /// The caller attributes capture where Write was called, and that call site is
            /// forwarded as the log entry's origin.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Write(
                [CallerMemberName] string callerMemberName = null,
                [CallerFilePath] string callerFilePath = null, 
                [CallerLineNumber] int callerLineNumber = 0)
                => _builder.Write(callerMemberName, callerFilePath, callerLineNumber);
        }
    }
    
    public class ProgressLogBuilderNoLog : IProgressLogBuilder
    {
        /// <summary>
        /// The builder is stateless, so one shared instance serves every call that does not log.
        /// </summary>
        public static readonly IProgressLogBuilder Default = new ProgressLogBuilderNoLog();
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IProgressLogBuilder Message(string format, params object[] args)
            => this;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(string callerMemberName = null, string callerFilePath = null, int callerLine = 0) {}
    }

    public class ProgressFailNoLog : IProgressFailLog
    {
        public static readonly ProgressFailNoLog Default = new ProgressFailNoLog();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IProgressLogBuilder Lapse(TimeSpan maxDuration)
            => ProgressLogBuilderNoLog.Default;
    }

    public static class ProgressFailLogExtensions
    {
        public static IProgressFailLog ProgressFailLog(
            this Logger logger, LogLevel level = null, System.Diagnostics.Stopwatch stopwatch = null)
            => new ProgressFailLog(logger, level, stopwatch);
    }
}
