/*
 * Card config that picks the card type from the card id range and returns its
 * InconsistencyValidation setting for every card.
 */
namespace RalteRo.CardReader.Crt388
{
    public class SimpleCardConfig : ICardConfig
    {
        public static SimpleCardConfig Default = new SimpleCardConfig();
        public static InconsistencyValidation DefaultInconsistencyValidation = InconsistencyValidation.Ok;
        public InconsistencyValidation InconsistencyValidation { get; set; }

        public SimpleCardConfig(InconsistencyValidation? inconsistencyValidation = null)
        {
            // A null argument takes the static default as it stands at construction time.
            InconsistencyValidation = inconsistencyValidation ?? DefaultInconsistencyValidation;
        }

        public int? GuessCardType(ICardAnalysis analysis)
        {
            var cardId = analysis.CardId;
            // Ids 1 to 200000 give type 0, 200001 to 9999998 give type 1; zero, negatives and
            // 9999999 upward give null.
            if (cardId > 0 && cardId <= 200000) return 0;
            if (cardId > 200000 && cardId < 9999999) return 1;
            return null;
        }

        public InconsistencyValidation GuessInconsistencyValidation(ICardAnalysis analysis)
        {
            return InconsistencyValidation;
        }
    }
}
