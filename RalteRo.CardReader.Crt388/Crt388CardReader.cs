/*
 * Drives a card reader through command packages. Each operation builds a request with Crt.C, sends
 * it through the base class and interprets the reply's command, parameter and status bytes.
 * Ejecting succeeds when the reply echoes the request and reports either success or no card, and
 * Reload is the same eject. Presence is probed with a serial-number read whose failures become
 * false. Track reading asks for binary data and hands the reply's data bytes to ReplyParserCrt388.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using RalteRo.CardReader;

namespace RalteRo.CardReader.Crt388
{
    public class Crt388CardReader : AbstractCardReader
    {
        #region Consts: Byte

        /// <summary>
        /// Eject to front.
        /// </summary>
        public const byte _EjectCardCm = (byte) '2'; // 0x32
        /// <summary>
        /// Eject the card from front to holding.
        /// </summary>
        public const byte _EjectCardPmFrontHolding = (byte) '1'; // 0x31

        public const byte _EjectStatusOk = (byte) 'Y'; // EjectCard => ST0
        public const byte _EjectStatusNegative = (byte) 'N'; // EjectCard => ST0
        public const byte _EjectStatusNoCard = (byte) 'E'; // EjectCard => ST0
        public const byte _EjectStatusNotInRightPosition = (byte) 'W'; // EjectCard => ST0

        /// <summary>
        /// Serial-number read sent by ReaderPresent; only whether the reply is ok matters.
        /// </summary>
        public const byte _ReadSNCm = (byte) '0';
        public const byte _ReadSNPm = (byte) ':';

        /// <summary>
        /// Multi-track magnetic read; the data byte '1' asks for binary output.
        /// </summary>
        public const byte _MagReadMultiCm = (byte) 'E';
        public const byte _MagReadMultiPdBinary = (byte) '1';

        /// <summary>
        /// Per-track status bytes in a read reply; only 'Y' lets a track expose a payload.
        /// </summary>
        public const byte _MagReadStatusOk = (byte) 'Y';
        public const byte _MagReadStatusWrongInformation = (byte) 'N';
        public const byte _MagReadStatusCannotRead = (byte) 'O';
        #endregion

        /// <summary>
        /// An explicit crt wins; otherwise disableAck true selects a new Crt388 built with true,
        /// and false selects the shared Crt388.Default.
        /// </summary>
        public Crt388CardReader(IDriver driver, TimeSpan timeout, TimeSpan margin = default(TimeSpan), bool owned = true, bool disableAck = false, ICrt crt = null) : base(driver, crt ?? (disableAck ? new Crt388(true) : Crt388.Default), timeout, margin, owned)
        {
            Driver = driver;
        }

        #region Methods: Public

        public override async Task Initialize(CancellationToken cancellationToken)
        {
            await ExecuteAssert(C(0x2F, 0x33, 0x31), cancellationToken).ConfigureAwait(false);
        }

        

        #endregion Methods: Public

        #region Properties

        public override ICrt Crt { get; protected set; }

        public override IDriver Driver { get; protected set; }

        #endregion Properties

        #region Methods

        public override async Task<bool> EjectCard(CancellationToken cancellationToken = default)
        {
            IDataPackage req = Crt.C(_EjectCardCm, _EjectCardPmFrontHolding);
            IDataPackage resp = await Execute(req, cancellationToken).ConfigureAwait(false);
            // A reply whose Cm or Pm differs from the request is not an answer to this eject, so
            // it fails before ST0 is read.
            if (resp.Cm != req.Cm || resp.Pm != req.Pm)
            {
                return false;
            }

            // Example: ST0 'Y' or 'E' gives true, so an empty reader counts as ejected; 'N', 'W'
            // or any other byte gives false.
            byte st0 = resp.St0();
            if (st0 == _EjectStatusNoCard || st0 == _EjectStatusOk)
            {
                return true;
            }

            return false;
        }

        public override async Task<bool> Reload(CancellationToken cancellationToken)
        {
            return await EjectCard(cancellationToken).ConfigureAwait(false);
        }

        public override async Task<bool> ReaderPresent(CancellationToken cancellationToken)
        {
            try
            {
                return await ExecuteOk(C(_ReadSNCm, _ReadSNPm), cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Any exception is passed to OnException and turned into false, so callers see
                // absence rather than an exception.
                OnException(e);
                return false;
            }
        }

        public override async Task<IReadState> ReadTracks(TrackMode mode, TrackSelection trackSelection, CancellationToken cancellationToken = default)
        {
            // An unset mode falls back to binary, the only mode this reader accepts.
            if (mode == default(TrackMode))
            {
                mode = TrackMode.Binary;
            }

            if (mode != TrackMode.Binary)
            {
                throw new NotSupportedException();
            }

            byte pm = trackSelection.ToByteCrt388();
            IDataPackage req = Crt.C(_MagReadMultiCm, pm, _MagReadMultiPdBinary);
            IDataPackage resp = await Execute(req, cancellationToken).ConfigureAwait(false);
            // The first data byte is skipped and the rest holds the track blocks; ToList parses
            // now, yielding readings for tracks 1, 2 and 3 whatever the selection.
            IList<byte> buffer = resp.Sdt.View(1);
            List<ITrackReading> readings = ReplyParserCrt388.ParseReplyInner(TrackMode.Binary, trackSelection, buffer).ToList();
            return new ReadState { Readings = readings };
        }

        #endregion Methods
    }
}
