// Stands in for Sharpnado's TabHostView and TabType. MainTabbedPage.xaml puts BottomTabItems and a
// TabButton straight inside it (so Tabs is its content property), sets TabType="Fixed" and
// ShadowType="None", and binds SelectedIndex two-way to a ViewSwitcher; ServersManagementPage does
// the same from code and adds its tabs with Tabs.Add. The tabs are laid out in one row of equal
// columns; a hidden tab takes no room. SelectedIndex counts only selectable tabs (a TabButton is
// skipped) and is kept in step with the tabs' IsSelected both ways; tapping a tab selects it.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Sharpnado.Presentation.Forms.RenderedViews;
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.CustomViews.Tabs
{
    public enum TabType
    {
        Fixed,
    }

    [ContentProperty(nameof(Tabs))]
    public class TabHostView : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(TabHostView), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TabHostView)b).UpdateSelection());

        public static readonly BindableProperty TabTypeProperty = BindableProperty.Create(
            nameof(TabType), typeof(TabType), typeof(TabHostView), TabType.Fixed);

        public static readonly BindableProperty ShadowTypeProperty = BindableProperty.Create(
            nameof(ShadowType), typeof(ShadowType), typeof(TabHostView), ShadowType.None);

        private readonly Grid _row = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
        private TabItem[] _laidOut = new TabItem[0];

        public TabHostView()
        {
            Tabs.CollectionChanged += OnTabsChanged;
            Content = _row;
        }

        public ObservableCollection<TabItem> Tabs { get; } = new ObservableCollection<TabItem>();

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public TabType TabType
        {
            get => (TabType)GetValue(TabTypeProperty);
            set => SetValue(TabTypeProperty, value);
        }

        public ShadowType ShadowType
        {
            get => (ShadowType)GetValue(ShadowTypeProperty);
            set => SetValue(ShadowTypeProperty, value);
        }

        /// <summary>Called by a tab that became selected (tapped or set): it becomes SelectedIndex.</summary>
        internal void OnTabSelected(TabItem tab)
        {
            var index = Tabs.Where(t => t.IsSelectable).ToList().IndexOf(tab);
            if (index >= 0)
                SelectedIndex = index;
        }

        private void OnTabsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var tab in _laidOut)
            {
                tab.PropertyChanged -= OnTabPropertyChanged;
                tab.Host = null;
            }

            _row.Children.Clear();
            _row.ColumnDefinitions.Clear();
            _laidOut = Tabs.ToArray();
            for (var i = 0; i < _laidOut.Length; i++)
            {
                var tab = _laidOut[i];
                tab.Host = this;
                tab.PropertyChanged += OnTabPropertyChanged;
                _row.ColumnDefinitions.Add(new ColumnDefinition { Width = ColumnWidth(tab) });
                Grid.SetColumn(tab, i);
                _row.Children.Add(tab);
            }

            UpdateSelection();
        }

        private void OnTabPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != IsVisibleProperty.PropertyName)
                return;
            var column = System.Array.IndexOf(_laidOut, sender);
            if (column >= 0)
                _row.ColumnDefinitions[column].Width = ColumnWidth((TabItem)sender);
        }

        private static GridLength ColumnWidth(TabItem tab) => tab.IsVisible ? GridLength.Star : new GridLength(0);

        private void UpdateSelection()
        {
            var index = 0;
            foreach (var tab in Tabs.Where(t => t.IsSelectable))
                tab.IsSelected = index++ == SelectedIndex;
        }
    }
}
