/*
 * Event arguments carrying a card analysis whose result is calculated on first access and then
 * cached.
 */
using System;

namespace RalteRo.CardReader
{
    public class CardAnalysisUpdatedEventArgs : EventArgs
    {
        public ICardAnalysis CardAnalysis;

        public CardAnalysisUpdatedEventArgs(ICardAnalysis analysis)
        {
            CardAnalysis = analysis;
        }

        private IAnalysisResult _result;
        public IAnalysisResult Result => _result ??= CardAnalysis.Calculate();
    }
}
