/*
 * Disposable source of long identifiers, each obtained by calling NextId.
 */
namespace RalteRo.Util {
    using System;

    public interface IIdFactory : IDisposable {
        long NextId();
    }
}
