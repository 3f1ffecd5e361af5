namespace Ralmetra.Core.Utils.Client;

using System;
using System.Collections.Generic;

/// <summary>
/// Process-wide singletons made on first request by the factory method set for their type.
/// </summary>
public static class SingletonFactory
{
    private static readonly object Sync = new object();
    private static readonly Dictionary<Type, Func<object>> Factories = new Dictionary<Type, Func<object>>();
    private static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();

    /// <summary>
    /// Sets the factory of T (a later one replaces it while no instance is made yet) and returns
    /// the getter of the singleton.
    /// </summary>
    public static Func<T> FactoryMethod<T>(Func<T> factory)
    {
        ArgumentNullException.ThrowIfNull(factory);
        lock (Sync)
        {
            Factories[typeof(T)] = () => factory();
        }

        return Instance<T>;
    }

    /// <summary>
    /// The one T, made by its factory method on the first call.
    /// </summary>
    public static T Instance<T>()
    {
        lock (Sync)
        {
            if (!Instances.TryGetValue(typeof(T), out var instance))
            {
                if (!Factories.TryGetValue(typeof(T), out var factory))
                {
                    throw new InvalidOperationException($"No factory method set for {typeof(T)}");
                }

                instance = factory();
                Instances[typeof(T)] = instance;
            }

            return (T)instance;
        }
    }
}
