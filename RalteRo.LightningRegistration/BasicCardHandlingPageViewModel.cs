using System;
using RalteRo.LightningReader;

namespace RalteRo.LightningRegistration
{
    /// <summary>
    /// Front page: the simulated reader's readings feed the analyzer.
    /// </summary>
    public class BasicCardHandlingPageViewModel : PageViewModelBase
    {
        private readonly RalteRo.LightningReader.CardReader cardReader = new RalteRo.LightningReader.CardReader();
        private readonly CardAnalyzer cardAnalyzer = new CardAnalyzer();

        public BasicCardHandlingPageViewModel()
        {
            ViewModelNavigator.Register(NavigationPageId.FrontPage, this);
            cardReader.Readings.Subscribe(cardAnalyzer.Update);
#pragma warning disable 4014 // The reader runs for the life of the program.
            cardReader.Run();
#pragma warning restore 4014
        }

        public override void Activate()
        {
            cardAnalyzer.Restart();
        }

        /// <summary>
        /// Hands the current analysis to the create-report page.
        /// </summary>
        public void PublishReport()
        {
            Messenger.Publish(cardAnalyzer.Result);
        }
    }
}
