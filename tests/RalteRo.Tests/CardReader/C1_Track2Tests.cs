/*
 * Checks how CardReadInfo turns a track-2 payload, built by Cards.Track2, into a card id and a
 * cohesion level, parsed either directly or through a read state. The assertions fix which sample
 * payloads give high, low or undefined cohesion, that a parity error drops the id only when no
 * clean copy of it remains, and that a missing payload or read state gives nulls instead of
 * throwing.
 */
using RalteRo.CardReader;
using Xunit;

namespace RalteRo.Tests.CardReader
{
    public class C1_Track2Tests
    {
        [Fact]
        public void C1_Parse_GivesCardIdAndCohesion()
        {
            var high = CardReadInfo.Parse(Cards.State(Cards.Track2("<7=123456<7=123456<7")));
            Assert.Equal(123456, high.CardId);
            Assert.True(high.HighCohesion);

            var low = CardReadInfo.ParseTrack2(Cards.Track2("<70654321<7"));
            Assert.Equal(CardReadInfo.Cohesion.Low, low.Cohesion);
            Assert.Equal(654321, low.CardId);

            var other = CardReadInfo.ParseTrack2(Cards.Track2("<75000042<7"));
            Assert.Equal(CardReadInfo.Cohesion.Undefined, other.Cohesion);
            Assert.Equal(42, other.CardId);
        }

        [Fact]
        public void C1_ParityError_LosesTheIdUnlessAnotherCopyIsClean()
        {
            var bad = CardReadInfo.ParseTrack2(Cards.Track2("<70123456<7", badParityAt: 5));
            Assert.Equal(CardReadInfo.Cohesion.Low, bad.Cohesion);
            Assert.Null(bad.CardId);

            // The payload holds two copies of the id and only one of them carries the parity
            // error, so the clean copy still yields 123456.
            var mixed = CardReadInfo.ParseTrack2(Cards.Track2("<70123456<70123456<7", badParityAt: 5));
            Assert.Equal(123456, mixed.CardId);
        }

        [Fact]
        public void C1_NoPayload_GivesNoIdAndUndefined()
        {
            Assert.Equal(CardReadInfo.Cohesion.Undefined, CardReadInfo.ParseTrack2(null).Cohesion);
            var info = Cards.State(null).Parse();
            Assert.Null(info.CardId);
            Assert.Null(info.HighCohesion);
            // Parse is expected to give null for a null read state; a call on a null reference can
            // only do that if Parse is an extension method.
            Assert.Null(((IReadState)null).Parse());
        }
    }
}
