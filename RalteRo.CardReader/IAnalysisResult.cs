/*
 * Read-only summary of a card analysis: card id, measurements, confidence, quality, completion and
 * remaining estimates per cohesion, and the read states it was built from.
 */
using System.Collections.Generic;

namespace RalteRo.CardReader
{
    public interface IAnalysisResult
    {
        int? CardId { get; }

        double? Ampere { get; }

        double Confidence { get; }

        double Quality { get; }

        double LowCoComplete { get; }
        double HighCoComplete { get; }

        IEnumerable<IReadState> RawReadStates { get; }

        IList<double> EstimateRemainsLowCo { get; }

        IList<double> EstimateRemainsHighCo { get; }      

        double CardLengthMM { get; }
    }
}
