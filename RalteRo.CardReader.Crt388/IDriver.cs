/*
 * Disposable asynchronous byte transport that protocol code reads replies from and writes commands
 * and ACKs to.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RalteRo.CardReader.Crt388
{
    public interface IDriver : IDisposable
    {
        Task<int> ReadAsync(byte[] buffer, int index, int count, CancellationToken cancellationToken);

        Task WriteAsync(byte[] buffer, int index, int count, CancellationToken cancellationToken);
    }
}
