using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalteRo.LightningRegistration
{
    /// <summary>
    /// Shows the dialogs that are published as UserActionDialog messages. Each message copies its
    /// text, return navigation and results into static fields, makes the first result the default,
    /// and switches the main view to this page. Activate then builds one styled button per text. A
    /// button press stores its paired result, meets the waiting caller at the barrier when there is
    /// one, and navigates back to Bounce.
    /// </summary>
    internal class UserActionDialogPageViewModel : PageViewModelBase
    {
        ViewModelNavigator.Navigation Bounce { get; set; }

        public static Barrier barrier { get; set; }
        static List<Enum> ResultEnums = new List<Enum>();
        public static Enum Result { get; private set; }
        static List<string> ButtonTexts = new List<string>();
        public static string DialogText { get; private set; }
        public ObservableCollection<Button> ButtonList { get; private set; }

        public UserActionDialogPageViewModel()
        {
            UserActionDialog.viewModel = this;
            ViewModelNavigator.Register(NavigationPageId.UserActionDialog, this);
            Messenger.Subscribe(typeof(UserActionDialog), dialog =>
            {
                UserActionDialog d = dialog as UserActionDialog;
                DialogText = d.DialogText.ToString();
                Bounce = d.Bounce;
                // Result stays at the first entry until a button sets another.
                Result = d.ResultEnums[0];
                try
                {
                    // ButtonTexts is emptied in Activate after the buttons are built, while
                    // ResultEnums is cleared and refilled on every message.
                    foreach (var t in d.ButtonTexts)
                        ButtonTexts.Add(t);
                    ResultEnums.Clear();
                    foreach (var t in d.ResultEnums)
                        ResultEnums.Add(t);
                    ViewModelNavigator.NavigateSelf(this);
                }
                catch (Exception)
                {
                };
                return true;
            });
        }

        public override void Activate()
        {
            ButtonList = new ObservableCollection<Button>();
            int i = 0;
            foreach (var txt in ButtonTexts)
            {
                var b = new Button();
                // Copies i so that each command captures its own index; for example, the second
                // button stores ResultEnums[1].
                var j = i;
                ButtonList.Add(b);
                b.Command = new RelayCommand(p =>
                {
                    Result = ResultEnums[j];
                    // For a caller on a background thread, this press is the second party the
                    // barrier waits for, so ShowDialog resumes with Result already set.
                    if (barrier != null)
                        barrier.SignalAndWait();
                    ViewModelNavigator.Navigate(Bounce);
                });
                b.Style = Configuration.Style("RedButtonStyle");
                b.Margin = new Thickness(10, 0, 0, 0);
                b.MinWidth = 130;
                b.Content = txt;
                i++;
            }
            // Only the texts are cleared; ResultEnums stays for the buttons' commands until the
            // next dialog replaces it.
            ButtonTexts.Clear();
        }

        void SetResult(Enum e)
        { }

        /// <summary>
        /// Navigates back without touching Result, so a waiting caller receives the default, which
        /// is the first result.
        /// </summary>
        public ICommand ActionCommand
        {
            get
            {
                return new RelayCommand(parameter =>
                {
                    if (barrier != null)
                        barrier.SignalAndWait();
                    ViewModelNavigator.Navigate(Bounce);
                });
            }
        }
    }
}
