/*
 * Disposable source whose Token method hands out a CancellationToken.
 */
namespace RalteRo.Util {
    using System;
    using System.Threading;

    public interface ICancellationTokenSource : IDisposable {
        CancellationToken Token();
    }
}
