/*
 * Tests AbstractCardAnalysis through TestAnalysis, a minimal subclass that supplies a fixed
 * lightning estimate built from the reading count and the cohesion groups. Read states are fed in
 * order through Update, after which the tests check the card-id vote, the grouping of readings by
 * cohesion and the values Calculate derives from the estimate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalteRo.CardReader;
using Xunit;

namespace RalteRo.Tests.CardReader
{
    /// <summary>The caller's part: EstimateLightning, here from the cohesion groups.</summary>
    public class TestAnalysis : AbstractCardAnalysis
    {
        public TestAnalysis(IList<Reading> readings = null) : base(readings: readings) { }

        /// <summary>
        /// ToList copies the current readings into a new list, so readings added to this analysis
        /// later do not show up in the snapshot.
        /// </summary>
        public override ICardAnalysis SnapshotReadStates() => new TestAnalysis(Readings.ToList());

        public ILookup<bool?, Reading> Groups() => ResultsByHighCohesion();

        protected override LightningEstimate EstimateLightning(IEnumerable<Reading> readings)
        {
            // Estimate is the number of readings passed in, and each group's lengths are the Count
            // values of its readings, so Calculate's outputs can be traced back to the counts
            // given in the tests.
            var groups = ResultsByHighCohesion();
            return new LightningEstimate
            {
                Estimate = readings.Count(),
                ConfidenceIntervalLowerLimit = 1,
                ConfidenceIntervalUpperLimit = 5,
                CardLength = 100,
                HiCoLengths = groups[true].Select(r => (double)r.Count).ToList(),
                LoCoLength = groups[false].Select(r => (double)r.Count).ToList()
            };
        }
    }

    public class C2_CardAnalysisTests
    {
        private static async Task<TestAnalysis> Analysis(params IReadState[] states)
        {
            var a = new TestAnalysis();
            foreach (var s in states) await a.Update(s);
            return a;
        }

        [Fact]
        public async Task C2_CardIdVote_ExplicitIdWins_ClearResets()
        {
            // Card 7 is read twice and card 5 once, while the failed read carries no id, so the
            // vote is expected to settle on 7.
            var a = await Analysis(Cards.Card(5), Cards.Card(7), Cards.State(null), Cards.Card(7));
            Assert.Equal(7, a.CardId);
            // An id set explicitly is expected to override the vote, and Clear is expected to drop
            // both that id and every stored reading.
            a.CardId = 9;
            Assert.Equal(9, a.CardId);
            a.Clear();
            Assert.Null(a.CardId);
            Assert.Empty(a.Calculate().RawReadStates);
        }

        [Fact]
        public async Task C2_CohesionGroups_HighLowUndefined()
        {
            // The expected groups show that a reading is not grouped by its own cohesion alone:
            // the failed read of count 60 ends up in the low group, while the high-cohesion read
            // of count 10 ends up in the undefined group.
            var a = await Analysis(Cards.Card(1, true, 100), Cards.Card(1, true, 100),
                Cards.Card(1, false, 90), Cards.State(null, 60), Cards.State(null, 80), Cards.Card(1, true, 10));
            var groups = a.Groups();
            Assert.Equal(new[] { 100, 100 }, groups[true].Select(r => r.Count));
            Assert.Equal(new[] { 90, 60 }, groups[false].Select(r => r.Count));
            Assert.Equal(new[] { 80, 10 }, groups[null].Select(r => r.Count));
        }

        [Fact]
        public async Task C2_Calculate_ResultAndFrozenId()
        {
            var a = await Analysis(Cards.Card(7, true, 80), Cards.Card(7, false, 40));
            var r = a.Calculate();
            Assert.Equal(7, r.CardId);
            Assert.Equal(2, r.Ampere);
            Assert.Equal(2, r.Confidence);
            // With a CardLength of 100, the high group's single length of 80 matches the expected
            // 0.8, and the low group's length of 40 matches 0.4.
            Assert.Equal(.8, r.HighCoComplete, 6);
            Assert.Equal(.4, r.LowCoComplete, 6);
            Assert.Equal(2, r.RawReadStates.Count());

            // Two readings of card 5 tie the vote at two each, yet the id is expected to stay 7.
            await a.Update(Cards.Card(5));
            await a.Update(Cards.Card(5));
            Assert.Equal(7, a.Calculate().CardId);
        }
    }
}
