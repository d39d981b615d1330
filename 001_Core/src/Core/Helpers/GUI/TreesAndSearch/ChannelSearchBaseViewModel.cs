using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Core.Helpers.GUI.Utils;
using Core.Helpers.Logging;
using Xamarin.Forms;

namespace Core.Helpers.GUI.TreesAndSearch
{
    /// <summary>
    /// Base of the screens that show the channel tree with a search field above it. Typing puts the
    /// screen in search mode, where the nodes whose names contain the text are listed instead of the
    /// tree; what a tap on a result does is up to the screen.
    /// </summary>
    public abstract class ChannelSearchBaseViewModel : BaseViewModel
    {
        private readonly bool _isCamerasOnlySearch;

        /// <param name="isCamerasOnlySearch">Search lists cameras only; otherwise folders too.</param>
        protected ChannelSearchBaseViewModel(bool isCamerasOnlySearch, ILogger logger)
        {
            _isCamerasOnlySearch = isCamerasOnlySearch;
            Logger = logger;
            TapCommand = new Command(SelectSearchedItem);
        }

        public ILogger Logger { get; }

        /// <summary>
        /// Tap on a search result; the parameter is the SearchedItem.
        /// </summary>
        public ICommand TapCommand { get; }

        /// <summary>
        /// Every node of the tree in display order, hidden ones included.
        /// </summary>
        public List<TreeNodeVm> AllChannels
        {
            get => NotifyPropertyGet(() => AllChannels);
            set
            {
                NotifyPropertySet(() => AllChannels, value);

                // A new tree while searching gets its results from the new nodes.
                if (IsInSearchMode)
                {
                    Search(SearchText);
                }
            }
        }

        public string SearchText
        {
            get => NotifyPropertyGet(() => SearchText);
            set
            {
                NotifyPropertySet(() => SearchText, value);
                Search(value);
            }
        }

        public bool IsInSearchMode
        {
            get => NotifyPropertyGet(() => IsInSearchMode);
            set => NotifyPropertySet(() => IsInSearchMode, value);
        }

        public ObservableCollection<SearchedItem> SearchedItems
        {
            get => NotifyPropertyGet(() => SearchedItems);
            private set => NotifyPropertySet(() => SearchedItems, value);
        }

        protected abstract void SelectSearchedItem(object item);

        /// <summary>
        /// Empty text leaves search mode. Otherwise the match is a case-insensitive substring of the
        /// node's name, in tree order; the header is never listed and a camera that stands in two
        /// folders is listed once.
        /// </summary>
        private void Search(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                IsInSearchMode = false;
                SearchedItems = new ObservableCollection<SearchedItem>();
                return;
            }

            var nodes = AllChannels ?? new List<TreeNodeVm>();
            SearchedItems = nodes
                .OfType<CheckableChannelsTreeNodeVm>()
                .Where(node => node.Level > 0 && !(_isCamerasOnlySearch && node.IsParentNode))
                .Where(node => node.Text != null && node.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                .GroupBy(node => node.ChannelId)
                .Select(group => group.First())
                .Select(node => new SearchedItem(node.ChannelId, node.Text, node.IsParentNode))
                .ToObservableCollection();
            IsInSearchMode = true;
        }
    }
}
