/*
 * Adapts an ISequence to IIdFactory by blocking on each asynchronous Next call with the stored
 * cancellation token; it disposes the sequence only when it owns it.
 */
using System;
using System.Threading;

namespace RalteRo.Util
{
    /// <summary>
    /// Wrapper "disposable-sequence-to-IIdFactory"
    /// </summary>
    public sealed class SequenceIdFactory : IIdFactory, IDisposable
    {
        public bool OwnsSequence { get; set; }

        public ISequence Sequence { get; private set; }

        public CancellationToken CancellationToken { get; set; }

        public SequenceIdFactory(ISequence sequence,
            bool ownSequence, CancellationToken cancellationToken = default)
        {
            // Null is rejected up front because Dispose and NextId use Sequence without further
            // checks.
            if (sequence == null) throw new ArgumentNullException(nameof(sequence));
            Sequence = sequence;

            OwnsSequence = ownSequence;
            CancellationToken = cancellationToken;
        }

        /// <summary>
        /// Disposes iff chosen so.
        /// </summary>
        public void Dispose()
        {
            // OwnsSequence can be changed after construction, and its value at Dispose time
            // decides; ToFactory defaults to not owning.
            if (OwnsSequence)
                Sequence.Dispose();
        }

        /// <summary>
        /// Task.Result waits synchronously, so a faulted or cancelled Next surfaces here as an
        /// AggregateException.
        /// </summary>
        public long NextId() => Sequence.Next(CancellationToken).Result;
    }

    public static class SequenceIdFactoryExtensions
    {
        public static SequenceIdFactory
            ToFactory(this ISequence sequence, bool ownsSequence = false,
            CancellationToken cancellationToken = default)
        {
            if (sequence == null) throw new ArgumentNullException(nameof(sequence));
            return new SequenceIdFactory(sequence, ownsSequence, cancellationToken);
        }
    }
}
