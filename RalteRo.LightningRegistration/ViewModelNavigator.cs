/*
 * Maps page ids to their view models and shows a page by setting MainViewModel.CurrentViewModel.
 * init must run before any navigation, because it sets MainViewModel and subscribes Navigate to
 * Navigation messages. Pages register themselves under their own ids. Navigate also records the
 * last Navigation so that This can return it as a place to come back to; NavigateSelf switches the
 * view without changing that record.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Controls;

namespace RalteRo.LightningRegistration
{
    static class ViewModelNavigator
    {
        public class Navigation
        {
            public Enum PageId { get; private set; }
            public Navigation(Enum e)
            {
                PageId = e;
            }
        }

        public static MainWindowViewModel MainViewModel { get; set; }

        static Dictionary<Enum, PageViewModelBase> viewModels = new Dictionary<Enum, PageViewModelBase>();

        /// <summary>
        /// Null until the first Navigate call, so This returns null before then.
        /// </summary>
        static Navigation currentNavigation = null;

        public static void init(MainWindowViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            Messenger.Subscribe(typeof(Navigation), (Object e) => {
                return Navigate(e as Navigation);
            });
        }

        public static void Register(Enum e, PageViewModelBase viewModel)
        {
            // Dictionary.Add throws on a duplicate key, so each page id can be registered only
            // once.
            viewModels.Add(e, viewModel);
        }

        public static bool Navigate(Navigation navigation)
        {
            currentNavigation = navigation;
            // The indexer throws KeyNotFoundException for a page id that was never registered.
            MainViewModel.CurrentViewModel = viewModels[navigation.PageId];
            return true;
        }

        public static bool NavigateSelf(PageViewModelBase viewModel)
        {
            // Used by the dialog page, which is shown directly, so currentNavigation keeps
            // pointing at the page to return to.
            MainViewModel.CurrentViewModel = viewModel;
            return true;
        }

        public static Navigation This()
        {
            return currentNavigation;
        }

        public static bool IsCurrent(PageViewModelBase viewModel)
        {
            return MainViewModel.CurrentViewModel == viewModel;
        }
    }
}
