using System;
using System.Collections.Generic;
using System.Linq;
using DryIoc;

namespace Ralmetra.Mobile.IoC.DryIoc
{
    /// <summary>
    /// IContainer on a DryIoc container. Every registration replaces the earlier one of the same
    /// service and name; unregistered classes are made from their constructors.
    /// </summary>
    public class DryIocAdapter : IContainer
    {
        private readonly Container _container = new Container(Rules.Default.WithConcreteTypeDynamicRegistrations());

        /// <summary>
        /// The adapter answers for IContainer itself, so constructors that take the container get it.
        /// </summary>
        public DryIocAdapter()
        {
            _container.RegisterInstance(this, typeof(IContainer));
        }

        /// <summary>
        /// The DryIoc container behind the adapter, for tests that change registrations directly.
        /// </summary>
        public Container GetTestContainer() => _container;

        public T Resolve<T>(params Parameter[] parameters) => Resolve<T>(null, parameters);

        public T Resolve<T>(string name, params Parameter[] parameters) =>
            _container.Resolve<T>(name, (parameters ?? Array.Empty<Parameter>()).Aggregate(Parameters.Of, (all, p) => all.Name(p.Name, p.Value)));

        public T Resolve<T, TArg>(TArg arg) => _container.Resolve<T>(made: Parameters.Of.Type(typeof(TArg), arg));

        public T Resolve<T, TArg1, TArg2>(TArg1 arg1, TArg2 arg2) =>
            _container.Resolve<T>(made: Parameters.Of.Type(typeof(TArg1), arg1).Type(typeof(TArg2), arg2));

        public T ResolveWithParameter<T>(params object[] parameters) =>
            Resolve<T>((parameters ?? Array.Empty<object>()).Select(x => new Parameter(x.GetType().ToParameterName(), x)).ToArray());

        public T ResolveWithParameter<T>(string name, object value) => Resolve<T>(new Parameter(name, value));

        public IEnumerable<T> ResolveAll<T>() => _container.ResolveMany<T>();

        public IContainer RegisterType<TFrom, TTo>(params ConstructorParameter[] parameters) where TTo : TFrom =>
            Register<TFrom, TTo>(Reuse.Transient, parameters);

        public IContainer RegisterType<T>(Func<T> factory) => RegisterType(factory, null);

        public IContainer RegisterType<T>(Func<T> factory, string name)
        {
            _container.RegisterDelegate(_ => factory(), Reuse.Transient, name, IfAlreadyRegistered.Replace);
            return this;
        }

        public IContainer RegisterAsSingleton<TFrom, TTo>(params ConstructorParameter[] parameters) where TTo : TFrom =>
            Register<TFrom, TTo>(Reuse.Singleton, parameters);

        public IContainer RegisterConstant<T>(T value)
        {
            _container.RegisterInstance(value, typeof(T));
            return this;
        }

        public void Dispose() => _container.Dispose();

        private IContainer Register<TFrom, TTo>(IReuse reuse, ConstructorParameter[] parameters) where TTo : TFrom
        {
            var made = (parameters ?? Array.Empty<ConstructorParameter>()).Aggregate(Parameters.Of, (all, p) => all.Type(p.Type, p.Value));
            _container.Register<TFrom, TTo>(reuse, made, ifAlreadyRegistered: IfAlreadyRegistered.Replace);
            return this;
        }
    }
}
