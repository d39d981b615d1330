// Stand-in for Prism.Forms 7.2's PageNavigationService, written from the project's calls: the
// 4-argument constructor NavigationBlockingTwiceNavigationService passes on, NavigateAsync by
// registered name or "/Root/Page" path with optional "?a=b" queries, GoBackAsync, and the lifecycle
// calls its view models expect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Prism.Behaviors;
using Prism.Common;
using Prism.Ioc;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Forward: CanNavigate on the page left, the new page's Initialize/InitializeAsync, the push,
    /// OnNavigatedFrom, OnNavigatedTo. Back: CanNavigate, the pop, OnNavigatedFrom, OnNavigatedTo,
    /// Destroy. Failures come back as a result with Success false, never as an exception.
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        private static readonly ConditionalWeakTable<Page, object> PoppedByService = new ConditionalWeakTable<Page, object>();
        private static readonly object Marker = new object();

        private readonly IContainerExtension _container;
        private readonly IApplicationProvider _applicationProvider;
        private readonly IPageBehaviorFactory _pageBehaviorFactory;

        /// <summary>
        /// The logger is accepted but not kept here, while Prism's PageNavigationService stores the
        /// logger it is given.
        /// </summary>
        public PageNavigationService(IContainerExtension container, IApplicationProvider applicationProvider,
            IPageBehaviorFactory pageBehaviorFactory, ILoggerFacade logger)
        {
            _container = container;
            _applicationProvider = applicationProvider;
            _pageBehaviorFactory = pageBehaviorFactory;
        }

        /// <summary>The page whose view model this service was given to; null for the application's.</summary>
        internal Page Page { get; set; }

        public virtual Task<INavigationResult> NavigateAsync(string name) => NavigateInternalAsync(name, null);

        public virtual Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
            => NavigateInternalAsync(name, parameters);

        public virtual Task<INavigationResult> GoBackAsync() => GoBackInternalAsync(null);

        public virtual Task<INavigationResult> GoBackAsync(INavigationParameters parameters) => GoBackInternalAsync(parameters);

        internal static bool IsPoppedByNavigationService(Page page) => PoppedByService.TryGetValue(page, out _);

        private async Task<INavigationResult> NavigateInternalAsync(string name, INavigationParameters parameters)
        {
            try
            {
                var segments = (name ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (segments.Length == 0)
                    throw new ArgumentException($"'{name}' names no page to navigate to.", nameof(name));

                parameters = parameters ?? new NavigationParameters();
                if (name.StartsWith("/", StringComparison.Ordinal) || _applicationProvider.MainPage == null)
                    await NavigateFromRootAsync(segments, parameters);
                else
                    await NavigateRelativeAsync(segments, parameters);

                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Success = false, Exception = ex };
            }
        }

        /// <summary>
        /// The first page is pushed where the context page is: into its NavigationPage (or into the
        /// context itself when it is one), otherwise modally. Each further segment goes into the page before it.
        /// </summary>
        private async Task NavigateRelativeAsync(string[] segments, INavigationParameters parameters)
        {
            var context = Page ?? _applicationProvider.MainPage;
            foreach (var segment in segments)
            {
                var segmentParameters = GetSegmentParameters(segment, parameters, out var pageName);
                var host = GetHost(context);
                var from = host?.CurrentPage ?? PageUtilities.GetInnermostPage(context);
                EnsureCanNavigate(from, segmentParameters);

                var page = CreatePage(pageName);
                try
                {
                    await PageUtilities.InitializeAsync(page, segmentParameters);
                    await PlaceAsync(context, page);
                }
                catch
                {
                    PageUtilities.DestroyPage(page);
                    throw;
                }

                PageUtilities.ShowInsteadOf(from, page);
                PageUtilities.OnNavigatedFrom(from, segmentParameters);
                PageUtilities.OnNavigatedTo(page, segmentParameters);
                context = page;
            }
        }

        /// <summary>
        /// Builds the whole new stack off screen, makes its first page the MainPage, then destroys
        /// the old stack and any page shown modally over it.
        /// </summary>
        private async Task NavigateFromRootAsync(string[] segments, INavigationParameters parameters)
        {
            var oldMainPage = _applicationProvider.MainPage;
            var from = PageUtilities.GetCurrentPage(oldMainPage, true);
            var created = new List<(Page Page, INavigationParameters Parameters)>();

            foreach (var segment in segments)
            {
                var segmentParameters = GetSegmentParameters(segment, parameters, out var pageName);
                if (created.Count == 0)
                    EnsureCanNavigate(from, segmentParameters);

                var page = CreatePage(pageName);
                try
                {
                    await PageUtilities.InitializeAsync(page, segmentParameters);
                    if (created.Count > 0)
                        await PlaceAsync(created[created.Count - 1].Page, page);
                }
                catch
                {
                    PageUtilities.DestroyPage(page);
                    if (created.Count > 0)
                        PageUtilities.DestroyPage(created[0].Page);
                    throw;
                }
                created.Add((page, segmentParameters));
            }

            var oldModalPages = new List<Page>();
            while (oldMainPage != null && oldMainPage.Navigation.ModalStack.Count > 0)
                oldModalPages.Add(await oldMainPage.Navigation.PopModalAsync(false));

            var root = created[0].Page;
            _applicationProvider.MainPage = root;

            PageUtilities.ShowInsteadOf(oldMainPage, PageUtilities.GetInnermostPage(root));
            PageUtilities.OnNavigatedFrom(from, created[0].Parameters);
            foreach (var (page, pageParameters) in created)
                PageUtilities.OnNavigatedTo(page, pageParameters);

            foreach (var modalPage in oldModalPages.Where(p => !(p is DialogPage)))
                PageUtilities.DestroyPage(modalPage);
            PageUtilities.DestroyPage(oldMainPage);
        }

        private async Task<INavigationResult> GoBackInternalAsync(INavigationParameters parameters)
        {
            try
            {
                parameters = parameters ?? new NavigationParameters();
                var mainPage = _applicationProvider.MainPage;
                var page = Page ?? PageUtilities.GetCurrentPage(mainPage, true)
                           ?? throw new InvalidOperationException("There is no page to go back from.");
                EnsureCanNavigate(page, parameters);

                Page popped;
                if (page.Parent is NavigationPage navigationPage && navigationPage.Navigation.NavigationStack.Count > 1)
                {
                    PoppedByService.GetValue(navigationPage.CurrentPage, _ => Marker);
                    popped = await navigationPage.PopAsync();
                }
                else
                {
                    var topLevelPage = page;
                    while (topLevelPage.Parent is Page parent)
                        topLevelPage = parent;
                    if (mainPage == null || !ReferenceEquals(mainPage.Navigation.ModalStack.LastOrDefault(), topLevelPage))
                        throw new InvalidOperationException($"There is no page to go back to from {page.GetType().Name}.");
                    popped = await mainPage.Navigation.PopModalAsync();
                }

                var previous = PageUtilities.GetCurrentPage(mainPage, true);
                PageUtilities.ShowInsteadOf(popped, previous);
                PageUtilities.OnNavigatedFrom(PageUtilities.GetInnermostPage(popped), parameters);
                PageUtilities.OnNavigatedTo(previous, parameters);
                PageUtilities.DestroyPage(popped);
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Success = false, Exception = ex };
            }
        }

        private static INavigationParameters GetSegmentParameters(string segment, INavigationParameters parameters, out string pageName)
        {
            var queryStart = segment.IndexOf('?');
            pageName = queryStart < 0 ? segment : segment.Substring(0, queryStart);
            // Unlike Prism, this stub adds no navigation-mode entry to the parameters, so each
            // segment's parameters hold only the segment's query and the caller's values.
            var segmentParameters = new NavigationParameters(queryStart < 0 ? null : segment.Substring(queryStart + 1));
            foreach (var parameter in parameters)
                segmentParameters.Add(parameter.Key, parameter.Value);
            return segmentParameters;
        }

        private static void EnsureCanNavigate(Page from, INavigationParameters parameters)
        {
            if (from != null && !PageUtilities.CanNavigate(from, parameters))
                throw new InvalidOperationException($"Navigation from {from.GetType().Name} was refused by IConfirmNavigation.CanNavigate.");
        }

        private static NavigationPage GetHost(Page context)
            => context as NavigationPage ?? context?.Parent as NavigationPage;

        private static Task PlaceAsync(Page context, Page page)
        {
            var host = GetHost(context);
            return host != null ? host.PushAsync(page) : context.Navigation.PushModalAsync(page);
        }

        /// <summary>
        /// Resolves the page registered under the name, has its view model resolved as registered
        /// (with a navigation service bound to the page) and applies the page behaviours.
        /// </summary>
        private Page CreatePage(string name)
        {
            object created;
            try
            {
                created = _container.Resolve(typeof(object), name);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Unable to create the page '{name}': {ex.Message}", ex);
            }
            if (!(created is Page page))
                throw new InvalidOperationException($"'{name}' is registered as {created?.GetType()}, which is not a page.");

            if (ViewModelLocator.GetAutowireViewModel(page) == null)
                ViewModelLocator.SetAutowireViewModel(page, true);
            _pageBehaviorFactory.ApplyPageBehaviors(page);
            return page;
        }
    }
}
