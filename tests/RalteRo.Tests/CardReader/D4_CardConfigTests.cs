/*
 * Checks how card configs pick a card type and an inconsistency handling from an analysis.
 */
using RalteRo.CardReader;
using RalteRo.CardReader.Crt388;
using Xunit;

namespace RalteRo.Tests.CardReader
{
    public class D4_CardConfigTests
    {
        /// <summary>
        /// SimpleCardConfig maps ids 1 to 200000 to type 0 and 200001 to 9999998 to type 1. An id
        /// of 0, an id of 9999999 or no id gives no type, and validation defaults to Ok.
        /// </summary>
        [Theory]
        [InlineData(1, 0)]
        [InlineData(200000, 0)]
        [InlineData(200001, 1)]
        [InlineData(9999998, 1)]
        [InlineData(9999999, null)]
        [InlineData(0, null)]
        [InlineData(null, null)]
        public void D4_SimpleCardConfig_TypeByCardId(int? cardId, int? type)
        {
            var config = new SimpleCardConfig();
            var analysis = new TestAnalysis { CardId = cardId };
            Assert.Equal(type, config.GuessCardType(analysis));
            Assert.Equal(InconsistencyValidation.Ok, config.GuessInconsistencyValidation(analysis));
        }

        [Fact]
        public void D4_StaticCardConfig_SameForEveryCard()
        {
            // StaticCardConfig returns the same type and validation for any analysis.
            // SimpleCardConfig takes its validation from its constructor.
            var config = StaticCardConfig.OfType(3, InconsistencyValidation.Reject);
            Assert.Equal(3, config.GuessCardType(new TestAnalysis { CardId = 500000 }));
            Assert.Equal(InconsistencyValidation.Reject, config.GuessInconsistencyValidation(new TestAnalysis()));
            Assert.Equal(InconsistencyValidation.Warn, new SimpleCardConfig(InconsistencyValidation.Warn).GuessInconsistencyValidation(new TestAnalysis()));
        }
    }
}
