/*
 * Checks the read-mode byte each reader model uses for a track selection, and the accessors on
 * DataPackage.
 */
using System;
using System.Linq;
using RalteRo.CardReader;
using RalteRo.CardReader.Crt388;
using Xunit;

namespace RalteRo.Tests.CardReader
{
    public class D5_HelpersTests
    {
        /// <summary>
        /// The two models agree except for tracks 2 and 3 and tracks 1 and 3, where the digits 5
        /// and 6 are swapped.
        /// </summary>
        [Theory]
        [InlineData(TrackSelection.All, '7', '7')]
        [InlineData(TrackSelection.Track1And2, '4', '4')]
        [InlineData(TrackSelection.Track2And3, '5', '6')]
        [InlineData(TrackSelection.Track1And3, '6', '5')]
        [InlineData(TrackSelection.Track2, '2', '2')]
        [InlineData(TrackSelection.None, '0', '0')]
        public void D5_TrackSelectionToReadMode(TrackSelection tracks, char crt388, char crt310)
        {
            Assert.Equal((byte)crt388, tracks.ToByteCrt388());
            Assert.Equal((byte)crt310, tracks.ToByteCrt310());
        }

        [Fact]
        public void D5_DataPackageExtensionsAndViews()
        {
            // With Sdt 5,6,7,8,9, St0 and E1 read the first two bytes and Data views the rest,
            // 7,8,9. Index 3 is past that view. A package without Sdt gives no Data.
            var p = new DataPackage((byte)'N', 1, 2, new byte[] { 5, 6, 7, 8, 9 });
            Assert.True(p.IsAbNormalReturn());
            Assert.Equal(5, p.St0());
            Assert.Equal(6, p.E1());
            var data = p.Data();
            Assert.Equal(new byte[] { 7, 8, 9 }, data.ToArray());
            Assert.Equal(9, data[2]);
            Assert.Throws<IndexOutOfRangeException>(() => data[3]);
            Assert.Null(new DataPackage(null, 1, 2, null).Data());
            Assert.Same(p, p.IsOk(Crt388.Default, Crt388.Default.C(3, 4)));
        }
    }
}
