// Stand-in for Prism.Forms 7.2's page behaviours (Prism.Behaviors), written from what the project
// relies on: IPageLifecycleAware view models hear their page's Appearing and Disappearing, and a
// system back press inside a NavigationPage runs the same lifecycle calls as GoBackAsync.
using System;
using Prism.AppModel;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Behaviors
{
    public interface IPageBehaviorFactory
    {
        void ApplyPageBehaviors(Page page);
    }

    /// <summary>Applied by the navigation service to every page it creates.</summary>
    internal sealed class PageBehaviorFactory : IPageBehaviorFactory
    {
        public void ApplyPageBehaviors(Page page)
        {
            page.Behaviors.Add(new PageLifecycleAwareBehavior());
            if (page is NavigationPage)
                page.Behaviors.Add(new NavigationPageSystemGoBackBehavior());
        }
    }

    internal sealed class PageLifecycleAwareBehavior : Behavior<Page>
    {
        protected override void OnAttachedTo(Page page)
        {
            base.OnAttachedTo(page);
            page.Appearing += OnAppearing;
            page.Disappearing += OnDisappearing;
        }

        protected override void OnDetachingFrom(Page page)
        {
            page.Appearing -= OnAppearing;
            page.Disappearing -= OnDisappearing;
            base.OnDetachingFrom(page);
        }

        private static void OnAppearing(object sender, EventArgs e)
        {
            var page = (Page)sender;
            PageUtilities.SetHasAppeared(page, true);
            PageUtilities.InvokeViewAndViewModelAction<IPageLifecycleAware>(page, a => a.OnAppearing());
        }

        private static void OnDisappearing(object sender, EventArgs e)
        {
            var page = (Page)sender;
            PageUtilities.SetHasAppeared(page, false);
            PageUtilities.InvokeViewAndViewModelAction<IPageLifecycleAware>(page, a => a.OnDisappearing());
        }
    }

    /// <summary>Pops the navigation service makes itself are handled there and skipped here.</summary>
    internal sealed class NavigationPageSystemGoBackBehavior : Behavior<NavigationPage>
    {
        protected override void OnAttachedTo(NavigationPage page)
        {
            base.OnAttachedTo(page);
            page.Popped += OnPopped;
        }

        protected override void OnDetachingFrom(NavigationPage page)
        {
            page.Popped -= OnPopped;
            base.OnDetachingFrom(page);
        }

        private static void OnPopped(object sender, NavigationEventArgs e)
        {
            if (PageNavigationService.IsPoppedByNavigationService(e.Page))
                return;

            var navigationPage = (NavigationPage)sender;
            var parameters = new NavigationParameters();
            PageUtilities.ShowInsteadOf(e.Page, navigationPage.CurrentPage);
            PageUtilities.OnNavigatedFrom(e.Page, parameters);
            PageUtilities.OnNavigatedTo(navigationPage.CurrentPage, parameters);
            PageUtilities.DestroyPage(e.Page);
        }
    }
}
