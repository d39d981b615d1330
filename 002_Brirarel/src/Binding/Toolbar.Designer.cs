#pragma warning disable 1591

namespace Binding
{
    /// <summary>
    /// android.support.v7.widget.Toolbar custom view binding proxy.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    internal sealed class Toolbar : global::Xamarin.Android.Design.LayoutBinding
    {
        private global::Android.Support.V7.Widget.Toolbar __toolbar;

        [System.Runtime.CompilerServices.CompilerGenerated]
        [global::Android.Runtime.PreserveAttribute(Conditional = true)]
        public Toolbar(global::Android.App.Activity client, global::Xamarin.Android.Design.OnLayoutItemNotFoundHandler itemNotFoundHandler = null) : base(client, itemNotFoundHandler)
        {
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        [global::Android.Runtime.PreserveAttribute(Conditional = true)]
        public Toolbar(global::Android.Views.View client, global::Xamarin.Android.Design.OnLayoutItemNotFoundHandler itemNotFoundHandler = null) : base(client, itemNotFoundHandler)
        {
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        public global::Android.Support.V7.Widget.Toolbar toolbar { get { return FindView<global::Android.Support.V7.Widget.Toolbar>(global::Brirarel.Resource.Id.toolbar, ref __toolbar); } }
    }
}
#pragma warning restore 1591
