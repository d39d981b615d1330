using System.Windows.Input;
using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    /// <summary>
    /// ListView that hands a tapped item to SelectItemCommand and leaves no row selected, so the
    /// same row can be tapped again. AnimationEnabled is read by the platform renderers for the
    /// row animations.
    /// </summary>
    public class CustomListView : ListView
    {
        public static readonly BindableProperty AnimationEnabledProperty = BindableProperty.Create(nameof(AnimationEnabled), typeof(bool), typeof(CustomListView), true);
        public static readonly BindableProperty SelectItemCommandProperty = BindableProperty.Create(nameof(SelectItemCommand), typeof(ICommand), typeof(CustomListView), default(ICommand));

        public CustomListView() : this(ListViewCachingStrategy.RetainElement)
        {
        }

        /// <summary>
        /// XAML passes a caching strategy here through x:Arguments.
        /// </summary>
        public CustomListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            ItemTapped += OnItemTapped;
        }

        public bool AnimationEnabled
        {
            get => (bool)GetValue(AnimationEnabledProperty);
            set => SetValue(AnimationEnabledProperty, value);
        }

        public ICommand SelectItemCommand
        {
            get => (ICommand)GetValue(SelectItemCommandProperty);
            set => SetValue(SelectItemCommandProperty, value);
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            SelectedItem = null;

            var command = SelectItemCommand;
            if (command != null && command.CanExecute(e.Item))
            {
                command.Execute(e.Item);
            }
        }
    }
}
