namespace RalteRo.LightningReader
{
    /// <summary>
    /// Message published when a card is rejected; the reject page subscribes to it.
    /// </summary>
    public class CardRejected
    {
    }
}
