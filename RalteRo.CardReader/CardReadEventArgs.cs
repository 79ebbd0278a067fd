/*
 * Event data that hands the read state of a successful card reading to handlers.
 */
using System;

namespace RalteRo.CardReader
{
    public class CardReadEventArgs : EventArgs
    {
        public IReadState ReadState { get; private set; }

        public CardReadEventArgs(IReadState readState)
        {
            ReadState = readState;
        }
    }
}
