/*
 * Simulates a card reader that pushes readings to subscribers through an Rx subject. Run starts an
 * endless loop on the thread pool. Each round picks a random side, emits it, and 500 ms later
 * emits the other side. It then waits 500 ms before the next round. Subscribers listen through
 * Readings, which hides the subject, so they cannot push values themselves.
 */
using System;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace RalteRo.LightningReader
{
    public class CardReader
    {
        private Subject<CardData> cardDataSubject = new Subject<CardData>();
        public IObservable<CardData> Readings => cardDataSubject.AsObservable();

        public async Task Run()
        {
            // Run completes once EmitReadings reaches its first await, since an async void method
            // cannot be awaited; the loop never ends.
            await Task.Run(() => 
            {
                EmitReadings();
            }).ConfigureAwait(false);
        }

        private async void EmitReadings()
        {
            var random = new System.Random();
            while (true)
            {
                // random.Next() is never negative, so side is 0 or 1. The toggle then makes each
                // pair hold both sides.
                var side = random.Next() % 2;
                for (int i = 0; i < 2; i++)
                {
                    cardDataSubject.OnNext(new CardData { data = new byte[] { (byte) side } });
                    await Task.Delay(TimeSpan.FromMilliseconds(500)).ConfigureAwait(false);
                    side = (side + 1) % 2;
                }
                await Task.Delay(TimeSpan.FromMilliseconds(500)).ConfigureAwait(false);
            }
        }

        public void ReadOneCard()
        {
            return;
        }
    }

    /// <summary>
    /// As flags, both NeedSide values can be held at once, with a combined value of 3.
    /// </summary>
    [Flags]
    public enum AnalysisProgress
    {
        NeedSide1 = 1,
        NeedSide2 = 2,
        Done = 4
    }
}
