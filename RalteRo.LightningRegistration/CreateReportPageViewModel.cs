using RalteRo.LightningReader;

namespace RalteRo.LightningRegistration
{
    public class CreateReportPageViewModel : PageViewModelBase
    {
        private readonly Reporter reporter = new Reporter();

        public CardAnalysis Analysis { get; private set; }

        public CreateReportPageViewModel()
        {
            ViewModelNavigator.Register(NavigationPageId.ReportCreate, this);

            // A published analysis brings this page forward showing it, then the report is made
            // from it, only when the page is really shown (a refused licence blocks navigation).
            Messenger.Subscribe<CardAnalysis>(analysis =>
            {
                Analysis = analysis;
                OnPropertyChanged("Analysis");
                Messenger.Publish(new ViewModelNavigator.Navigation(NavigationPageId.ReportCreate));
                if (ViewModelNavigator.IsCurrent(this))
                    reporter.Generate(analysis);
                return true;
            });
        }

        public override void Activate()
        {
        }
    }
}
