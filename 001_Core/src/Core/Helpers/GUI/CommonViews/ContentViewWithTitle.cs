/*
 * Wraps whatever Content a tab sets in a header row by installing a code-built ControlTemplate.
 * The template's factory, CreateLayout, makes the header and a ContentPresenter. The header's
 * controls bind through TemplatedParent to Title and TitleContent, so later changes to either
 * property flow into the header once the template is applied.
 */
using Core.Helpers.GUI.Styles;
using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    /// <summary>
    /// A tab's view with its own header, for tabs shown without a navigation bar: Title on the
    /// left, TitleContent (the tab's buttons) on the right, the view's Content below them.
    /// </summary>
    public class ContentViewWithTitle : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ContentViewWithTitle), default(string));
        public static readonly BindableProperty TitleContentProperty = BindableProperty.Create(nameof(TitleContent), typeof(View), typeof(ContentViewWithTitle), default(View));

        public ContentViewWithTitle()
        {
            // The factory is called for each instance the template is applied to, so every view
            // gets its own header controls even though CreateLayout is static.
            ControlTemplate = new ControlTemplate(CreateLayout);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public View TitleContent
        {
            get => (View)GetValue(TitleContentProperty);
            set => SetValue(TitleContentProperty, value);
        }

        /// <summary>
        /// The header row and, under it, the presenter that shows Content.
        /// </summary>
        private static object CreateLayout()
        {
            var title = new Label
            {
                FontSize = FontSizes.Title24,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Center
            };
            // Dynamic resources track the app's current resource dictionaries, so a change of
            // theme restyles the title without rebuilding the template.
            title.SetDynamicResource(StyleProperty, "BoldLabelStyle");
            title.SetDynamicResource(Label.TextColorProperty, "Dark100");
            // TemplatedParent resolves to the ContentViewWithTitle using this template, which is
            // how a static factory can bind to one instance's Title.
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: RelativeBindingSource.TemplatedParent));

            var titleContent = new ContentView
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            titleContent.SetBinding(ContentProperty, new Binding(nameof(TitleContent), source: RelativeBindingSource.TemplatedParent));

            // The star column takes the width the buttons leave, and the title's TailTruncation
            // cuts a long title there instead of pushing the buttons off screen.
            var header = new Grid
            {
                Padding = new Thickness(16, 12),
                ColumnSpacing = 8,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            header.Children.Add(title, 0, 0);
            header.Children.Add(titleContent, 1, 0);

            var layout = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            layout.Children.Add(header, 0, 0);
            // The presenter shows the view's own Content in the star row, which fills all the
            // height left under the auto-sized header.
            layout.Children.Add(new ContentPresenter(), 0, 1);
            return layout;
        }
    }
}
