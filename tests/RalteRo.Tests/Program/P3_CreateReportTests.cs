/*
 * Checks that the create-report command, with a licence that does not verify, keeps the front page
 * and writes no test.docx. The shared page fixture still holds an analysis.
 */
using System.IO;
using RalteRo.LightningRegistration;
using Xunit;

namespace RalteRo.Tests.Program
{
    [Collection("Messenger")]
    public class P3_CreateReportTests
    {
        private readonly PagesFixture pages;

        public P3_CreateReportTests(PagesFixture pages)
        {
            this.pages = pages;
        }

        [Fact]
        public void P3_CreateReport_WithTheRefusedLicenceStaysOnTheFrontPageAndMakesNoReport()
        {
            // Removes a file left by an earlier run, so the final check can only see one made now.
            File.Delete("test.docx");
            pages.ShowFirst(new ViewModelNavigator.Navigation(NavigationPageId.FrontPage));

            pages.Main.CreateReportCommand.Execute(null);

            Assert.NotNull(pages.CreatePage.Analysis);
            Assert.Same(pages.FrontPage, pages.Main.CurrentViewModel);
            Assert.False(File.Exists("test.docx"));
        }
    }
}
