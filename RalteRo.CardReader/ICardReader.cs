using System;
using System.Threading;
using System.Threading.Tasks;

namespace RalteRo.CardReader
{
    /// <summary>
    /// Each method takes a cancellation token; the driver disposes a reader once it gives it up.
    /// </summary>
    public interface ICardReader : IDisposable
    {
        Task<IReadState> ReadTracks(TrackMode mode = TrackMode.Default, TrackSelection trackSelection=TrackSelection.All, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// The driver ignores the returned flag.
        /// </summary>
        Task<bool> EjectCard(CancellationToken cancellationToken = default(CancellationToken));

        Task<bool> Reload(CancellationToken cancellationToken = default(CancellationToken));

        Task<bool> ReaderPresent(CancellationToken cancellationToken = default(CancellationToken));

        Task Initialize(CancellationToken cancellationToken = default(CancellationToken));
    }
}
