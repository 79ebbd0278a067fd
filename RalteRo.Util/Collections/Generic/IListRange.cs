namespace RalteRo.Util.Collections.Generic {
    using System.Collections.Generic;

    /// <summary>
    /// A list view over Parent, starting at Offset, taking every Step-th element, at most
    /// CountLimit of them (negative: no limit).
    /// </summary>
    public interface IListRange<T> : IList<T> {
        IList<T> Parent { get; }
        int Offset { get; }
        int CountLimit { get; }
        int Step { get; }
    }
}
