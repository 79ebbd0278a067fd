using System.Windows;

namespace RalteRo.LightningRegistration
{
    public partial class App : Application
    {
        /// <summary>
        /// The view model is made after the application's resources are loaded, since its pages
        /// look their styles up there.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var window = new MainWindow { DataContext = new MainWindowViewModel() };
            window.Show();
        }
    }
}
