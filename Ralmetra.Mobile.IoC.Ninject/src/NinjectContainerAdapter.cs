/*
 * Wraps a Ninject kernel behind the IContainer interface, turning its resolve and register calls
 * into kernel requests and bindings. Each adapter creates and keeps its own StandardKernel, so
 * bindings made through one instance are seen only by resolves on that same instance. Register
 * methods return the adapter so calls can be chained.
 */
using System;
using System.Linq;
using Ralmetra.Mobile.IoC;
using Ninject;

namespace Ralmetra.Mobile.IoC.Ninject
{
    public class NinjectContainerAdapter : IContainer
    {
        private readonly global::Ninject.IKernel _kernel;

        public NinjectContainerAdapter()
        {
            _kernel = new global::Ninject.StandardKernel();
        }

        public T Resolve<T>(params Parameter[] parameter)
        {
            // A null or empty list resolves with no constructor arguments; otherwise each
            // Parameter becomes a ConstructorArgument matched by constructor parameter name.
            if (parameter == null || !parameter.Any())
                return _kernel.Get<T>();
            return
                _kernel.Get<T>(
                    parameter
                        .Select(x => new global::Ninject.Parameters.ConstructorArgument(x.Name, x.Value))
                        .ToArray());
        }

        public T Resolve<T>(string name, params Parameter[] parameters)
        {
            if (parameters == null || !parameters.Any())
                return _kernel.Get<T>(name);
            return
                _kernel.Get<T>(
                    name,
                    parameters
                        .Select(x => new global::Ninject.Parameters.ConstructorArgument(x.Name, x.Value))
                        .ToArray());
        }

        public T ResolveWithParameter<T>(params object[] parameters)
        {
            if (parameters == null || !parameters.Any())
                return _kernel.Get<T>();
            // The argument name comes from each value's runtime type via ToParameterName, so two
            // values of the same type get the same name.
            var p = parameters
                .Select(x => new global::Ninject.Parameters.ConstructorArgument(x.GetType().ToParameterName(), x))
                .ToArray();
            return _kernel.Get<T>(p);
        }

        public T ResolveWithParameter<T>(string name, object value)
        {
            return _kernel.Get<T>(
                new global::Ninject.Parameters.ConstructorArgument(name, value));
        }

        public System.Collections.Generic.IEnumerable<T> ResolveAll<T>()
        {
            return _kernel.GetAll<T>();
        }

        public IContainer RegisterType<TFrom, TTo>(params ConstructorParameter[] parameters) where TTo : TFrom
        {
            // Each ConstructorParameter is attached to this binding, so its value is supplied
            // whenever TTo is built for TFrom.
            var to = _kernel.Bind<TFrom>().To<TTo>();
            foreach (var p in parameters)
                to.WithConstructorArgument(p.Type, p.Value);
            return this;
        }

        public IContainer RegisterAsSingleton<TFrom, TTo>(params ConstructorParameter[] parameters) where TTo : TFrom
        {
            // The kernel builds TTo once and returns that instance for every later resolve of
            // TFrom, so the arguments matter only on that first build.
            var to = _kernel.Bind<TFrom>().To<TTo>().InSingletonScope();
            foreach (var p in parameters)
                to.WithConstructorArgument(p.Type, p.Value);
            return this;
        }

        public IContainer RegisterConstant<TTo>(TTo contstant)
        {
            // The kernel never constructs TTo here; every resolve returns this same object.
            _kernel.Bind<TTo>().ToConstant<TTo>(contstant);
            return this;
        }
    }
}
