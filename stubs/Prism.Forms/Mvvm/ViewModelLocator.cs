// Stand-in for Prism 7.2's view model location (Prism.Mvvm), written from the project's XAML
// (mvvm:ViewModelLocator.AutowirePartialView="{x:Reference SelfView}") and its *Vm view models,
// which follow no naming convention and so are mapped to their views explicitly.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<Type, Type> ViewModelTypes = new Dictionary<Type, Type>();

        /// <summary>Maps a view (page, partial view or dialog view) to the view model it gets.</summary>
        public static void Register<TView, TViewModel>()
        {
            lock (ViewModelTypes)
                ViewModelTypes[typeof(TView)] = typeof(TViewModel);
        }

        internal static Type GetViewModelType(Type viewType)
        {
            lock (ViewModelTypes)
                return ViewModelTypes.TryGetValue(viewType, out var viewModelType) ? viewModelType : null;
        }
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null, propertyChanged: OnAutowireViewModelChanged);

        /// <summary>
        /// Set on a view inside a page: the view gets its own view model, whose navigation service is
        /// bound to that page, and the page's lifecycle calls reach that view model too.
        /// </summary>
        public static readonly BindableProperty AutowirePartialViewProperty = BindableProperty.CreateAttached(
            "AutowirePartialView", typeof(Page), typeof(ViewModelLocator), null, propertyChanged: OnAutowirePartialViewChanged);

        private static readonly BindableProperty PartialViewsProperty = BindableProperty.CreateAttached(
            "PartialViews", typeof(List<BindableObject>), typeof(ViewModelLocator), null);

        /// <summary>Set by PrismApplication: builds a view model of the given type for the view.</summary>
        internal static Func<BindableObject, Type, object> ViewModelFactory { get; set; }

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        public static Page GetAutowirePartialView(BindableObject bindable) => (Page)bindable.GetValue(AutowirePartialViewProperty);

        public static void SetAutowirePartialView(BindableObject bindable, Page value) => bindable.SetValue(AutowirePartialViewProperty, value);

        internal static IReadOnlyList<BindableObject> GetPartialViews(Page page)
            => (IReadOnlyList<BindableObject>)page.GetValue(PartialViewsProperty) ?? Array.Empty<BindableObject>();

        private static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(newValue is bool autowire) || !autowire)
                return;
            var viewModelType = ViewModelLocationProvider.GetViewModelType(bindable.GetType());
            if (viewModelType != null)
                bindable.BindingContext = ViewModelFactory != null ? ViewModelFactory(bindable, viewModelType) : Activator.CreateInstance(viewModelType);
        }

        private static void OnAutowirePartialViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue is Page oldPage)
                ((List<BindableObject>)oldPage.GetValue(PartialViewsProperty))?.Remove(bindable);

            if (!(newValue is Page page))
                return;
            var partialViews = (List<BindableObject>)page.GetValue(PartialViewsProperty);
            if (partialViews == null)
                page.SetValue(PartialViewsProperty, partialViews = new List<BindableObject>());
            partialViews.Add(bindable);

            if (GetAutowireViewModel(bindable) == null)
                SetAutowireViewModel(bindable, true);
        }
    }
}
