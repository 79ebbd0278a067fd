/*
 * Protocol settings exposing STX 0xF2, ETX, EOT and ACK bytes plus a message-type byte flag, with
 * a shared Default instance. Reply handling runs the base step and then writes one ACK byte back
 * to the driver, and C builds command packages tagged with the 'C' (0x43) message type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RalteRo.CardReader.Crt388
{
    public class Crt310 : AbstractCrt
    {
        public static Crt310 Default = new Crt310();
        /// <summary>
        /// Single-byte buffer reused for every acknowledgement write.
        /// </summary>
        private static byte[] ACKBuf = { _ACK };

        #region Byte constants

        public const byte _STX = 0xF2;
        public const byte _ETX = 0x03;
        public const byte _EOT = 0x04;
        public const byte _ACK = 0x06;
        public const byte _NAK = 0x15;

        public const byte _C = 0x43;
        public const byte _N = 0x4E;
        public const byte _P = 0x50;

        #endregion Byte constants

        #region Bool constants

        public const bool _UsesCmt = true;

        #endregion Bool constants

        #region Properties

        public override byte STX => _STX;
        public override byte ETX => _ETX;
        public override byte ACK => _ACK;
        public override byte EOT => _EOT;

        public override bool UsesCmt => _UsesCmt;

        #endregion Properties

        #region Methods

        public override async Task ReactOnCommandSent(IDataPackage command, IDriver driver, CancellationToken cancellationToken)
        {
            await base.ReactOnCommandSent(command, driver, cancellationToken).ConfigureAwait(false);
        }

        public override async Task ReactOnReplyReceived(IDataPackage command, IDataPackage reply, IDriver driver, CancellationToken cancellationToken)
        {
            await base.ReactOnReplyReceived(command, reply, driver, cancellationToken).ConfigureAwait(false);

            // The ACK goes out only after the base handling completes; if that step throws, no ACK
            // is written.
            await driver.WriteAsync(ACKBuf, 0, ACKBuf.Length, cancellationToken).ConfigureAwait(false);
        }

        public override IDataPackage C(byte cm, byte pm, IEnumerable<byte> sdt = null)
        {
            // An sdt that is already a list is stored as is, any other sequence is copied with
            // ToList, and null stays null.
            return new DataPackage(mt: _C, cm: cm, pm: pm, sdt: sdt as IList<byte> ?? sdt?.ToList());
        }

        #endregion Methods
    }
}
