/*
 * Carries a dialog's message, button texts and paired results to UserActionDialogPageViewModel
 * through Messenger. When it is built off the UI thread, it creates a two-party Barrier, so
 * ShowDialog blocks the caller until a button press also reaches the barrier. On the UI thread no
 * barrier is used, and ShowDialog returns whatever Result holds at that moment.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace RalteRo.LightningRegistration
{
    internal class UserActionDialog
    {
        public ViewModelNavigator.Navigation Bounce;

        public enum DefaultResult
        {
            OK
        }
        static public PageViewModelBase viewModel { get; set; }

        public string DialogText { get; set; }
        public List<string> ButtonTexts { get; private set; }
        public List<Enum> ResultEnums { get; private set; }
        public int Result { get; set; }

        public UserActionDialog(string message, List<string> buttonTexts, List<Enum> resultEnums)
        {
            // Each button text pairs with the result at the same index, so the two counts must
            // match.
            if (buttonTexts.Count != resultEnums.Count)
                throw new Exception("Texts and Enums count must match");
            DialogText = message;
            ButtonTexts = buttonTexts;
            // Records the navigation that is current now, so that after a choice the dialog page
            // returns to it.
            Bounce = ViewModelNavigator.This();
            this.ResultEnums = resultEnums;
            if (!MainWindowViewModel.OnUIThread())
            {
                // The barrier is static and shared, so each new dialog replaces the previous one's
                // barrier.
                UserActionDialogPageViewModel.barrier = new Barrier(2);
            }
            else
                UserActionDialogPageViewModel.barrier = null;
        }

        public Enum ShowDialog() 
        {
            Messenger.Publish(this);
            if (!MainWindowViewModel.OnUIThread())
            {
                UserActionDialogPageViewModel.barrier.SignalAndWait();
            }
            return UserActionDialogPageViewModel.Result; 
        }
    }
}
