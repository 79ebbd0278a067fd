/*
 * Crt388 is a card-reader protocol profile built on AbstractCrt. It fixes the STX, ETX, EOT and
 * ACK bytes, reports no Cmt use, and builds command packages through C. After each command is
 * sent, unless DisableAck is set, it runs the base reaction and then writes one ENQ byte. Replies
 * get no extra handling.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using RalteRo.CardReader;

namespace RalteRo.CardReader.Crt388
{
    public class Crt388 : AbstractCrt
    {
        /// <summary>
        /// When true, ReactOnCommandSent returns at once, skipping both the base reaction and the
        /// ENQ write.
        /// </summary>
        public bool DisableAck;

        public Crt388(bool disableAck = false)
        {
            DisableAck = disableAck;
        }

        /// <summary>
        /// Holds null, and C passes it as the first DataPackage argument.
        /// </summary>
        public static readonly byte? _C = default;
        public const byte _STX = 0x02;
        public const byte _ETX = 0x03;
        public const byte _EOT = 0x04;
        public const byte _ENQ = 0x05;
        public const byte _ACK = 0x06;
        public const bool _UsesCmt = false;

        public static Crt388 Default = new Crt388();
        public override byte STX => _STX;
        public override byte ETX => _ETX;
        public override byte ACK => _ACK;
        public override byte EOT => _EOT;
        public override bool UsesCmt => _UsesCmt;

        /// <summary>
        /// Shared one-byte buffer that ReactOnCommandSent writes out whole.
        /// </summary>
        private static byte[] ENQbuf = new byte[] { _ENQ };

        public override async Task ReactOnCommandSent(IDataPackage command, IDriver driver, CancellationToken cancellationToken)
        {
            if (DisableAck) return;
            // The base reaction is awaited first, so ENQ is always written after it.
            await base.ReactOnCommandSent(command, driver, cancellationToken).ConfigureAwait(false);
            await driver.WriteAsync(ENQbuf, 0, ENQbuf.Length, cancellationToken).ConfigureAwait(false);
        }
       
        public override Task ReactOnReplyReceived(IDataPackage command, IDataPackage reply, IDriver driver, CancellationToken cancellationToken)
        {
            // Returns the inherited _done task, so nothing is done with the reply.
            return _done;
        }

        public override IDataPackage C(byte cm, byte pm, System.Collections.Generic.IEnumerable<byte> sdt = null)
        {
            // An sdt that is already an IList<byte> is passed through as is, any other sequence is
            // copied with ToList, and null stays null.
            return new DataPackage(_C, cm, pm, (sdt as System.Collections.Generic.IList<byte> ?? sdt?.ToList()));
        }
    }
}
