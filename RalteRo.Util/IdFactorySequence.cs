/*
 * Adapts an IIdFactory to the ISequence interface. Each Next call takes one id from the factory
 * synchronously and returns it as an already completed task, and disposing the adapter disposes
 * the factory only when the adapter owns it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RalteRo.Util
{
    /// <summary>
    ///     Extension to generate id in large batch.
    /// </summary>
    public sealed class IdFactorySequence : ISequence, IDisposable
    {
        public IdFactorySequence(IIdFactory idFactory, bool ownsIdFactory)
        {
            if (idFactory == null) throw new ArgumentNullException(nameof(idFactory));
            IdFactory = idFactory;
            OwnsIdFactory = ownsIdFactory;
        }

        /// <summary>
        ///     True to own <see cref="IdFactory" />.
        /// </summary>
        public bool OwnsIdFactory { get; set; }

        /// <summary>
        ///     Underlying id factory.
        /// </summary>
        public IIdFactory IdFactory { get; }

        public void Dispose()
        {
            // Ownership is read at dispose time, so changing OwnsIdFactory after construction
            // decides whether the factory is disposed.
            if (OwnsIdFactory)
            {
                IdFactory.Dispose();
            }
        }

        public Task<long> Next(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Cancellation is checked only before the call; NextId itself cannot be interrupted.
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(IdFactory.NextId());
        }
    }

    public static class IdFactorySequenceExtensions
    {
        public static IdFactorySequence ToSequence(this IIdFactory idFactory, bool ownsIdFactory = false)
        {
            if (idFactory == null) throw new ArgumentNullException(nameof(idFactory));
            return new IdFactorySequence(idFactory, ownsIdFactory);
        }
    }
}
