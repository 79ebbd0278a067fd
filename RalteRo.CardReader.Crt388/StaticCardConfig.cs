/*
 * Card config that ignores the analysis and returns the card type and inconsistency validation it
 * holds; both are settable, so a change applies to later guesses.
 */
namespace RalteRo.CardReader.Crt388
{
    public class StaticCardConfig : ICardConfig
    {
        /// <summary>
        /// Same as the constructor; a null card type makes GuessCardType return null.
        /// </summary>
        public static StaticCardConfig OfType(int? cardType, InconsistencyValidation inconsistencyValidation)
        {
            return new StaticCardConfig(cardType, inconsistencyValidation);
        }

        public StaticCardConfig(int? cardType, InconsistencyValidation inconsistencyValidation)
        {
            CardType = cardType;
            InconsistencyValidation = inconsistencyValidation;
        }

        public InconsistencyValidation InconsistencyValidation { get; set; }

        public int? CardType { get; set; }

        public int? GuessCardType(ICardAnalysis analysis)
        {
            return CardType;
        }

        public InconsistencyValidation GuessInconsistencyValidation(ICardAnalysis analysis)
        {
            return InconsistencyValidation;
        }
    }
}
