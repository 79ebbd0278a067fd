/*
 * Turns a raw read state into a card id and a cohesion flag by decoding track 2, and exposes the
 * track 3 bytes as the measure. Track 2 bits are aligned and grouped into five-bit symbols, each
 * symbol is parity-checked, and the symbols become a string. That string is split on "<7" and the
 * most plausible piece is picked. The piece's first character sets the cohesion and the rest is
 * the card id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RalteRo.Util;

namespace RalteRo.CardReader
{
    public class CardReadInfo : ICardReadInfo
    {
        #region Private properties and methods
        readonly IReadState _readState;
        #endregion

        #region Public properties and methods

        public int? CardId { get; private set; }
        public bool? HighCohesion { get; private set; }
        /// <summary>
        /// Read from track 3 of the stored state on each access, without any decoding.
        /// </summary>
        public IEnumerable<byte> Measure => _readState[3].Payload;
        
        public IReadState RawReadState { get { return _readState; }}

        public CardReadInfo()
        {
        }
        /// <summary>
        /// Only track 2 is decoded here; when its payload is null, CardId and HighCohesion stay
        /// null.
        /// </summary>
        protected CardReadInfo(IReadState readState)
        {
            _readState = readState;

            var track2Payload = readState[2].Payload;

            if (track2Payload != null)
            {
                _parseTrack2(track2Payload);
            }
        }
        public static CardReadInfo Parse(IReadState readState)
        {
            return new CardReadInfo(readState);
        }

        public static ParsedTrack2 ParseTrack2(IEnumerable<byte> payload)
        {
            var rslt = new ParsedTrack2();

            if (payload == null)
            {
                rslt.Cohesion = Cohesion.Undefined;
                return rslt;
            }

            var payload_ = Track2PayloadParse(payload);

            // Pieces of exactly seven characters rank first, then pieces without a parity-failed
            // '_', then the most frequent. Ties go to longer pieces up to seven characters, then
            // to shorter ones above seven; empty pieces are dropped. Example: with "0123456",
            // "0123456" and "_12", the first piece wins.
            var most_frequent = NumRegex.Split(payload_)
                .GroupBy(x => x, (string x, IEnumerable<string> items) => new { str = x, cnt = items.Count() })
                .OrderByDescending(x => x.str.Length == 7)
                .ThenBy(x => x.str.Contains("_"))
                .ThenByDescending(x => x.cnt)
                .ThenByDescending(x => x.str.Length > 7 ? -x.str.Length : x.str.Length)
                .Where(x => x.str.Length > 0)
                .FirstOrDefault();

            if (most_frequent == null || string.IsNullOrEmpty(most_frequent.str))
            {
                rslt.Cohesion = Cohesion.Undefined;
                return rslt;
            }

            var digits = most_frequent.str;

            // Symbols range from 0 to 15, so this gives the first symbol's value: 0 means low
            // cohesion, 12, 13 or 15 mean high, and anything else is undefined.
            byte ch = (byte)(digits[0] - '0');
            switch (ch)
            {
                case 0: rslt.Cohesion = Cohesion.Low;
                    break;
                case 15:
                case 13:
                case 12:
                    rslt.Cohesion = Cohesion.High;
                    break;
                default: rslt.Cohesion = Cohesion.Undefined;
                    break;
            }

            digits = digits.Substring(1);

            if (string.IsNullOrEmpty(digits))
            {
                return rslt;
            }

            int card_val;
            // The parse fails on '_' or on symbols above 9, and a zero result is also ignored;
            // both leave CardId null. Example: "0123456" gives Low and 123456.
            if (int.TryParse(digits, out card_val))
            {
                if (card_val > 0)
                {
                    rslt.CardId = card_val;
                }
            }

            return rslt;
        }

        /// <summary>
        /// Formats as the id plus H, L or ?, for example "123456,L"; an unknown id prints as an
        /// empty string.
        /// </summary>
        public override string ToString() => $"{CardId},{(HighCohesion == null ? "?" : (HighCohesion.Value ? "H" : "L"))}";
        #endregion

        #region Private Methods
        private static readonly Regex NumRegex = new Regex(@"<7");
        /// <summary>
        /// Ten-position bit pattern passed to AlignToBitPattern, true in the middle six positions.
        /// </summary>
        private static readonly bool[] Separator = new int[] { 0, 0, 1, 1, 1, 1, 1, 1, 0, 0 }.Select(x => x != 0).ToArray();

        static IEnumerable<T> Track2PayloadParse<T>(IEnumerable<byte> bytes, Func<byte, bool, int, T> selector)
        {
            var j = bytes.AlignToBitPattern(Separator).ToList().BitSplit(5);

            int idx = 0;
            // Each five-bit group is parity-checked, shifted right by one, bit-reversed and
            // shifted right by four, so each value lies in 0 to 15. idx numbers the groups in
            // order.
            return j.Select(b => new
            {
                value = b,
                parityOk = b.ParityOk(true, 5)
            }).Select(b => new
            {
                w = b,
                value = (byte)(((byte)(b.value >> 1)).ReverseBits() >> 4)
            }).Select(b => selector(b.value, b.w.parityOk, idx++));
        }

        private static string Track2PayloadParse(IEnumerable<byte> bytes)
        {
            // Each value becomes '0' plus the value, so 10 to 15 become the characters after '9';
            // symbols that fail parity become '_'.
            return new string(Track2PayloadParse(bytes, (b, ok, idx) => ok ? (char)('0' + b) : '_').ToArray());
        }

        private void _parseTrack2(IEnumerable<byte> payload)
        {
            var x = ParseTrack2(payload);

            // Maps the three-way result onto the nullable flag, with undefined becoming null.
            switch (x.Cohesion)
            {
                case Cohesion.Undefined:
                    HighCohesion = null;
                    break;
                case Cohesion.High:
                    HighCohesion = true;
                    break;
                case Cohesion.Low:
                    HighCohesion = false;
                    break;
            }


            CardId = x.CardId;
        }
        #endregion

        #region private class Members
        public enum Cohesion
        {
            Undefined,
            High,
            Low
        }


        public class ParsedTrack2
        {
            public Cohesion Cohesion;
            public int? CardId;
        }


        #endregion
    }
}
