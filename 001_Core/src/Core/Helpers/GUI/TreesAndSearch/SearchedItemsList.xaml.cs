/*
 * A Xamarin.Forms view, with its layout compiled from XAML, that exposes a bindable ListOfItems
 * collection of SearchedItem values.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.TreesAndSearch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchedItemsList : ContentView
    {
        /// <summary>
        /// Registered as an attached property with a null default, so ListOfItems stays null until
        /// a collection is set or bound.
        /// </summary>
        public static readonly BindableProperty ListOfItemsProperty = BindableProperty.CreateAttached(
            nameof(ListOfItems), typeof(ObservableCollection<SearchedItem>), typeof(SearchedItemsList), null, BindingMode.Default);
        public ObservableCollection<SearchedItem> ListOfItems
        {
            get => (ObservableCollection<SearchedItem>)GetValue(ListOfItemsProperty);
            set => SetValue(ListOfItemsProperty, value);
        }

        /// <summary>
        /// Builds the XAML-defined content.
        /// </summary>
        public SearchedItemsList() => InitializeComponent();
    }
}
