// Stand-in for DryIoc 4.0 (as used by Prism.DryIoc.Forms 7.2), written from the project's calls:
// Rules.WithoutThrowOnRegisteringDisposableTransient, IContainer as an IResolver and the
// Resolver.Resolve<TService> extension. The Container below is the engine behind Prism's container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace DryIoc
{
    public enum IfUnresolved
    {
        Throw,
        ReturnDefault
    }

    public sealed class Rules
    {
        public static readonly Rules Default = new Rules(true);

        private Rules(bool throwOnRegisteringDisposableTransient)
        {
            ThrowOnRegisteringDisposableTransient = throwOnRegisteringDisposableTransient;
        }

        public bool ThrowOnRegisteringDisposableTransient { get; }

        public Rules WithoutThrowOnRegisteringDisposableTransient() => new Rules(false);
    }

    public interface IResolver
    {
        object Resolve(Type serviceType, IfUnresolved ifUnresolved);
    }

    /// <summary>
    /// DryIoc's IContainer is also an IRegistrator and carries Rules and much more; this stub's has
    /// only Resolve, and registering goes through the Container's internal Register methods.
    /// </summary>
    public interface IContainer : IResolver
    {
    }

    public static class Resolver
    {
        public static TService Resolve<TService>(this IResolver resolver, IfUnresolved ifUnresolved = IfUnresolved.Throw)
            => (TService)resolver.Resolve(typeof(TService), ifUnresolved);
    }

    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Keyed by (service type, name); a later registration replaces an earlier one. Unregistered
    /// concrete classes are built on demand through the greediest constructor whose arguments
    /// can all be resolved. An unregistered Xamarin.Forms element never counts as a resolvable
    /// argument, so NavigationPage gets its parameterless constructor, not NavigationPage(Page).
    /// </summary>
    public sealed class Container : IContainer
    {
        private readonly Dictionary<(Type, string), Registration> _registrations = new Dictionary<(Type, string), Registration>();
        private readonly object _sync = new object();

        public Container(Rules rules = null)
        {
            Rules = rules ?? Rules.Default;
        }

        public Rules Rules { get; }

        public object Resolve(Type serviceType, IfUnresolved ifUnresolved)
            => Resolve(serviceType, null, ifUnresolved, null);

        internal void RegisterInstance(Type serviceType, object instance, string name = null)
            => Add(serviceType, name, new Registration { Instance = instance, HasInstance = true });

        internal void RegisterType(Type serviceType, Type implementationType, string name, bool singleton)
        {
            if (implementationType.IsAbstract || implementationType.IsInterface)
                throw new ContainerException($"Cannot register {implementationType}: it is not a concrete class.");
            if (!singleton && Rules.ThrowOnRegisteringDisposableTransient && typeof(IDisposable).IsAssignableFrom(implementationType))
                throw new ContainerException($"Registering the disposable transient {implementationType} is not allowed by the rules.");
            Add(serviceType, name, new Registration { ImplementationType = implementationType, Singleton = singleton });
        }

        internal void RegisterDelegate(Type serviceType, Func<object> factory, string name = null)
            => Add(serviceType, name, new Registration { Factory = factory });

        internal bool IsRegistered(Type serviceType, string name = null)
        {
            lock (_sync)
                return _registrations.ContainsKey((serviceType, name));
        }

        /// <summary>
        /// The overrides supply constructor arguments by exact parameter type, for the service
        /// and its transient dependencies (not for singletons, which are built once).
        /// </summary>
        internal object Resolve(Type serviceType, string name, IfUnresolved ifUnresolved, IList<(Type Type, object Instance)> overrides)
        {
            try
            {
                return ResolveCore(serviceType, name, overrides, new HashSet<Type>());
            }
            catch (ContainerException) when (ifUnresolved == IfUnresolved.ReturnDefault)
            {
                return null;
            }
        }

        private void Add(Type serviceType, string name, Registration registration)
        {
            lock (_sync)
                _registrations[(serviceType, name)] = registration;
        }

        private Registration Find(Type serviceType, string name)
        {
            lock (_sync)
                return _registrations.TryGetValue((serviceType, name), out var registration) ? registration : null;
        }

        private object ResolveCore(Type serviceType, string name, IList<(Type Type, object Instance)> overrides, HashSet<Type> building)
        {
            var registration = Find(serviceType, name);
            if (registration != null)
                return registration.GetInstance(this, overrides, building);

            // DryIoc with Rules.Default throws for an unregistered concrete type unless auto
            // concrete type resolution is switched on, and picks a constructor by its own rules.
            // This stub, whatever its Rules hold, builds the type through the greediest
            // constructor whose arguments resolve, as Prism's DryIoc setup asks of DryIoc.
            if (name == null && IsConstructible(serviceType))
                return Construct(serviceType, overrides, building);

            throw new ContainerException(name == null
                ? $"Unable to resolve {serviceType}: it is not registered and is not a concrete class."
                : $"Unable to resolve {serviceType} registered under the name '{name}': no such registration.");
        }

        private object Construct(Type type, IList<(Type Type, object Instance)> overrides, HashSet<Type> building)
        {
            if (!building.Add(type))
                throw new ContainerException($"Recursive dependency detected while resolving {type}.");
            try
            {
                var constructor = type.GetConstructors()
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p, overrides, new HashSet<Type>(building))));
                if (constructor == null)
                    throw new ContainerException($"Unable to resolve {type}: no public constructor has resolvable arguments.");

                var arguments = constructor.GetParameters().Select(p => ResolveArgument(p, overrides, building)).ToArray();
                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException ex)
                {
                    throw new ContainerException($"The constructor of {type} threw: {ex.InnerException?.Message}", ex.InnerException);
                }
            }
            finally
            {
                building.Remove(type);
            }
        }

        private object ResolveArgument(ParameterInfo parameter, IList<(Type Type, object Instance)> overrides, HashSet<Type> building)
        {
            var type = parameter.ParameterType;
            if (TryFindOverride(type, overrides, out var instance))
                return instance;
            if (parameter.HasDefaultValue && !CanResolve(type, overrides, new HashSet<Type>(building)))
                return parameter.DefaultValue;
            return ResolveCore(type, null, overrides, building);
        }

        private bool CanResolve(ParameterInfo parameter, IList<(Type Type, object Instance)> overrides, HashSet<Type> visiting)
            => parameter.HasDefaultValue || CanResolve(parameter.ParameterType, overrides, visiting);

        private bool CanResolve(Type type, IList<(Type Type, object Instance)> overrides, HashSet<Type> visiting)
        {
            if (TryFindOverride(type, overrides, out _) || Find(type, null) != null)
                return true;
            if (!IsConstructible(type) || typeof(BindableObject).IsAssignableFrom(type) || !visiting.Add(type))
                return false;
            return type.GetConstructors().Any(c => c.GetParameters().All(p => CanResolve(p, overrides, visiting)));
        }

        private static bool TryFindOverride(Type type, IList<(Type Type, object Instance)> overrides, out object instance)
        {
            foreach (var (overrideType, overrideInstance) in overrides ?? Array.Empty<(Type, object)>())
            {
                if (overrideType == type)
                {
                    instance = overrideInstance;
                    return true;
                }
            }
            instance = null;
            return false;
        }

        private static bool IsConstructible(Type type)
            => type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string)
               && !typeof(Delegate).IsAssignableFrom(type);

        private sealed class Registration
        {
            private readonly object _sync = new object();

            public object Instance;
            public bool HasInstance;
            public Type ImplementationType;
            public bool Singleton;
            public Func<object> Factory;

            public object GetInstance(Container container, IList<(Type Type, object Instance)> overrides, HashSet<Type> building)
            {
                if (HasInstance)
                    return Instance;
                if (Factory != null)
                    return Factory();
                if (!Singleton)
                    return container.Construct(ImplementationType, overrides, building);

                lock (_sync)
                {
                    if (!HasInstance)
                    {
                        Instance = container.Construct(ImplementationType, null, building);
                        HasInstance = true;
                    }
                    return Instance;
                }
            }
        }
    }
}
