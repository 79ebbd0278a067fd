/*
 * Event data that pairs the card analysis with the exception raised while reading a card.
 */
using System;

namespace RalteRo.CardReader
{
    public class CardAnalysisExceptionEventArgs : CardAnalysisUpdatedEventArgs
    {

        public Exception Exception { get; private set; }

        public CardAnalysisExceptionEventArgs(ICardAnalysis analysis, Exception exception) : base(analysis)
        {
            Exception = exception;
        }
    }
}
