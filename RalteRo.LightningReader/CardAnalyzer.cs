/*
 * Tracks which of two card sides have shown up in the readings, then changes the result on each
 * later reading. Update reads the first byte of each reading. A 0 clears NeedSide1 and a 1 clears
 * NeedSide2. Once both are cleared, every further call adds one to CardId and 5 to Ampere. Restart
 * sets both flags again but keeps the accumulated result.
 */
using System.Linq;

namespace RalteRo.LightningReader
{
    public class CardAnalyzer
    {
        public AnalysisProgress Progress { get; set; }
        
        public CardAnalysis Result { get; set; }

        public CardAnalyzer() 
        {
            // Result has no initializer, so it is still null here and a new CardAnalysis is always
            // created.
            if (Result == null) Result = new CardAnalysis();
            Progress = AnalysisProgress.NeedSide1 | AnalysisProgress.NeedSide2;
        }

        public void Restart()
        {
            Progress = AnalysisProgress.NeedSide1 | AnalysisProgress.NeedSide2;
        }

        public void Update(CardData cardData)
        {
            // Data needs at least one byte, since bytes[0] is read below.
            byte[] bytes = cardData.data.ToArray();

            // Example: readings 0, then 1, then any third reading take CardId from 987 to 988 and
            // Ampere from 0 to 5.
            if (!Progress.HasFlag(AnalysisProgress.NeedSide1)
                && !Progress.HasFlag(AnalysisProgress.NeedSide2))
            {
                Result.CardId++;
                Result.Ampere += 5f;
                return;
            }

            // Side 1
            if (bytes[0] == 0 && Progress.HasFlag(AnalysisProgress.NeedSide1))
            {
                // Subtracting clears the bit only because HasFlag has just confirmed that it is
                // set.
                Progress -= AnalysisProgress.NeedSide1;
            }

            // Side 2
            if (bytes[0] == 1 && Progress.HasFlag(AnalysisProgress.NeedSide2))
            {
                Progress -= AnalysisProgress.NeedSide2;
            }
        }
    }
}
