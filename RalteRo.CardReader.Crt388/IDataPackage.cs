/*
 * Read-only protocol message: optional message-type byte, command code, process mode and data
 * bytes.
 */
using System.Collections.Generic;

namespace RalteRo.CardReader.Crt388
{
    public interface IDataPackage
    {
        byte? CmtPmtEmt { get; }

        /// <value>Command code.</value>
        byte Cm { get; }

        /// <value>Process mode.</value>
        byte Pm { get; }

        IList<byte> Sdt { get; }
    }
}
