// Stand-in for Prism.Forms 7.2's PageUtilities and IApplicationProvider, written from the
// project's calls (GetCurrentPage, CanNavigate) and from the lifecycle calls its view models expect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services.Dialogs;
using Xamarin.Forms;

namespace Prism.Common
{
    public interface IApplicationProvider
    {
        Page MainPage { get; set; }
    }

    internal sealed class ApplicationProvider : IApplicationProvider
    {
        public Page MainPage
        {
            get => Application.Current?.MainPage;
            set => Application.Current.MainPage = value;
        }
    }

    public static class PageUtilities
    {
        private static readonly BindableProperty HasAppearedProperty =
            BindableProperty.CreateAttached("HasAppeared", typeof(bool), typeof(PageUtilities), false);

        /// <summary>The page on screen: the top modal page, then down through NavigationPage, tabs and flyout.</summary>
        public static Page GetCurrentPage(Page mainPage) => GetCurrentPage(mainPage, false);

        /// <summary>
        /// Asks the page, then its view model, through IConfirmNavigation; true when neither
        /// implements it.
        /// </summary>
        public static bool CanNavigate(object page, INavigationParameters parameters)
        {
            if (page is IConfirmNavigation confirmingPage)
                return confirmingPage.CanNavigate(parameters);
            if (page is BindableObject bindable && bindable.BindingContext is IConfirmNavigation confirmingViewModel)
                return confirmingViewModel.CanNavigate(parameters);
            return true;
        }

        /// <summary>
        /// Calls the action once on each of the view, its view model and the page's partial views and
        /// their view models that implement T.
        /// </summary>
        internal static void InvokeViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            foreach (var target in GetTargets<T>(view))
                action(target);
        }

        internal static async Task InvokeViewAndViewModelActionAsync<T>(object view, Func<T, Task> action) where T : class
        {
            foreach (var target in GetTargets<T>(view))
                await action(target);
        }

        /// <summary>The page on screen; dialogs shown over it are skipped when asked.</summary>
        internal static Page GetCurrentPage(Page mainPage, bool skipDialogs)
        {
            if (mainPage == null)
                return null;
            var modal = mainPage.Navigation.ModalStack.LastOrDefault(p => !(skipDialogs && p is DialogPage));
            return GetInnermostPage(modal ?? mainPage);
        }

        internal static Page GetInnermostPage(Page page)
        {
            while (true)
            {
                var inner = page is NavigationPage navigationPage ? navigationPage.CurrentPage
                    : page is MultiPage<Page> multiPage ? multiPage.CurrentPage
                    : (page as FlyoutPage)?.Detail;
                if (inner == null)
                    return page;
                page = inner;
            }
        }

        internal static async Task InitializeAsync(Page page, INavigationParameters parameters)
        {
            InvokeViewAndViewModelAction<IInitialize>(page, i => i.Initialize(parameters));
            await InvokeViewAndViewModelActionAsync<IInitializeAsync>(page, i => i.InitializeAsync(parameters));
        }

        internal static void OnNavigatedFrom(Page page, INavigationParameters parameters)
        {
            if (page != null)
                InvokeViewAndViewModelAction<INavigatedAware>(page, a => a.OnNavigatedFrom(parameters));
        }

        internal static void OnNavigatedTo(Page page, INavigationParameters parameters)
        {
            if (page != null)
                InvokeViewAndViewModelAction<INavigatedAware>(page, a => a.OnNavigatedTo(parameters));
        }

        /// <summary>Destroys the pages it holds first, then the page and its view models, and unbinds them.</summary>
        internal static void DestroyPage(Page page)
        {
            if (page == null)
                return;

            IEnumerable<Page> children = page is NavigationPage navigationPage ? navigationPage.Navigation.NavigationStack.Reverse()
                : page is MultiPage<Page> multiPage ? multiPage.Children
                : page is FlyoutPage flyoutPage ? new[] { flyoutPage.Detail, flyoutPage.Flyout }
                : Enumerable.Empty<Page>();
            foreach (var child in children.ToList())
                DestroyPage(child);

            InvokeViewAndViewModelAction<IDestructible>(page, d => d.Destroy());
            page.Behaviors.Clear();
            foreach (var partialView in ViewModelLocator.GetPartialViews(page))
                partialView.BindingContext = null;
            page.BindingContext = null;
        }

        internal static void SetHasAppeared(Page page, bool value) => page.SetValue(HasAppearedProperty, value);

        /// <summary>
        /// Without a platform renderer nothing raises Appearing and Disappearing when navigation
        /// changes the page on screen, so this does what a renderer would: only while the app is on
        /// screen (the hidden page had appeared), the hidden page disappears and the shown page and
        /// the pages holding it appear (a page holding the shown one stays). Xamarin.Forms ignores
        /// repeated calls.
        /// </summary>
        internal static void ShowInsteadOf(Page hidden, Page shown)
        {
            if (hidden == null || ReferenceEquals(hidden, shown) || !(HasAppeared(hidden) || HasAppeared(GetInnermostPage(hidden))))
                return;

            var chain = new Stack<Page>();
            for (var page = shown; page != null; page = page.Parent as Page)
                chain.Push(page);
            if (!chain.Contains(hidden))
                hidden.SendDisappearing();
            while (chain.Count > 0)
                chain.Pop().SendAppearing();
        }

        private static bool HasAppeared(Page page) => (bool)page.GetValue(HasAppearedProperty);

        private static List<T> GetTargets<T>(object view) where T : class
        {
            var targets = new List<T>();

            void Add(object candidate)
            {
                if (candidate is T target && !targets.Any(t => ReferenceEquals(t, target)))
                    targets.Add(target);
            }

            Add(view);
            if (view is BindableObject bindable)
                Add(bindable.BindingContext);
            if (view is Page page)
            {
                foreach (var partialView in ViewModelLocator.GetPartialViews(page))
                {
                    Add(partialView);
                    Add(partialView.BindingContext);
                }
            }
            return targets;
        }
    }
}
