// Stand-in for Prism 7.2's container abstractions (Prism.Ioc, Prism.IPlatformInitializer),
// written from the project's calls: Container.Resolve<T>() in App, RegisterInstance/RegisterSingleton
// in AndroidPlatformInitializer, and the page and dialog registrations App's RegisterTypes makes.
using System;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        object Resolve(Type type, string name);
    }

    /// <summary>
    /// This stub declares only the four registration methods the project calls; Prism's
    /// IContainerRegistry has more members, such as IsRegistered.
    /// </summary>
    public interface IContainerRegistry
    {
        void RegisterInstance(Type type, object instance);

        void RegisterSingleton(Type from, Type to);

        void Register(Type from, Type to);

        void Register(Type from, Type to, string name);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public interface IContainerExtension<out TContainer> : IContainerExtension
    {
        TContainer Instance { get; }
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static T Resolve<T>(this IContainerProvider provider, string name) => (T)provider.Resolve(typeof(T), name);
    }

    public static class IContainerRegistryExtensions
    {
        public static void RegisterInstance<TInterface>(this IContainerRegistry registry, TInterface instance)
            => registry.RegisterInstance(typeof(TInterface), instance);

        public static void RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static void Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo));

        public static void Register<TFrom, TTo>(this IContainerRegistry registry, string name) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo), name);

        /// <summary>Navigation names resolve to the page type; the name defaults to the type name.</summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null) where TView : Page
            => registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);

        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null)
            where TView : Page where TViewModel : class
        {
            ViewModelLocationProvider.Register<TView, TViewModel>();
            registry.RegisterForNavigation<TView>(name);
        }

        public static void RegisterDialog<TView>(this IContainerRegistry registry, string name = null) where TView : View
            => registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);

        public static void RegisterDialog<TView, TViewModel>(this IContainerRegistry registry, string name = null)
            where TView : View where TViewModel : class
        {
            ViewModelLocationProvider.Register<TView, TViewModel>();
            registry.RegisterDialog<TView>(name);
        }
    }
}
