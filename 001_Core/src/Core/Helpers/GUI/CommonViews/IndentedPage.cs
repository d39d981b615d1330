using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    /// <summary>
    /// Page that shows EmbeddedContent in a scrolling column. On a screen wider than MinWidth the
    /// column keeps MinWidth and is centred; on a narrower one, or without MinWidth, it takes the
    /// whole width.
    /// </summary>
    public class IndentedPage : BaseContentPage
    {
        public static readonly BindableProperty MinWidthProperty = BindableProperty.Create(nameof(MinWidth), typeof(double), typeof(IndentedPage), 0d, propertyChanged: OnMinWidthChanged);
        public static readonly BindableProperty EmbeddedContentProperty = BindableProperty.Create(nameof(EmbeddedContent), typeof(View), typeof(IndentedPage), default(View), propertyChanged: OnEmbeddedContentChanged);

        private const double VerticalIndent = 16;

        private readonly ContentView _column;

        public IndentedPage()
        {
            _column = new ContentView { Padding = new Thickness(0, VerticalIndent) };
            Content = new ScrollView { Content = _column };
        }

        public double MinWidth
        {
            get => (double)GetValue(MinWidthProperty);
            set => SetValue(MinWidthProperty, value);
        }

        public View EmbeddedContent
        {
            get => (View)GetValue(EmbeddedContentProperty);
            set => SetValue(EmbeddedContentProperty, value);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            UpdateIndent(width);
        }

        /// <summary>
        /// Example: MinWidth 450 on a 1000 wide screen leaves 275 on each side.
        /// </summary>
        private void UpdateIndent(double width)
        {
            var side = MinWidth > 0 && width > MinWidth ? (width - MinWidth) / 2 : 0;
            _column.Padding = new Thickness(side, VerticalIndent);
        }

        private static void OnMinWidthChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var page = (IndentedPage)bindable;
            if (page.Width > 0)
            {
                page.UpdateIndent(page.Width);
            }
        }

        private static void OnEmbeddedContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((IndentedPage)bindable)._column.Content = (View)newValue;
        }
    }
}
