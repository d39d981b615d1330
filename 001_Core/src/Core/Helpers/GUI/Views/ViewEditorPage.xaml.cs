using Core.Helpers.GUI.CommonViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Views
{
    /// <summary>
    /// Страница для создания/редактирования Представления модели модуля
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewEditorPage : BaseContentPage
    {
        #region Public and private fields, properties, constructor

        /// <summary>
        /// Set after the first Appearing so returning to the page later does not jump the list back
        /// to the selection the user scrolled away from.
        /// </summary>
        private bool _isScrolledAfterFirstViewAllocation;

        /// <inheritdoc />
        public ViewEditorPage()
        {
            InitializeComponent();

            // Scrolling is deferred to Appearing because the CollectionView cannot scroll before
            // it is shown.
            Appearing += OnAppearing;
        }

        #endregion


        #region Methods

        /// <summary>
        /// Событие при появлении страницы
        /// </summary>
        private void OnAppearing(object sender, System.EventArgs e)
        {
            if (_isScrolledAfterFirstViewAllocation) return;

            ScrollToSelectedViewItem();
            _isScrolledAfterFirstViewAllocation = true;
        }

        /// <summary>
        /// Событие при изменении выбранного элемента в списке View
        /// </summary>
        private void OnSelectedViewChanged(object sender, SelectionChangedEventArgs e)
        {
            ScrollToSelectedViewItem();
        }

        /// <summary>
        /// Прокрутить список до выбранного View-элемента
        /// </summary>
        private void ScrollToSelectedViewItem()
        {
            // ScrollTo can throw if the item is no longer in ItemsSource or the list has not been
            // laid out yet; a failed scroll is only cosmetic, so exceptions are swallowed.
            try
            {
                // No selection means nothing to reveal; ScrollTo is never called with null.
                if (ViewsStackLayout.SelectedItem == null) return;
                ViewsStackLayout.ScrollTo(ViewsStackLayout.SelectedItem, position: ScrollToPosition.MakeVisible, animate: true);
            }
            catch
            {
                // ignored
            }
        }

        #endregion
    }
}
