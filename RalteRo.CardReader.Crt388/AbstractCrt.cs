/*
 * Frames commands for a card reader and parses its replies, with the framing bytes supplied by
 * subclasses. Execute ties the steps together: it sends the frame built by CopyToAsync and waits
 * for the one-byte ACK in ReactOnCommandSent. It then reads until TryParseResponse succeeds and
 * checks in ReactOnReplyReceived that the reply's Cm and Pm match the request. The MemoryStream
 * overload instead scans an accumulating buffer for the first STX that starts a whole frame, and
 * drops everything up to that frame's end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using RalteRo.Util.Text;

namespace RalteRo.CardReader.Crt388
{
    public abstract class AbstractCrt : ICrt

    {
        public Logger Logger = LogManager.GetCurrentClassLogger();

        protected AbstractCrt()
        {
        }

        public static Crt310 Crt310 = Crt310.Default;
        public static Crt388 Crt388 = Crt388.Default;

        public abstract byte STX { get; }
        public abstract byte ETX { get; }
        public abstract byte ACK { get; }
        public abstract byte EOT { get; }
        public abstract bool UsesCmt { get; }
        public abstract IDataPackage C(byte cm, byte pm, IEnumerable<byte>? sdt = null);

        /// <summary>
        /// Needs a MemoryStream whose buffer GetBuffer may expose, because it reads and compacts
        /// the internal array in place. At most one frame is taken per call; when none is found,
        /// the pending bytes, garbage included, stay untouched so more data can be appended.
        /// </summary>
        public bool TryParseResponse(MemoryStream pending, out IDataPackage? resp, bool ignoreBcc = false)
        {
            var buf = pending.GetBuffer();
            resp = null;
            Logger.Trace("tryParseResponse(out resp), pending={0}, {1}", pending.Length,
                JoinToStringExtensions.LazyJoin(" ", pending.ToArray().Select(x => x.ToString("x2"))));

            var consumedToPtr = 0;
            for (var i = 0; i < pending.Length; i++)
            {
                if (buf[i] != STX) continue;

                Logger.Trace("Found STX @{0}", i);
                var toc = TryParseResponseEx(buf, i, (int)pending.Length - i, out resp, ignoreBcc);
                Logger.Trace("STX @{0}, used byte: {1}, resp: {2}", i, toc, resp);
                // A start that gives no frame (0: too short so far, 1: not a frame) leaves i where
                // it is and the scan goes on from the next byte; a frame is consumed whole.
                if (resp == null) continue;
                // consumedToPtr points just past the frame, so bytes before its STX are dropped
                // with it; e.g. garbage at 0-1, STX at 2 and a 10-byte frame give 12.
                i += toc;
                consumedToPtr = i;

                break;
            }

            if (consumedToPtr > 0)
            {
                // Moves the leftover tail to the front, truncates to it and leaves the position at
                // the end, so the next append follows the kept bytes.
                pending.Seek(0, SeekOrigin.Begin);
                // resize pending buffer
                var left = pending.Length - consumedToPtr;
                if (left > 0) pending.Write(buf, consumedToPtr, (int)pending.Length - consumedToPtr);
                pending.SetLength(Math.Max(left, 0));
                pending.Seek(0, SeekOrigin.End);
                Logger.Trace("tryParseResponse(out resp), reduced pending={0}", pending.Length);
            }

            return resp != null;
        }

        /// <summary>
        /// Frame size for a body of rml bytes: STX and two length bytes, the body, ETX and, unless
        /// ignored, the check byte; rml 5 gives 3+5+1+1 = 10.
        /// </summary>
        private int minimumResponseLength(bool ignoreBcc, int rml = 0) =>
            3 + rml + 1 + (ignoreBcc ? 0 : 1);

        public bool TryParseResponse(byte[] buf, out IDataPackage? resp, bool ignoreBcc = false) =>
            TryParseResponse(buf, 0, buf.Length, out resp, ignoreBcc);

        /// <summary>
        /// Only a result above 1 means a frame starting exactly at offset was parsed.
        /// </summary>
        public bool TryParseResponse(byte[] buf, int offset, int count, out IDataPackage? resp, bool ignoreBcc = false)
            => TryParseResponseEx(buf, offset, count, out resp, ignoreBcc) > 1;

        
        /**
         * @return consumed bytes?
         */
        public int TryParseResponseEx(byte[] buf, int offset, int count, out IDataPackage? resp, bool ignoreBcc = false)
        {
            // Returns 0 when more bytes are needed, 1 when the frame at offset is invalid (no STX,
            // wrong ETX or check byte), otherwise the number of bytes the frame occupies.
            resp = null;
            var ptr = offset;
            if (count < minimumResponseLength(ignoreBcc)) return 0;

            if (buf[ptr++] != STX)
            {
                return 1; // no STX
            }

            // The big-endian length counts the type byte, Pm, Cm and data, so the data is rlm - 3
            // bytes.
            var rlm = (buf[ptr++] << 8) | buf[ptr++];
            var min_reply_length = minimumResponseLength(ignoreBcc, rlm);
            // One byte short is let through so the early-ETX reply below can be recognised without
            // its check byte.
            if (count < min_reply_length - 1) return 0;
            
            var cmt = buf[ptr++];
            var pm = buf[ptr++];
            var cm = buf[ptr++];

            var sdt = ListView.View(buf, ptr, rlm - 3);
            ptr += rlm - 3;

            // A wrong byte in the ETX slot rejects the frame only once the whole frame is
            // buffered.
            if (buf[ptr++] != ETX && count >= min_reply_length)
            {
                return 1; // invalid ETX
            }

            // Matches when the last data byte is ETX: with rlm 5 and 9 bytes buffered, that ETX
            // sits at offset 7, the data loses it and 8 bytes are consumed.
            if (count == min_reply_length - 1 && pm == '0' && cm == '1' && buf[ptr-2] == ETX)
            {
                /* Strange "protocol"-Reply generated by reader on invalid cm/pm, check here
                 * because of bcc ignoring
                 */
                resp = new DataPackage(cmt, pm, cm, ListView.View(sdt, 0, sdt.Count - 1));
                // HINT: we ignore bcc, if plain ETX was received, because of Crt310_Coin_Exception_1.pcapng
                return ptr - offset - 1;
            } 
            // Any other reply one byte short still waits for its last byte.
            if (count < min_reply_length) return 0;
            
            
            if (!ignoreBcc)
            {
                // The check byte is the XOR of every byte from STX through ETX.
                var calculatedBcc = Bcc.CalculateBcc(ListView.View(buf, offset, ptr - offset));
                if (buf[ptr++] != calculatedBcc) return 1; // invalid bcc
            }

            resp = new DataPackage(cmt, pm, cm, sdt);
            return ptr - offset;
        }

        /// <summary>
        /// Positive only if the reply echoes the request's Cm and Pm and its type byte is 'P'.
        /// </summary>
        public virtual bool IsOk(IDataPackage req, IDataPackage resp)
        {
            if (resp == null) throw new ArgumentNullException(nameof(resp));
            if (req == null) throw new ArgumentNullException(nameof(req));
            if (req.Cm != resp.Cm) return false;
            if (req.Pm != resp.Pm) return false;
            return resp.CmtPmtEmt == 'P';
        }

        public async Task<IDataPackage?> Execute(IDriver driver, IDataPackage req,
            CancellationToken cancellationToken)
        {
            using (var msc = new MemoryStream())
            {
                await CopyToAsync(req, msc, cancellationToken).ConfigureAwait(false);
                await driver.WriteAsync(msc.GetBuffer(), 0, (int)msc.Length, cancellationToken)
                    .ConfigureAwait(false);
            }
            await ReactOnCommandSent(req, driver, cancellationToken).ConfigureAwait(false);


            // Each read appends and the buffer is reparsed from index 0, so the reply must begin
            // at the first byte read; a 0-byte read or 4096 bytes without a frame gives null.
            var buf = new byte[4096];
            var have_read = 0;
            while (have_read < buf.Length)
            {
                var read_count = await driver.ReadAsync(buf, have_read, buf.Length - have_read, cancellationToken)
                    .ConfigureAwait(false);
                if (read_count <= 0) return null;
                have_read += read_count;
                IDataPackage? resp;
                if (TryParseResponse(buf, 0, have_read, out resp))
                {
                    await ReactOnReplyReceived(req, resp, driver, cancellationToken).ConfigureAwait(false);
                    return resp;
                }
            }

            return null;
        }


        /// <summary>
        /// Carries the negative reply and puts its E0 and E1 values, in hex, into the message.
        /// </summary>
        private class NegativeResponse : IOException
        {
            [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
            public IDataPackage Package;

            private static string MakeMessage(IDataPackage p) =>
                $"Negative response, e0=0x{p.E0():X}, e1=0x{p.E1():X}";

            public NegativeResponse(IDataPackage p) : base(MakeMessage(p))
            {
                Package = p;
            }
        }


        protected static Task _done = Task.FromResult(0);

        public async Task CopyToAsync(IDataPackage p, Stream s, CancellationToken cancellationToken = default)
        {
            var sdt = p.Sdt;
            // A type byte with three data bytes gives 1+1+1+3 = 6, sent as 00 06.
            var lenMinus2 = (p.CmtPmtEmt.HasValue ? 1 : 0) + 1 + 1 + (p.Sdt == null ? 0 : sdt!.Count);
            using (var ms = new MemoryStream())
            {
                using (var bcc = Bcc.OutputStream(ms))
                {
                    bcc.WriteByte(STX);
                    bcc.WriteByte((byte)(lenMinus2 >> 8)); // hi
                    bcc.WriteByte((byte)(lenMinus2 & 0xff)); // lo
                    if (p.CmtPmtEmt.HasValue) bcc.WriteByte(p.CmtPmtEmt.Value);
                    bcc.WriteByte(p.Cm);
                    bcc.WriteByte(p.Pm);
                    if (sdt != null)
                    {
                        var lsdt = sdt.ToArray();
                        await bcc.WriteAsync(lsdt, 0, lsdt.Length).ConfigureAwait(false);
                    }

                    bcc.WriteByte(ETX);
                    // Appends the XOR of everything written so far; only then is the whole frame
                    // copied to s in one write.
                    await bcc.FinishAsync(cancellationToken).ConfigureAwait(false);
                    await s.WriteAsync(ms.GetBuffer(), 0, (int)ms.Length, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Reads exactly one byte; no byte throws EndOfStreamException, any other byte than ACK
        /// throws NoACKException.
        /// </summary>
        public virtual async Task ReactOnCommandSent(IDataPackage command, IDriver driver,
            CancellationToken cancellationToken)
        {
            var ackbuf = new byte[1];
            var read_ack = await driver.ReadAsync(ackbuf, 0, ackbuf.Length, cancellationToken)
                .ConfigureAwait(false);
            if (read_ack <= 0) throw new EndOfStreamException("No ACK recived");
            if (ackbuf[0] != ACK) throw new NoACKException();
        }

        public virtual Task ReactOnReplyReceived(IDataPackage command, IDataPackage reply, IDriver driver,
            CancellationToken cancellationToken)
        {
            // The type byte is not checked here.
            if (reply.Cm != command.Cm) throw new CmMisMatch(command, reply);
            if (reply.Pm != command.Pm) throw new PmMisMatch(command, reply);
            return Task.FromResult(0);
        }

        /// <summary>
        /// The cast binds the call to the abstract IEnumerable overload; a plain byte[] would pick
        /// this overload again and recurse forever.
        /// </summary>
        public IDataPackage C(byte cm, byte pm, params byte[] data) => C(cm, pm, (IEnumerable<byte>)data);
    }
}
