// Stands in for DryIoc's Container: a reflection container with registrations by type, delegate
// or instance, service keys, transient and singleton reuse, and constructor auto-wiring.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    public class Container : IResolverContext, IDisposable
    {
        private readonly object _sync = new object();
        private readonly List<Registration> _registrations = new List<Registration>();
        private readonly List<IDisposable> _created = new List<IDisposable>();

        [ThreadStatic]
        private static HashSet<Type> _resolving;

        public Container() : this(Rules.Default)
        {
        }

        public Container(Rules rules)
        {
            Rules = rules;
        }

        public Rules Rules { get; }

        public void Register<TService, TImplementation>(IReuse reuse = null, Parameters made = null, object serviceKey = null,
            IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed) where TImplementation : TService =>
            Register(typeof(TService), typeof(TImplementation), reuse, made, serviceKey, ifAlreadyRegistered);

        public void Register(Type serviceType, Type implementationType, IReuse reuse = null, Parameters made = null, object serviceKey = null,
            IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed) =>
            Add(new Registration(serviceType, serviceKey, reuse, p => Construct(implementationType, made, p)), ifAlreadyRegistered);

        public void RegisterDelegate<TService>(Func<IResolverContext, TService> factoryDelegate, IReuse reuse = null, object serviceKey = null,
            IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed) =>
            Add(new Registration(typeof(TService), serviceKey, reuse, _ => factoryDelegate(this)), ifAlreadyRegistered);

        /// <summary>
        /// The instance is handed out as it is; the container does not dispose it.
        /// </summary>
        public void RegisterInstance(object instance, Type serviceType, object serviceKey = null,
            IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.Replace) =>
            Add(new Registration(serviceType, serviceKey, Reuse.Transient, _ => instance), ifAlreadyRegistered);

        public void Unregister<TService>(object serviceKey = null)
        {
            lock (_sync)
            {
                _registrations.RemoveAll(r => r.Matches(typeof(TService), serviceKey));
            }
        }

        public TService Resolve<TService>(object serviceKey = null, Parameters made = null) =>
            (TService)Resolve(typeof(TService), serviceKey, made);

        public object Resolve(Type serviceType, object serviceKey = null) => Resolve(serviceType, serviceKey, null);

        /// <summary>
        /// Without a key the last unkeyed registration answers; an unregistered class is made from
        /// its constructor when the rules allow. The custom values reach the constructor of the
        /// service asked for; those given by type also reach the dependencies the container makes
        /// for it, as DryIoc's runtime arguments do (a realm given to a service reaches its repositories).
        /// </summary>
        public object Resolve(Type serviceType, object serviceKey, Parameters made)
        {
            var registration = Find(serviceType, serviceKey);
            if (registration != null)
            {
                return registration.Get(made, this);
            }

            if (serviceKey == null && IsAutoConcrete(serviceType))
            {
                return Construct(serviceType, null, made);
            }

            throw new ContainerException($"Unable to resolve {serviceType}" + (serviceKey == null ? "" : $" with key {serviceKey}"));
        }

        /// <summary>
        /// All registrations of the service, keyed or not, in registration order.
        /// </summary>
        public IEnumerable<TService> ResolveMany<TService>()
        {
            List<Registration> registrations;
            lock (_sync)
            {
                registrations = _registrations.Where(r => r.ServiceType == typeof(TService)).ToList();
            }

            return registrations.Select(r => (TService)r.Get(null, this)).ToList();
        }

        /// <summary>
        /// Disposes the disposable objects the container made, newest first, and drops all
        /// registrations.
        /// </summary>
        public void Dispose()
        {
            List<IDisposable> created;
            lock (_sync)
            {
                created = _created.AsEnumerable().Reverse().ToList();
                _created.Clear();
                _registrations.Clear();
            }

            created.ForEach(d => d.Dispose());
        }

        private void Add(Registration registration, IfAlreadyRegistered ifAlreadyRegistered)
        {
            lock (_sync)
            {
                var existing = _registrations.Where(r => r.Matches(registration.ServiceType, registration.Key)).ToList();
                var keyedClash = registration.Key != null && existing.Count > 0;
                if (existing.Count > 0 && (ifAlreadyRegistered == IfAlreadyRegistered.Throw || (keyedClash && ifAlreadyRegistered == IfAlreadyRegistered.AppendNotKeyed)))
                {
                    throw new ContainerException($"{registration.ServiceType} with key {registration.Key} is registered already");
                }

                if (existing.Count > 0 && ifAlreadyRegistered == IfAlreadyRegistered.Keep)
                {
                    return;
                }

                if (ifAlreadyRegistered == IfAlreadyRegistered.Replace)
                {
                    _registrations.RemoveAll(existing.Contains);
                }

                _registrations.Add(registration);
            }
        }

        private Registration Find(Type serviceType, object serviceKey)
        {
            lock (_sync)
            {
                return _registrations.LastOrDefault(r => r.Matches(serviceType, serviceKey));
            }
        }

        private bool IsAutoConcrete(Type type) =>
            Rules.ResolvesConcreteTypes && type.IsClass && !type.IsAbstract && !type.IsPrimitive && type != typeof(string)
            && !type.ContainsGenericParameters && !typeof(Delegate).IsAssignableFrom(type);

        /// <summary>
        /// Registered, or a class one of whose constructors can be satisfied from the container.
        /// </summary>
        private bool CanResolve(Type type, HashSet<Type> visiting = null)
        {
            if (Find(type, null) != null)
            {
                return true;
            }

            visiting ??= new HashSet<Type>();
            if (!IsAutoConcrete(type) || !visiting.Add(type))
            {
                return false;
            }

            try
            {
                return type.GetConstructors().Any(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, visiting)));
            }
            finally
            {
                visiting.Remove(type);
            }
        }

        internal object Track(object created)
        {
            if (created is IDisposable disposable)
            {
                lock (_sync)
                {
                    _created.Add(disposable);
                }
            }

            return created;
        }

        /// <summary>
        /// Picks, among the public constructors, the one that uses the most custom values and
        /// then has the most parameters, whose every parameter can be given: a custom value
        /// (resolve-time first, then registration-time), a resolvable service or a default value.
        /// </summary>
        private object Construct(Type implementationType, Parameters made, Parameters resolveTime)
        {
            _resolving ??= new HashSet<Type>();
            if (!_resolving.Add(implementationType))
            {
                throw new ContainerException($"Recursive dependency of {implementationType}");
            }

            try
            {
                var candidates = implementationType.GetConstructors()
                    .Select(c => (Ctor: c, Params: c.GetParameters()))
                    .Where(c => c.Params.All(p => HasCustom(p, made, resolveTime) || CanResolve(p.ParameterType) || p.HasDefaultValue))
                    .OrderByDescending(c => c.Params.Count(p => HasCustom(p, made, resolveTime)))
                    .ThenByDescending(c => c.Params.Length)
                    .ToList();
                if (candidates.Count == 0)
                {
                    throw new ContainerException($"No constructor of {implementationType} can be satisfied");
                }

                var (ctor, parameters) = candidates[0];
                var args = parameters.Select(p => Argument(p, made, resolveTime)).ToArray();
                try
                {
                    return ctor.Invoke(args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
            finally
            {
                _resolving.Remove(implementationType);
            }
        }

        private static bool HasCustom(ParameterInfo p, Parameters made, Parameters resolveTime) =>
            (made != null && made.TryGet(p, out _)) || (resolveTime != null && resolveTime.TryGet(p, out _));

        private object Argument(ParameterInfo p, Parameters made, Parameters resolveTime)
        {
            if (resolveTime != null && resolveTime.TryGet(p, out var value))
            {
                return value;
            }

            if (made != null && made.TryGet(p, out value))
            {
                return value;
            }

            return CanResolve(p.ParameterType) ? Resolve(p.ParameterType, null, resolveTime?.Typed()) : p.DefaultValue;
        }

        private sealed class Registration
        {
            private readonly IReuse _reuse;
            private readonly Func<Parameters, object> _create;
            private readonly object _instanceSync = new object();
            private bool _hasInstance;
            private object _instance;

            public Registration(Type serviceType, object key, IReuse reuse, Func<Parameters, object> create)
            {
                ServiceType = serviceType;
                Key = key;
                _reuse = reuse ?? Reuse.Transient;
                _create = create;
            }

            public Type ServiceType { get; }

            public object Key { get; }

            public bool Matches(Type serviceType, object key) => ServiceType == serviceType && Equals(Key, key);

            public object Get(Parameters resolveTime, Container container)
            {
                if (_reuse != Reuse.Singleton)
                {
                    return _create(resolveTime);
                }

                lock (_instanceSync)
                {
                    if (!_hasInstance)
                    {
                        _instance = container.Track(_create(resolveTime));
                        _hasInstance = true;
                    }

                    return _instance;
                }
            }
        }
    }
}
