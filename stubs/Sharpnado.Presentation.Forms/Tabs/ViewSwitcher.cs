// Stands in for Sharpnado's ViewSwitcher: a Grid whose children (MainTabbedPage's four tab views,
// ServersManagementPage's two server lists) all sit in one cell and only the one at SelectedIndex is
// visible. SelectedIndex binds two-way by default (MainTabbedPage binds it to the view model and a
// TabHostView binds to it); Animate is set by ServersManagementPage and only held here.
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.CustomViews.Tabs
{
    public class ViewSwitcher : Grid
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(ViewSwitcher), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((ViewSwitcher)b).UpdateVisibility());

        public static readonly BindableProperty AnimateProperty = BindableProperty.Create(
            nameof(Animate), typeof(bool), typeof(ViewSwitcher), false);

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public bool Animate
        {
            get => (bool)GetValue(AnimateProperty);
            set => SetValue(AnimateProperty, value);
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            UpdateVisibility();
        }

        protected override void OnChildRemoved(Element child, int oldLogicalIndex)
        {
            base.OnChildRemoved(child, oldLogicalIndex);
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            for (var i = 0; i < Children.Count; i++)
                Children[i].IsVisible = i == SelectedIndex;
        }
    }
}
