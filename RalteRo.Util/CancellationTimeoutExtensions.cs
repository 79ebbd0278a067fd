/*
 * Builds cancellation tokens that fire when a caller token cancels or a timeout elapses, behind
 * ICancellationTokenSource so that the caller disposes whatever was created. AddTimeout forwards
 * to the replaceable static TimeoutTokenSourceFactory, which by default uses
 * StupidTimeoutTokenSourceFactory.Default. That factory picks one of three wrappers depending on
 * the timeout and whether the caller token can be cancelled.
 */
using System;
using System.Threading;

namespace RalteRo.Util
{
    public static class CancellationTimeoutExtensions
    {
        public static ICancellationTokenSource AddTimeout(this CancellationToken cancellationToken, TimeSpan timeSpan, TimeSpan margin = default)
        {
            return CancellationTimeoutExtensions.TimeoutTokenSourceFactory(cancellationToken, timeSpan, margin);
        }
        /// <summary>
        /// A public mutable field, so assigning it changes what every AddTimeout call returns.
        /// </summary>
        public static Func<CancellationToken, TimeSpan, TimeSpan, ICancellationTokenSource> TimeoutTokenSourceFactory = StupidTimeoutTokenSourceFactory.Default.AddTimeout;
        /// <summary>
        /// The source is cancelled once on creation and then shared; nothing disposes it.
        /// </summary>
        static readonly Lazy<CancellationTokenSource> CancelledSource = new Lazy<CancellationTokenSource>(
            () => {
                var s = new CancellationTokenSource();
                s.Cancel();
                return s;
            });
        /// <summary>
        /// Every timeout at or below the margin receives this same instance, and its Dispose does
        /// nothing, so one caller disposing it cannot affect another.
        /// </summary>
        public static ICancellationTokenSource CancelledTokenSource = new DirectTokenSource(CancelledSource.Value.Token);

        /// <summary>
        /// Wraps an existing token without owning any source, which is why Dispose is empty.
        /// </summary>
        class DirectTokenSource : ICancellationTokenSource
        {
            public DirectTokenSource(CancellationToken cancellationToken)
            {
                this.Token = cancellationToken;
            }
            CancellationToken Token { get; set; }
            public void Dispose()
            {
                
            }
            CancellationToken ICancellationTokenSource.Token()
            {
                return Token;
            }
        }

        /// <summary>
        /// Owns a timer source and a source linked to both the parent token and the timer, so the
        /// returned token cancels on whichever fires first. Dispose releases the linked source
        /// before the timer it listens to.
        /// </summary>
        class SourceOwnedTokenSource : ICancellationTokenSource
        {
            CancellationTokenSource timeoutCancellationTokenSource;
            CancellationTokenSource linkedCancellationTokenSource;
            public SourceOwnedTokenSource(TimeSpan delay, CancellationToken parent)
            {
                this.timeoutCancellationTokenSource = new CancellationTokenSource(delay);
                linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(parent, timeoutCancellationTokenSource.Token);
            }

            public CancellationToken Token()
            {
                return linkedCancellationTokenSource.Token;
            }
            public void Dispose()
            {
                linkedCancellationTokenSource.Dispose();
                timeoutCancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Used when there is no cancellable parent, so a plain timer source is enough; Dispose
        /// comes from CancellationTokenSource.
        /// </summary>
        class TimeoutCancellationTokenSource : CancellationTokenSource, ICancellationTokenSource
        {
            public TimeoutCancellationTokenSource(TimeSpan delay) : base(delay)
            {
            }
            CancellationToken ICancellationTokenSource.Token()
            {
                return Token;
            }
        }

        public class StupidTimeoutTokenSourceFactory
        {
            public static StupidTimeoutTokenSourceFactory Default = new StupidTimeoutTokenSourceFactory();
            public ICancellationTokenSource AddTimeout(CancellationToken cancellationToken, TimeSpan timeSpan, TimeSpan margin)
            {
                // A timeout that does not exceed the margin is already cancelled: 50 ms with a 100
                // ms margin cancels at once. With the default zero margin, only zero or negative
                // timeouts do.
                if (timeSpan <= TimeSpan.Zero + margin) {
                    return CancelledTokenSource;
                }
                // A token such as CancellationToken.None can never cancel, so there is nothing to
                // link.
                if (!cancellationToken.CanBeCanceled) {
                    return new TimeoutCancellationTokenSource(timeSpan);
                }
                return new SourceOwnedTokenSource(timeSpan, cancellationToken);
            }            
        }
    }
}
