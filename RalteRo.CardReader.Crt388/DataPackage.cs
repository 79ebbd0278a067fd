/*
 * Message package of a nullable message-type byte, command code, process mode and optional data
 * bytes, all set once by the constructor.
 */
using System.Collections.Generic;

namespace RalteRo.CardReader.Crt388
{
    public class DataPackage : IDataPackage
    {
        public DataPackage(byte? mt, byte cm, byte pm, IList<byte> sdt)
        {
            CmtPmtEmt = mt;
            Cm = cm;
            Pm = pm;
            Sdt = sdt;
        }

        public byte? CmtPmtEmt { get; private set; }

        /// <value>Command code.</value>
        public byte Cm { get; private set; }

        /// <value>Process mode.</value>
        public byte Pm { get; private set; }

        /// <summary>
        /// May be null; the list given to the constructor is stored, not copied.
        /// </summary>
        public IList<byte> Sdt { get; private set; }
    }
}
