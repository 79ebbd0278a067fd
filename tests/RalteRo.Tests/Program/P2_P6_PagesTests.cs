using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using RalteRo.LightningReader;
using RalteRo.LightningRegistration;
using Xunit;

namespace RalteRo.Tests.Program
{
    /// <summary>
    /// The main window's view model as its constructor would join it, less the pages that need WPF:
    /// the front page, the create-report page, the licence manager and the navigator, which shows
    /// the front page first.
    /// </summary>
    public class PagesFixture
    {
        public readonly MainWindowViewModel Main = (MainWindowViewModel)FormatterServices.GetUninitializedObject(typeof(MainWindowViewModel));
        public readonly BasicCardHandlingPageViewModel FrontPage;
        public readonly CreateReportPageViewModel CreatePage;

        public PagesFixture()
        {
            FrontPage = new BasicCardHandlingPageViewModel();
            CreatePage = new CreateReportPageViewModel();
            MainWindowViewModel.LM = new Manager();
            ViewModelNavigator.init(Main);
            Messenger.Publish(new ViewModelNavigator.Navigation(NavigationPageId.FrontPage));
        }

        /// <summary>Publishes a message as the first one that shows a page, as in a newly opened main window.</summary>
        public void ShowFirst(object message)
        {
            typeof(MainWindowViewModel).GetField("firstPageLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Assert.True(Messenger.Publish(message));
        }
    }

    [CollectionDefinition("Messenger")]
    public class MessengerCollection : ICollectionFixture<PagesFixture>
    {
    }

    [Collection("Messenger")]
    public class P2_P6_PagesTests
    {
        private readonly PagesFixture pages;

        public P2_P6_PagesTests(PagesFixture pages)
        {
            this.pages = pages;
        }

        [Fact]
        public void P2_FrontPage_CountsCardsFromTheSimulatedReaderAndPublishesTheAnalysis()
        {
            pages.FrontPage.PublishReport();

            var published = pages.CreatePage.Analysis;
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

            pages.ShowFirst(new CardRejected());
            Assert.Same(reject, pages.Main.CurrentViewModel);
            Assert.Equal("Visible", pages.Main.CoverUpVisibility);
            Assert.Equal(4, pages.Main.CoverUpZIndex);

            reject.CloseCommand.Execute(null);
            Assert.Same(reject, pages.Main.CurrentViewModel);
        }
    }
}
