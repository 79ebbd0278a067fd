/*
 * Guesses a card type, possibly none, and inconsistency validation from analysis.
 */
namespace RalteRo.CardReader.Crt388
{
    public interface ICardConfig
	{
		int? GuessCardType(ICardAnalysis analysis);

		InconsistencyValidation GuessInconsistencyValidation(ICardAnalysis analysis);
	}
}
