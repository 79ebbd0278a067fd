/*
 * Lets a read state be parsed with readState.Parse(), which returns null for a null state.
 */
namespace RalteRo.CardReader
{
    public static class CardReadInfoExtensions
    {
        public static ICardReadInfo Parse(this IReadState readState)
        {
            if (readState == null) return null;
            return CardReadInfo.Parse(readState);
        }
    }
}
