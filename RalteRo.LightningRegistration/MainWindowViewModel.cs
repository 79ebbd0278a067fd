/*
 * Drives the main window by holding the current page view model and setting the visibility and
 * stacking order of a cover layer and a button layer. Those settings come from the page's Modal
 * flag and from LM.Verify(). The constructor records the UI thread, creates the page view models
 * and the static Manager LM, hands itself to ViewModelNavigator and publishes a navigation to the
 * front page. It then starts a background query against the report archive, so a missing or
 * unreachable database is reported at start-up through AlertMissingDb.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using RalteRo.LightningReader;
using System.Threading;

namespace RalteRo.LightningRegistration
{
    public class MainWindowViewModel : ViewModelBase
    {
        private PageViewModelBase _currentViewModel;
        /// <summary>
        /// Static, so every instance shares it; once any page has been accepted, later page changes
        /// are dropped while LM.Verify() returns false.
        /// </summary>
        private static bool firstPageLoaded = false;

        public PageViewModelBase CurrentViewModel
        {
            get
            {
                // Activate runs on every read, so each binding refresh repeats the page's
                // activation work; the field must be set before the first read or this throws.
                _currentViewModel.Activate();

                return _currentViewModel;
            }
            set
            {
                bool verified = LM.Verify();
                // The first page is always accepted, even when verification fails, so the window
                // has content.
                if (firstPageLoaded && !verified)
                    return;

                _currentViewModel = value;
                CoverUpVisibility = value.Modal || !verified ? "Visible" : "Hidden";

                // Unverified puts the cover at 4 above the buttons at 0; verified non-modal puts
                // the buttons at 4 above the cover at 1; a modal page puts the cover at 2 above
                // the buttons at 0.
                if (!verified)
                {
                    CoverUpZIndex = 4;
                    ButtonsZIndex = 0;
                }
                else if (!value.Modal)
                {
                    CoverUpZIndex = 1;
                    ButtonsZIndex = 4;
                }
                else
                {
                    CoverUpZIndex = 2;
                    ButtonsZIndex = 0;
                }
                firstPageLoaded = true;
                OnPropertyChanged("CurrentViewModel");
            }
        }

        private double _ButtonsZIndex;
        public double ButtonsZIndex
        {
            get { return _ButtonsZIndex; }
            set
            {
                _ButtonsZIndex = value;
                OnPropertyChanged("ButtonsZIndex");
            }
        }       

        private double _CoverUpZIndex;
        public double CoverUpZIndex
        {
            get { return _CoverUpZIndex; }
            set
            {
                _CoverUpZIndex = value;                
                OnPropertyChanged("CoverUpZIndex");
            }
        }

        private string _CoverUpVisibility;
        public string CoverUpVisibility
        {
            get { return _CoverUpVisibility; }
            set
            {
                _CoverUpVisibility = value;
                OnPropertyChanged("CoverUpVisibility");
            }
        }

        public ICommand OpenArchiveCommand
        {
            get
            {
                return new RelayCommand(
                param =>
                    {
                        Messenger.Publish(new ViewModelNavigator.Navigation(NavigationPageId.ReportShow));
                    },
                    param => true);
            }
        }

        /// <summary>
        /// Works only while the current page is a BasicCardHandlingPageViewModel; with any other
        /// page the cast throws InvalidCastException.
        /// </summary>
        public ICommand CreateReportCommand
        {
            get
            {
                return new RelayCommand(
                param =>
                {
                    ((BasicCardHandlingPageViewModel) _currentViewModel).PublishReport();
                });
            }
        }

        private static Thread _UIThread;
        public static Manager LM;

        /// <summary>
        /// Compares against the thread stored by the most recently constructed MainWindowViewModel.
        /// </summary>
        public static bool OnUIThread()
        {
            return Thread.CurrentThread == _UIThread;
        }

        public MainWindowViewModel()
        {
            ButtonsZIndex = 0;

            _UIThread = Thread.CurrentThread;
            var nav = new System.Collections.Generic.List<ViewModelBase>() {
                new UserActionDialogPageViewModel(),
                new BasicCardHandlingPageViewModel(),
                new CreateReportPageViewModel(),
                new ReportArchivePageViewModel(),
                new RejectCardPageViewModel(),
            };

            // LM must exist before anything assigns CurrentViewModel, because the setter calls
            // LM.Verify().
            LM = new Manager();
            ViewModelNavigator.init(this);
            Messenger.Publish(new ViewModelNavigator.Navigation(NavigationPageId.FrontPage));

#pragma warning disable 4014 // Call is not awaited (we want to return immediately).
            Task.Run(() =>
            {
                dbLoad();
            });
#pragma warning restore 4014
        }

        public static void AlertMissingDb(Exception ex)
        {
            // Shows the box on the active desktop with no owner window; dbLoad calls this from a
            // background thread.
            System.Windows.MessageBox.Show($@"
The application could not open its database. Rerun setup.exe and choose 'Repair'. See details below.

This is usually because the .msi installer was run instead of the setup.exe,
which means the required SqlLocalDb.msi is not installed, as that happens
in a pre-installation step.

If that action does not fix the problem, please report the error details below in an email.
Press Control-C to copy the entire content to clipboard.

{ex}", "Unable to open Database", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, System.Windows.MessageBoxOptions.DefaultDesktopOnly);
        }

        private void dbLoad()
        {
            try
            {
                using (var context = new ReportArchiveContext())
                {
                    // The result is discarded; enumerating it makes the context connect and read
                    // the Reports table, so a failure is caught and reported here instead of being
                    // lost in the unawaited task.
                    context.Reports
                        .Select(r => r.Ampere == null).ToList();
                }
            }
            catch (Exception ex)
            {
                AlertMissingDb(ex);
            }
        }
    }
}
