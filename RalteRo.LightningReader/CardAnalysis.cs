/*
 * Holds an analysis result: a card id that starts at 987 and an ampere value that starts at zero.
 */
namespace RalteRo.LightningReader
{
    public class CardAnalysis
    {
        public int CardId { get; set; }
        public float Ampere { get; set; }
        
        public CardAnalysis()
        {
            CardId = 987;
            Ampere = 0f;
        }
    }
}
