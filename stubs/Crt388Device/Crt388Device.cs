// Stand-in for the CRT-388 magnetic card reader (a device, not on these machines) at the end of its
// serial line: an IDriver that plays the reader's side of the protocol as RalteRo.CardReader.Crt388
// writes and reads it (AbstractCrt, Crt388, Crt388CardReader, ReplyParserCrt388), not from any
// maker's document. A caller inserts a card by giving its three tracks' bytes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalteRo.CardReader.Crt388;

namespace Crt388Device
{
    public class Crt388Device : IDriver
    {
        public const byte STX = 0x02, ETX = 0x03, ENQ = 0x05, ACK = 0x06, NAK = 0x15, Separator = 0x1F;
        /// <summary>Error codes (E1 E0) of a negative reply.</summary>
        public const string UndefinedCommand = "00", NoCard = "40";

        private readonly object _lock = new object();
        private readonly Queue<byte> _out = new Queue<byte>();
        private readonly SemaphoreSlim _available = new SemaphoreSlim(0);
        private readonly List<byte> _in = new List<byte>();
        private byte[] _reply;
        private IList<byte>[] _card;

        /// <summary>Serial number the reader answers '0' ':' with.</summary>
        public string SerialNumber = "388000001";
        /// <summary>A reader in a fault state answers every command negatively with this error code; null when healthy.</summary>
        public string Fault;
        /// <summary>How long a read waits for the reader to send something, like a serial port's read timeout.</summary>
        public TimeSpan ReadTimeout = TimeSpan.FromSeconds(1);
        /// <summary>With Ack off (a host with Crt388.DisableAck) the reply goes out at once, with no ACK and no ENQ.</summary>
        public bool Ack = true;
        public bool Initialized { get; private set; }
        public bool CardIn { get { lock (_lock) return _card != null; } }

        /// <summary>Inserts a card; a null or empty track cannot be read.</summary>
        public void Insert(IList<byte> track1, IList<byte> track2, IList<byte> track3)
        {
            lock (_lock) _card = new[] { track1, track2, track3 };
        }

        public Task WriteAsync(byte[] buffer, int index, int count, CancellationToken cancellationToken)
        {
            lock (_lock)
                for (var i = index; i < index + count; i++) Take(buffer[i]);
            return Task.FromResult(0);
        }

        public async Task<int> ReadAsync(byte[] buffer, int index, int count, CancellationToken cancellationToken)
        {
            while (true)
            {
                if (!await _available.WaitAsync(ReadTimeout, cancellationToken).ConfigureAwait(false))
                    throw new TimeoutException("The reader sent nothing");
                lock (_lock)
                {
                    var n = 0;
                    while (n < count && _out.Count > 0) buffer[index + n++] = _out.Dequeue();
                    if (_out.Count > 0 && _available.CurrentCount == 0) _available.Release();
                    if (n > 0) return n;
                }
            }
        }

        public void Dispose()
        {
        }

        private void Send(IEnumerable<byte> bytes)
        {
            foreach (var b in bytes) _out.Enqueue(b);
            if (_available.CurrentCount == 0) _available.Release();
        }

        /// <summary>
        /// Collects a frame STX, length (high, low), CM, PM, data, ETX, bcc and answers ACK (NAK for a
        /// bad ETX or bcc); the reply frame goes out on the ENQ that follows (at once with Ack off).
        /// </summary>
        private void Take(byte b)
        {
            if (_in.Count == 0)
            {
                if (b == ENQ && _reply != null)
                {
                    Send(_reply);
                    _reply = null;
                }
                else if (b == STX) _in.Add(b);
                return;
            }

            _in.Add(b);
            if (_in.Count < 3) return;
            var len = (_in[1] << 8) | _in[2];
            if (_in.Count < len + 5) return;
            var frame = _in.ToArray();
            _in.Clear();
            if (frame[len + 3] != ETX || Bcc.CalculateBcc(frame.Take(len + 4)) != frame[len + 4])
            {
                Send(new[] { NAK });
                return;
            }

            if (Ack) Send(new[] { ACK });
            var body = Answer(frame[3], frame[4], frame.Skip(5).Take(len - 2).ToList()).ToList();
            var reply = new List<byte> { STX, (byte)(body.Count >> 8), (byte)(body.Count & 0xff) };
            reply.AddRange(body);
            reply.Add(ETX);
            reply.Add(Bcc.CalculateBcc(reply));
            _reply = reply.ToArray();
            if (!Ack) Take(ENQ);
        }

        /// <summary>Reply body: 'P' (positive) or 'N', CM, PM, then status and data bytes.</summary>
        private IEnumerable<byte> Answer(byte cm, byte pm, IList<byte> data)
        {
            if (Fault != null) return Negative(cm, pm, Fault);
            if (cm == 0x2F && pm == 0x33 && data.SequenceEqual(new byte[] { 0x31 }))
            {
                Initialized = true;
                return Positive(cm, pm);
            }
            if (cm == Crt388CardReader._ReadSNCm && pm == Crt388CardReader._ReadSNPm)
                return Positive(cm, pm, Ascii(SerialNumber));
            if (cm == Crt388CardReader._EjectCardCm && pm == Crt388CardReader._EjectCardPmFrontHolding)
            {
                var st0 = _card == null ? Crt388CardReader._EjectStatusNoCard : Crt388CardReader._EjectStatusOk;
                _card = null;
                return Positive(cm, pm, st0);
            }
            if (cm == Crt388CardReader._MagReadMultiCm && pm >= '1' && pm <= '7'
                && data.SequenceEqual(new[] { Crt388CardReader._MagReadMultiPdBinary }))
                return _card == null ? Negative(cm, pm, NoCard) : Positive(cm, pm, ReadTracks(pm));
            return Negative(cm, pm, UndefinedCommand);
        }

        /// <summary>
        /// Read modes '1' to '3' read one track, '4' tracks 1 and 2, '5' tracks 2 and 3, '6' tracks 1
        /// and 3, '7' all three (as TrackIdExtensions.ToByteCrt388 asks). Every track gets 0x1F and its
        /// status: 'Y' with its bytes as ASCII hex digits, or 'O' (cannot read) and its LRC byte.
        /// </summary>
        private byte[] ReadTracks(byte pm)
        {
            var selected = new[] { null, new[] { 1 }, new[] { 2 }, new[] { 3 }, new[] { 1, 2 }, new[] { 2, 3 }, new[] { 1, 3 }, new[] { 1, 2, 3 } }[pm - '0'];
            var tracks = Enumerable.Range(1, 3).Select(t => selected.Contains(t) ? _card[t - 1] : null).ToList();
            var reply = new List<byte> { tracks.Any(t => t != null && t.Count > 0) ? Crt388CardReader._MagReadStatusOk : Crt388CardReader._MagReadStatusCannotRead };
            foreach (var track in tracks)
            {
                reply.Add(Separator);
                if (track != null && track.Count > 0)
                {
                    reply.Add(Crt388CardReader._MagReadStatusOk);
                    reply.AddRange(Ascii(string.Concat(track.Select(x => x.ToString("X2")))));
                }
                else reply.AddRange(new[] { Crt388CardReader._MagReadStatusCannotRead, Bcc.CalculateBcc(track ?? new byte[0]) });
            }
            return reply.ToArray();
        }

        private static byte[] Ascii(string s) => s.Select(c => (byte)c).ToArray();
        private static IEnumerable<byte> Positive(byte cm, byte pm, params byte[] sdt) => new[] { (byte)'P', cm, pm }.Concat(sdt);
        private static IEnumerable<byte> Negative(byte cm, byte pm, string error) => new[] { (byte)'N', cm, pm }.Concat(Ascii(error));
    }
}
