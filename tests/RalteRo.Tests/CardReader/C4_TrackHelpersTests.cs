/*
 * Checks the byte each track mode maps to and how TrackSelection flags enumerate to track numbers.
 * Combined flags come out in ascending order, None gives nothing and All counts three.
 */
using System.Linq;
using RalteRo.CardReader;
using Xunit;

namespace RalteRo.Tests.CardReader
{
    public class C4_TrackHelpersTests
    {
        [Fact]
        public void C4_TrackModeAndSelection()
        {
            Assert.Equal(0x31, TrackMode.Default.ToByte());
            Assert.Equal(0x30, TrackMode.Ascii.ToByte());
            // Track3 is combined before Track1, yet the numbers still come out ascending as 1, 3.
            Assert.Equal(new[] { 1, 3 }, (TrackSelection.Track3 | TrackSelection.Track1).EnumerateTrack());
            Assert.Equal(new[] { 2, 3 }, TrackSelection.Track2And3.EnumerateTrack());
            Assert.Empty(TrackSelection.None.EnumerateTrack());
            Assert.Equal(3, TrackSelection.All.Count());
        }
    }
}
