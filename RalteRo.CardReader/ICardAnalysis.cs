/*
 * Accumulates card read states: the driver feeds each successful reading to Update, calls Clear on
 * a card id conflict, and reads Calculate's result.
 */
using System.Threading.Tasks;
using RalteRo.Util;

namespace RalteRo.CardReader
{
    public interface ICardAnalysis
    {
        double CardOffset { get; set; }

        double ConductorCrossSection { get; set; }

        int? CardId { get; set; }

        void Clear();

        Task Update(IReadState readState);

        IAnalysisResult Calculate();

        ICardAnalysis SnapshotReadStates();
    }
}
