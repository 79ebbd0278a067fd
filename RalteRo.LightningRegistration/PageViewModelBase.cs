namespace RalteRo.LightningRegistration
{
    /// <summary>
    /// A page shown in the main window; MainWindowViewModel covers the page while Modal is set.
    /// </summary>
    public abstract class PageViewModelBase : ViewModelBase
    {
        public bool Modal { get; set; }

        /// <summary>
        /// Called each time the main window reads the page it shows.
        /// </summary>
        public abstract void Activate();
    }
}
