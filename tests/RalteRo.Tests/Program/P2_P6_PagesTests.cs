using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Threading;
using RalteRo.LightningReader;
using RalteRo.LightningRegistration;
using Xunit;

namespace RalteRo.Tests.Program
{
    /// <summary>
    /// The main window's view model as its constructor would join it, less the pages that need WPF:
    /// the licence manager, the front page and the navigator.
    /// </summary>
    public class PagesFixture
    {
        public readonly MainWindowViewModel Main = (MainWindowViewModel)FormatterServices.GetUninitializedObject(typeof(MainWindowViewModel));
        public readonly BasicCardHandlingPageViewModel FrontPage;

        public PagesFixture()
        {
            MainWindowViewModel.LM = new Manager();
            FrontPage = new BasicCardHandlingPageViewModel();
            ViewModelNavigator.init(Main);
        }
    }

    [Collection("Messenger")]
    public class P2_P6_PagesTests : IClassFixture<PagesFixture>
    {
        private readonly PagesFixture pages;

        public P2_P6_PagesTests(PagesFixture pages)
        {
            this.pages = pages;
        }

        [Fact]
        public void P2_FrontPage_CountsCardsFromTheSimulatedReaderAndPublishesTheAnalysis()
        {
            CardAnalysis published = null;
            Messenger.Subscribe<CardAnalysis>(a => { published = a; return true; });

            pages.FrontPage.PublishReport();

            Assert.NotNull(published);
            var clock = Stopwatch.StartNew();
            while (published.CardId == 987 && clock.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(100);
            Assert.True(published.CardId > 987);
            Assert.True(published.Ampere > 0f);
        }

        [Fact]
        public void P6_CardRejected_ShowsTheRejectPageCoveredAndTheRefusedLicenceBlocksTheWayBack()
        {
            var reject = new RejectCardPageViewModel();

            Assert.True(Messenger.Publish(new CardRejected()));
            Assert.Same(reject, pages.Main.CurrentViewModel);
            Assert.Equal("Visible", pages.Main.CoverUpVisibility);
            Assert.Equal(4, pages.Main.CoverUpZIndex);

            reject.CloseCommand.Execute(null);
            Assert.Same(reject, pages.Main.CurrentViewModel);
        }
    }
}
