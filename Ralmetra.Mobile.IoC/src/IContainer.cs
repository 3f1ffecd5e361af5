using System;
using System.Collections.Generic;

namespace Ralmetra.Mobile.IoC
{
    /// <summary>
    /// The app's container. A later registration of the same service (and name) replaces the
    /// earlier one. Constructors are auto-wired from the registered services.
    /// </summary>
    public interface IContainer : IDisposable
    {
        /// <summary>
        /// Each parameter goes to the constructor parameter of its name.
        /// </summary>
        T Resolve<T>(params Parameter[] parameters);

        T Resolve<T>(string name, params Parameter[] parameters);

        /// <summary>
        /// The argument goes to the constructor parameter that takes a TArg.
        /// </summary>
        T Resolve<T, TArg>(TArg arg);

        T Resolve<T, TArg1, TArg2>(TArg1 arg1, TArg2 arg2);

        /// <summary>
        /// Each value goes to the constructor parameter named after the value's type
        /// (ToParameterName).
        /// </summary>
        T ResolveWithParameter<T>(params object[] parameters);

        T ResolveWithParameter<T>(string name, object value);

        /// <summary>
        /// Every registration of T, named or not.
        /// </summary>
        IEnumerable<T> ResolveAll<T>();

        /// <summary>
        /// A new TTo on every resolve; each ConstructorParameter goes to the constructor parameter
        /// of its type.
        /// </summary>
        IContainer RegisterType<TFrom, TTo>(params ConstructorParameter[] parameters) where TTo : TFrom;

        IContainer RegisterType<T>(Func<T> factory);

        IContainer RegisterType<T>(Func<T> factory, string name);

        /// <summary>
        /// One TTo, made on the first resolve and disposed with the container.
        /// </summary>
        IContainer RegisterAsSingleton<TFrom, TTo>(params ConstructorParameter[] parameters) where TTo : TFrom;

        IContainer RegisterConstant<T>(T value);
    }
}
