/*
 * Drives the CRT framing code against scripted bytes. Frames are built and compared byte for byte.
 * Replies are parsed from buffers that hold leading garbage, arrive split, or carry a wrong check
 * byte. Execute runs over ScriptDriver, which hands out prepared chunks and records every byte
 * written, so the order of ACK, ENQ and reply can be checked without a serial port. Reply builds
 * well-formed reply frames and Frame captures what a device object writes for a request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalteRo.CardReader.Crt388;
using Xunit;

namespace RalteRo.Tests.CardReader
{
    public class D1_FrameProtocolTests
    {
        /// <summary>A line that hands out the given chunks one per read and records what is written.</summary>
        private class ScriptDriver : IDriver
        {
            /// <summary>
            /// Each queued array is returned whole by one ReadAsync call, so a test decides exactly
            /// where a reply is split across reads.
            /// </summary>
            private readonly Queue<byte[]> _chunks;
            public readonly List<byte> Written = new List<byte>();
            public ScriptDriver(params byte[][] chunks) { _chunks = new Queue<byte[]>(chunks); }

            /// <summary>
            /// Once the queue is empty it reports 0 bytes read, which Execute treats as end of
            /// stream (see the EndOfStreamException case).
            /// </summary>
            public Task<int> ReadAsync(byte[] buffer, int index, int count, CancellationToken cancellationToken)
            {
                if (_chunks.Count == 0) return Task.FromResult(0);
                var c = _chunks.Dequeue();
                Array.Copy(c, 0, buffer, index, c.Length);
                return Task.FromResult(c.Length);
            }

            public Task WriteAsync(byte[] buffer, int index, int count, CancellationToken cancellationToken)
            {
                Written.AddRange(buffer.Skip(index).Take(count));
                return Task.FromResult(0);
            }

            public void Dispose() { }
        }

        /// <summary>
        /// Writes the package through the device object's CopyToAsync into memory and blocks until
        /// done, giving the raw frame bytes.
        /// </summary>
        private static byte[] Frame(AbstractCrt crt, IDataPackage p)
        {
            var ms = new MemoryStream();
            crt.CopyToAsync(p, ms).Wait();
            return ms.ToArray();
        }

        /// <summary>
        /// Lays out the start byte, a zero byte, the body length, the body and ETX 0x03, then
        /// appends a check byte computed over all of them. For body P,2,1,Y that makes 9 bytes.
        /// </summary>
        private static byte[] Reply(byte stx, params byte[] body)
        {
            var f = new[] { stx, (byte)0, (byte)body.Length }.Concat(body).Concat(new byte[] { 3 }).ToList();
            f.Add(f.CalculateBcc());
            return f.ToArray();
        }

        [Fact]
        public void D1_FramesAreWrittenWithBcc()
        {
            // The expected check bytes equal the XOR of all preceding bytes: 02^00^03^2F^33^31^03
            // gives 2F. The CRT310 frame starts with F2 and carries 0x43 before the two given
            // bytes, so its length is 3, and its XOR gives B2.
            Assert.Equal(new byte[] { 0x02, 0x00, 0x03, 0x2F, 0x33, 0x31, 0x03, 0x2F }, Frame(Crt388.Default, Crt388.Default.C(0x2F, 0x33, 0x31)));
            Assert.Equal(new byte[] { 0xF2, 0x00, 0x03, 0x43, 0x32, 0x31, 0x03, 0xB2 }, Frame(Crt310.Default, Crt310.Default.C((byte)'2', (byte)'1')));
        }

        [Fact]
        public void D1_TryParseResponse_SplitGarbageAndBadBcc()
        {
            var crt = Crt388.Default;
            var reply = Reply(0x02, (byte)'P', (byte)'2', (byte)'1', (byte)'Y');
            var pending = new MemoryStream();
            // FF 02 07 come before the real reply, and their 02 looks like a start byte. Only the
            // first five reply bytes follow.
            pending.Write(new byte[] { 0xFF, 0x02, 0x07 }, 0, 3);
            pending.Write(reply, 0, 5);
            // An incomplete frame returns false and keeps all 8 buffered bytes, so later bytes can
            // complete it.
            Assert.False(crt.TryParseResponse(pending, out _));
            Assert.Equal(8, pending.Length);
            pending.Write(reply, 5, reply.Length - 5);
            pending.WriteByte(0x06);
            // Once the reply is complete, the garbage and the whole reply are removed. Only the
            // trailing 0x06 stays for the next parse.
            Assert.True(crt.TryParseResponse(pending, out var resp));
            Assert.Equal(new byte[] { 0x06 }, pending.ToArray());
            Assert.Equal((byte)'P', resp.CmtPmtEmt);
            Assert.Equal((byte)'2', resp.Cm);
            Assert.Equal((byte)'1', resp.Pm);
            Assert.Equal(new[] { (byte)'Y' }, resp.Sdt);

            // Flipping the low bit of the check byte makes the normal parse fail, while ignoreBcc
            // still accepts the frame.
            reply[reply.Length - 1] ^= 1;
            Assert.False(crt.TryParseResponse(reply, out _));
            Assert.True(crt.TryParseResponse(reply, out _, ignoreBcc: true));
        }

        [Fact]
        public void D1_OneByteShortReplyWithPlainEtx()
        {
            // The length byte announces five body bytes, but ETX follows after four. The parse
            // still yields Cm, Pm and a one-byte Sdt, and returns 8.
            var buf = new byte[] { 0x02, 0x00, 0x05, (byte)'N', (byte)'0', (byte)'1', (byte)'X', 0x03, 0x7E };
            Assert.Equal(8, Crt388.Default.TryParseResponseEx(buf, 0, buf.Length, out var resp));
            Assert.Equal((byte)'0', resp.Cm);
            Assert.Equal((byte)'1', resp.Pm);
            Assert.Equal(new[] { (byte)'X' }, resp.Sdt);
        }

        [Fact]
        public async Task D1_ReplyShortOfItsBccWaitsForIt()
        {
            // This is a full body plus ETX with the check byte missing. The XOR of these nine
            // bytes is 00, which is the byte the next read delivers.
            var shortOfBcc = new byte[] { 0x02, 0x00, 0x05, 0x50, 0x45, 0x37, 0x59, 0x7F, 0x03 };
            Assert.False(Crt388.Default.TryParseResponse(shortOfBcc, out _));

            // The script runs ACK, then the reply short of its check byte, then that byte alone,
            // then an ACK and a full reply for the second command. The second call getting its own
            // Sdt shows that the first consumed exactly its own bytes.
            var line = new ScriptDriver(new byte[] { 0x06 }, shortOfBcc, new byte[] { 0x00 }, new byte[] { 0x06 }, Reply(0x02, (byte)'P', (byte)'0', (byte)':', (byte)'7'));
            var first = await Crt388.Default.Execute(line, Crt388.Default.C((byte)'E', (byte)'7'), CancellationToken.None);
            Assert.Equal(new byte[] { 0x59, 0x7F }, first.Sdt);
            var second = await Crt388.Default.Execute(line, Crt388.Default.C((byte)'0', (byte)':'), CancellationToken.None);
            Assert.Equal(new[] { (byte)'7' }, second.Sdt);
        }

        [Fact]
        public void D1_IsOkAndAssertValidResponse()
        {
            var crt = Crt388.Default;
            var req = crt.C((byte)'0', (byte)':');
            // IsOk needs a 'P' status and the request's Cm and Pm. An 'N' status or a different Pm
            // fails it.
            Assert.True(crt.IsOk(req, new DataPackage((byte)'P', (byte)'0', (byte)':', null)));
            Assert.False(crt.IsOk(req, new DataPackage((byte)'N', (byte)'0', (byte)':', null)));
            Assert.False(crt.IsOk(req, new DataPackage((byte)'P', (byte)'0', (byte)';', null)));
            // AssertValidResponse throws InvalidDataException for a refused reply and
            // ArgumentNullException for a null reply.
            Assert.Throws<InvalidDataException>(() => new DataPackage((byte)'N', (byte)'0', (byte)':', null).AssertValidResponse(crt, req));
            Assert.Throws<ArgumentNullException>(() => crt.AssertValidResponse(req, null));
        }

        [Fact]
        public async Task D1_Crt388_AckThenEnqThenReplySplitAcrossReads()
        {
            var reply = Reply(0x02, (byte)'P', (byte)'0', (byte)':', (byte)'7');
            // The reply is cut after its fourth byte, so Execute must join two reads.
            var line = new ScriptDriver(new byte[] { 0x06 }, reply.Take(4).ToArray(), reply.Skip(4).ToArray());
            var resp = await Crt388.Default.Execute(line, Crt388.Default.C((byte)'0', (byte)':'), CancellationToken.None);
            Assert.Equal(new[] { (byte)'7' }, resp.Sdt);
            // Written holds the request frame (its XOR check is 09) followed by ENQ 0x05, which
            // goes out after the ACK.
            Assert.Equal(new byte[] { 0x02, 0x00, 0x02, (byte)'0', (byte)':', 0x03, 0x09, 0x05 }, line.Written);

            // A NAK 0x15 in place of the ACK raises NoACKException. A line that yields no bytes
            // raises EndOfStreamException.
            await Assert.ThrowsAsync<NoACKException>(() => Crt388.Default.Execute(new ScriptDriver(new byte[] { 0x15 }), Crt388.Default.C(1, 2), CancellationToken.None));
            await Assert.ThrowsAsync<EndOfStreamException>(() => Crt388.Default.Execute(new ScriptDriver(), Crt388.Default.C(1, 2), CancellationToken.None));
        }

        [Fact]
        public async Task D1_Crt310_ChecksEchoAndAcksReply()
        {
            var crt = Crt310.Default;
            // CRT310 replies start with F2. Execute answers a good reply with ACK 0x06, so that is
            // the last byte written.
            var line = new ScriptDriver(new byte[] { 0x06 }, Reply(0xF2, (byte)'P', (byte)'2', (byte)'1', (byte)'Y'));
            var resp = await crt.Execute(line, crt.C((byte)'2', (byte)'1'), CancellationToken.None);
            Assert.True(crt.IsOk(crt.C((byte)'2', (byte)'1'), resp));
            Assert.Equal(0x06, line.Written.Last());

            // A reply whose Cm or Pm differs from the request raises CmMisMatch or PmMisMatch.
            await Assert.ThrowsAsync<CmMisMatch>(() => crt.Execute(new ScriptDriver(new byte[] { 0x06 }, Reply(0xF2, (byte)'P', (byte)'3', (byte)'1')), crt.C((byte)'2', (byte)'1'), CancellationToken.None));
            await Assert.ThrowsAsync<PmMisMatch>(() => crt.Execute(new ScriptDriver(new byte[] { 0x06 }, Reply(0xF2, (byte)'P', (byte)'2', (byte)'2')), crt.C((byte)'2', (byte)'1'), CancellationToken.None));
        }
    }
}
