// Replacement for the IoC container of FreshMvvm 4.x (FreshIOC over FreshTinyIoC; not served): one process-wide
// container with instance, singleton and multi-instance registrations, optional names and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using FreshTinyIoC;

namespace FreshMvvm
{
    /// <summary>
    /// Offers only AsSingleton; the FreshMvvm registration options also have AsMultiInstance,
    /// WithWeakReference and WithStrongReference.
    /// </summary>
    public interface IRegisterOptions
    {
        IRegisterOptions AsSingleton();
    }

    public interface IFreshIOC
    {
        object Resolve(Type resolveType);
        T Resolve<T>() where T : class;
        T Resolve<T>(string name) where T : class;
        IRegisterOptions Register<T>(T instance) where T : class;
        IRegisterOptions Register<T>(T instance, string name) where T : class;
        IRegisterOptions Register<TInterface, TImplementation>() where TInterface : class where TImplementation : class, TInterface;
    }

    public static class FreshIOC
    {
        public static IFreshIOC Container => FreshTinyIoCContainer.Current;
    }
}

namespace FreshTinyIoC
{
    using FreshMvvm;

    public class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type, Exception inner = null)
            : base("Unable to resolve type: " + type.FullName, inner)
        {
        }
    }

    public sealed class FreshTinyIoCContainer : IFreshIOC
    {
        sealed class Registration : IRegisterOptions
        {
            public Type Implementation;
            public bool Singleton;
            public bool HasInstance;
            public object Instance;

            public IRegisterOptions AsSingleton()
            {
                Singleton = true;
                return this;
            }
        }

        readonly Dictionary<(Type, string), Registration> registrations = new Dictionary<(Type, string), Registration>();

        public static FreshTinyIoCContainer Current { get; } = new FreshTinyIoCContainer();

        public IRegisterOptions Register<T>(T instance) where T : class => Register(instance, null);

        public IRegisterOptions Register<T>(T instance, string name) where T : class =>
            Add(typeof(T), name, new Registration { Implementation = typeof(T), Singleton = true, HasInstance = true, Instance = instance });

        public IRegisterOptions Register<TInterface, TImplementation>() where TInterface : class where TImplementation : class, TInterface =>
            Add(typeof(TInterface), null, new Registration { Implementation = typeof(TImplementation), Singleton = typeof(TInterface).IsInterface || typeof(TInterface).IsAbstract });

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public T Resolve<T>(string name) where T : class => (T)Resolve(typeof(T), name);

        public object Resolve(Type resolveType) => Resolve(resolveType, null);

        public bool CanResolve(Type type)
        {
            lock (registrations)
                return registrations.ContainsKey((type, null)) || (!type.IsAbstract && !type.IsInterface && type.IsClass && type != typeof(string));
        }

        object Resolve(Type type, string name)
        {
            Registration registration;
            lock (registrations)
                registrations.TryGetValue((type, name), out registration);
            if (registration == null)
            {
                // An unregistered interface or abstract type always throws here, with no special
                // cases; TinyIoC itself answers IEnumerable<T> requests from all matching
                // registrations and Func<T> requests with a factory.
                if (name != null || type.IsAbstract || type.IsInterface)
                    throw new TinyIoCResolutionException(type);
                return Construct(type);
            }
            if (!registration.Singleton)
                return Construct(registration.Implementation);
            lock (registration)
            {
                if (!registration.HasInstance)
                {
                    registration.Instance = Construct(registration.Implementation);
                    registration.HasInstance = true;
                }
                return registration.Instance;
            }
        }

        IRegisterOptions Add(Type type, string name, Registration registration)
        {
            lock (registrations)
                registrations[(type, name)] = registration;
            return registration;
        }

        /// <summary>Builds the type through its greediest constructor whose parameters all resolve.</summary>
        object Construct(Type type)
        {
            foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                if (!parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                    continue;
                try
                {
                    return constructor.Invoke(parameters.Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue).ToArray());
                }
                catch (TinyIoCResolutionException)
                {
                }
            }
            throw new TinyIoCResolutionException(type);
        }
    }
}
