/*
 * Extends page navigation so that navigating to the page already on screen is skipped and reported
 * as a success. Failed forward or back navigations are logged. Back navigation with parameters
 * also forces a garbage collection afterwards, whether it succeeded or not.
 */
using System;
using System.Threading.Tasks;
using Core.Helpers.Logging;
using Prism.Behaviors;
using Prism.Common;
using Prism.Ioc;
using Prism.Logging;
using Prism.Navigation;

namespace Core.Helpers.Services
{
    public class NavigationBlockingTwiceNavigationService : PageNavigationService
    {
        private readonly ILogger _logger;

        public NavigationBlockingTwiceNavigationService(IContainerExtension container, IApplicationProvider applicationProvider, IPageBehaviorFactory pageBehaviorFactory, ILoggerFacade prismLogger, ILogger logger)
            : base(container, applicationProvider, pageBehaviorFactory, prismLogger)
        {
            _logger = logger;
        }


        public override async Task<INavigationResult> NavigateAsync(string name)
        {
            // Goes through the two-argument override below, so the duplicate check and the logging
            // apply here too.
            return await NavigateAsync(name, null);
        }

        public override async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            // Before any main page exists there is nothing to compare against, so navigation
            // proceeds unchecked and without error logging.
            if (global::Xamarin.Forms.Application.Current.MainPage == null)
                return await base.NavigateAsync(name, parameters);

            var currentPage = PageUtilities.GetCurrentPage(global::Xamarin.Forms.Application.Current.MainPage);
            var currentPageType = currentPage?.GetType();

            // Compares the bare type name with the whole requested name. "LoginPage" is skipped
            // while a LoginPage is shown, but "NavigationPage/LoginPage", or a name with a query,
            // is not.
            if (currentPageType != null && currentPageType.Name == name)
            {
                return new NavigationResult
                {
                    Exception = null,
                    Success = true,
                };
            }

            var nrb = await base.NavigateAsync(name, parameters);
            if (!nrb.Success)
                _logger.LogError(nrb.Exception, "5dc3b395-0690-4b2d-b37c-8248a826c3f5", "Navigation error", true);

            return nrb;
        }

        public override Task<INavigationResult> GoBackAsync()
        {
            // Calls the base overload directly, so this path bypasses the logging and the
            // collection in the overload below.
            return base.GoBackAsync(null);
        }

        public override async Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            var navResult = await base.GoBackAsync(parameters);
            if (!navResult.Success)
                _logger.LogError(navResult.Exception, "55f3ac56-121a-43e5-9091-b1acc5bb1752", "Navigate to back error", true);

            // Runs after every back navigation through this overload, before the result is
            // returned.
            GC.Collect();
            return navResult;
        }
    }
}
