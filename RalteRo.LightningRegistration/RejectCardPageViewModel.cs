/*
 * Shows the rejected-card page. It registers with the navigator under RejectCard, and when a
 * CardRejected message is published it navigates to itself and reports the message as handled; its
 * close command returns to the front page.
 */
using System.Windows.Input;
using RalteRo.LightningReader;

namespace RalteRo.LightningRegistration
{
    public class RejectCardPageViewModel : PageViewModelBase
    {
        public PageViewModelBase CurrentView { get; set; }

        public RejectCardPageViewModel()
        {
            CurrentView = this;

            ViewModelNavigator.Register(NavigationPageId.RejectCard, this);

            // Messenger allows one subscription per type, so a second instance would throw here.
            Messenger.Subscribe<CardRejected>(cardRejected =>
            {
                ViewModelNavigator.NavigateSelf(this);
                return true;
            });
        }

        public override void Activate()
        {
        }

        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand(
                    parameter =>
                        {
                            Messenger.Publish(new ViewModelNavigator.Navigation(NavigationPageId.FrontPage));
                        });
            }
        }
    }
}
