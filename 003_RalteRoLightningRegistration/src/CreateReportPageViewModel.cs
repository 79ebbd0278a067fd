namespace RalteRo.LightningRegistration
{
    public class CreateReportPageViewModel : PageViewModelBase
    {
        public CreateReportPageViewModel()
        {
            ViewModelNavigator.Register(NavigationPageId.ReportCreate, this);
        }

        public override void Activate()
        {
        }
    }
}
