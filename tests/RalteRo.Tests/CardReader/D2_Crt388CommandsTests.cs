/*
 * Runs Crt388CardReader against the simulated Crt388Device. It covers track reads with their
 * payloads and parsed card id, ejecting and reloading, presence checks with and without the ACK
 * handshake, and disposal of the driver. The device's Insert, Fault, Ack and CardIn members set up
 * or inspect the simulated card slot.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RalteRo.CardReader;
using RalteRo.CardReader.Crt388;
using Xunit;
using Device = Crt388Device.Crt388Device;

namespace RalteRo.Tests.CardReader
{
    public class D2_Crt388CommandsTests
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test starts with a fresh simulated
        /// device.
        /// </summary>
        private readonly Device _device = new Device { ReadTimeout = TimeSpan.FromMilliseconds(200) };
        private Crt388CardReader Reader() => new Crt388CardReader(_device, TimeSpan.FromSeconds(1));

        [Fact]
        public async Task D2_ReadTracks_OfAnInsertedCard()
        {
            var reader = Reader();
            await reader.Initialize(default);
            Assert.True(_device.Initialized);
            var track2 = Cards.Track2("<7=123456<7");
            // Track 1 gets no content, so its reading comes back with a null payload.
            _device.Insert(null, track2, Cards.Bytes(40));

            var state = await reader.ReadTracks(TrackMode.Binary, TrackSelection.All);
            Assert.True(state.Success);
            Assert.Equal(new[] { 1, 2, 3 }, state.Readings.Select(r => r.Track));
            Assert.Null(state[1].Payload);
            Assert.Equal(track2, state[2].Payload);
            Assert.Equal(Cards.Bytes(40), state[3].Payload);
            // The card id 123456 is parsed from the track 2 symbols "<7=123456<7".
            Assert.Equal(123456, state.Parse().CardId);

            // Selecting only track 3 leaves track 2 unread, so its payload is null.
            state = await reader.ReadTracks(TrackMode.Default, TrackSelection.Track3);
            Assert.Null(state[2].Payload);
            Assert.Equal(Cards.Bytes(40), state[3].Payload);
            // Ascii mode is refused with NotSupportedException.
            await Assert.ThrowsAsync<NotSupportedException>(() => reader.ReadTracks(TrackMode.Ascii, TrackSelection.All));
        }

        [Fact]
        public async Task D2_EjectCard_YesNoCardAndNegative()
        {
            var reader = Reader();
            _device.Insert(Cards.Bytes(4), null, null);
            Assert.True(await reader.EjectCard());
            Assert.False(_device.CardIn);
            Assert.True(await reader.Reload(default));
            // With the card ejected, a read reports no success rather than throwing.
            Assert.False((await reader.ReadTracks(TrackMode.Binary, TrackSelection.All)).Success);
            // A set Fault makes the device refuse the command, so EjectCard returns false.
            _device.Fault = "10";
            Assert.False(await reader.EjectCard());
        }

        private class CountingDriver : IDriver
        {
            public int Disposed;
            public Task<int> ReadAsync(byte[] buffer, int index, int count, System.Threading.CancellationToken cancellationToken) => Task.FromResult(0);
            public Task WriteAsync(byte[] buffer, int index, int count, System.Threading.CancellationToken cancellationToken) => Task.FromResult(0);
            public void Dispose() => Disposed++;
        }

        [Fact]
        public void D2_DisposingAReaderDisposesTheDriverItOwns()
        {
            var owned = new CountingDriver();
            var reader = new Crt388CardReader(owned, TimeSpan.FromSeconds(1));
            // Calling Dispose a second time does not dispose the owned driver again.
            reader.Dispose();
            reader.Dispose();
            Assert.Equal(1, owned.Disposed);

            var lent = new CountingDriver();
            // With owned: false the reader leaves the driver undisposed.
            new Crt388CardReader(lent, TimeSpan.FromSeconds(1), owned: false).Dispose();
            Assert.Equal(0, lent.Disposed);
        }

        [Fact]
        public async Task D2_ReaderPresentAndRefusedInitialize()
        {
            var reader = Reader();
            Assert.True(await reader.ReaderPresent(default));
            var noAck = new Device { Ack = false, ReadTimeout = TimeSpan.FromMilliseconds(200) };
            // disableAck lets the reader see a device that sends no ACK as present.
            Assert.True(await new Crt388CardReader(noAck, TimeSpan.FromSeconds(1), disableAck: true).ReaderPresent(default));
            // A faulted device makes ReaderPresent false and makes Initialize throw
            // InvalidDataException.
            _device.Fault = "10";
            Assert.False(await reader.ReaderPresent(default));
            await Assert.ThrowsAsync<InvalidDataException>(() => reader.Initialize(default));
        }
    }
}
