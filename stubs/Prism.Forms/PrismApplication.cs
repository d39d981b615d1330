// Stand-in for Prism.DryIoc.Forms 7.2 (PrismApplication, the DryIoc container extension),
// written from the project's calls: App : PrismApplication with CreateContainerRules, OnInitialized,
// Container.Resolve<T>() and NavigationService.NavigateAsync.
using System;
using Prism.AppModel;
using Prism.Behaviors;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services.Dialogs;
using Xamarin.Forms;
using DryIocContainer = global::DryIoc.Container;
using IDryIocContainer = global::DryIoc.IContainer;

namespace Prism.DryIoc
{
    internal sealed class DryIocContainerExtension : IContainerExtension<IDryIocContainer>
    {
        private readonly DryIocContainer _container;

        public DryIocContainerExtension(DryIocContainer container)
        {
            _container = container;
        }

        public IDryIocContainer Instance => _container;

        public object Resolve(Type type) => _container.Resolve(type, null, global::DryIoc.IfUnresolved.Throw, null);

        public object Resolve(Type type, string name) => _container.Resolve(type, name, global::DryIoc.IfUnresolved.Throw, null);

        public void RegisterInstance(Type type, object instance) => _container.RegisterInstance(type, instance);

        public void RegisterSingleton(Type from, Type to) => _container.RegisterType(from, to, null, true);

        public void Register(Type from, Type to) => _container.RegisterType(from, to, null, false);

        public void Register(Type from, Type to, string name) => _container.RegisterType(from, to, name, false);
    }

    public static class PrismIocExtensions
    {
        /// <summary>The DryIoc container behind Prism's, e.g. for App.AppContainer.</summary>
        public static IDryIocContainer GetContainer(this IContainerProvider containerProvider)
            => ((IContainerExtension<IDryIocContainer>)containerProvider).Instance;
    }

    /// <summary>
    /// The whole container build runs in the base constructor, before the derived constructor's
    /// body: rules, required Prism services, the platform's types, the app's types, then
    /// OnInitialized.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        /// <summary>The INavigationService registration each page's navigation service is resolved from.</summary>
        public const string NavigationServiceName = "PageNavigationService";

        private readonly DryIocContainer _container;
        private readonly DryIocContainerExtension _containerExtension;

        protected PrismApplication(IPlatformInitializer platformInitializer = null)
        {
            _container = new DryIocContainer(CreateContainerRules());
            _containerExtension = new DryIocContainerExtension(_container);
            ViewModelLocator.ViewModelFactory = CreateViewModel;

            RegisterRequiredTypes(_containerExtension);
            platformInitializer?.RegisterTypes(_containerExtension);
            RegisterTypes(_containerExtension);

            NavigationService = CreateNavigationService(null);
            OnInitialized();
        }

        public IContainerProvider Container => _containerExtension;

        protected INavigationService NavigationService { get; set; }

        /// <summary>
        /// This stub uses DryIoc's plain default rules. Prism.DryIoc's default rules also turn on
        /// automatic concrete type resolution, pick constructors whose arguments can be resolved,
        /// and replace a registration that already exists.
        /// </summary>
        protected virtual global::DryIoc.Rules CreateContainerRules() => global::DryIoc.Rules.Default;

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected override void OnResume()
        {
            base.OnResume();
            if (MainPage != null)
                PageUtilities.InvokeViewAndViewModelAction<IApplicationLifecycleAware>(PageUtilities.GetCurrentPage(MainPage), a => a.OnResume());
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            if (MainPage != null)
                PageUtilities.InvokeViewAndViewModelAction<IApplicationLifecycleAware>(PageUtilities.GetCurrentPage(MainPage), a => a.OnSleep());
        }

        /// <summary>
        /// This stub registers fewer services than Prism's PrismApplication, which also registers
        /// page dialog, device and module services, among others.
        /// </summary>
        private void RegisterRequiredTypes(IContainerRegistry registry)
        {
            _container.RegisterInstance(typeof(IDryIocContainer), _container);
            registry.RegisterInstance<IContainerExtension>(_containerExtension);
            registry.RegisterInstance<IContainerProvider>(_containerExtension);
            registry.RegisterInstance<ILoggerFacade>(new EmptyLogger());
            registry.RegisterSingleton<IApplicationProvider, ApplicationProvider>();
            registry.RegisterSingleton<IPageBehaviorFactory, PageBehaviorFactory>();
            registry.RegisterSingleton<IEventAggregator, EventAggregator>();
            registry.RegisterSingleton<IDialogService, DialogService>();
            registry.Register<INavigationService, PageNavigationService>(NavigationServiceName);
            // Services that take an INavigationService outside any page get one with no page.
            _container.RegisterDelegate(typeof(INavigationService), () => CreateNavigationService(null));
        }

        private INavigationService CreateNavigationService(Page page)
        {
            var navigationService = _containerExtension.Resolve<INavigationService>(NavigationServiceName);
            if (navigationService is PageNavigationService pageNavigationService)
                pageNavigationService.Page = page;
            return navigationService;
        }

        /// <summary>
        /// A page's view model, and a partial view's, gets a navigation service bound to that page.
        /// </summary>
        private object CreateViewModel(BindableObject view, Type viewModelType)
        {
            var page = view as Page ?? ViewModelLocator.GetAutowirePartialView(view);
            var overrides = page == null ? null : new[] { (typeof(INavigationService), (object)CreateNavigationService(page)) };
            return _container.Resolve(viewModelType, null, global::DryIoc.IfUnresolved.Throw, overrides);
        }

        private sealed class EmptyLogger : ILoggerFacade
        {
        }
    }
}
