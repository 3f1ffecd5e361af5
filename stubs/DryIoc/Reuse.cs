// Stands in for DryIoc (reuse kinds, registration options; the DryIoc package is not served here).
using System;

namespace DryIoc
{
    public interface IReuse
    {
    }

    /// <summary>
    /// Transient: a new object on every resolve. Singleton: one object per container, made on the
    /// first resolve.
    /// </summary>
    public static class Reuse
    {
        public static readonly IReuse Transient = new Kind();

        public static readonly IReuse Singleton = new Kind();

        private sealed class Kind : IReuse
        {
        }
    }

    /// <summary>
    /// What a registration does when the service (with the same key) is registered already.
    /// </summary>
    public enum IfAlreadyRegistered
    {
        AppendNotKeyed,
        Throw,
        Keep,
        Replace
    }

    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string message) : base(message)
        {
        }
    }

    public interface IResolverContext
    {
        object Resolve(Type serviceType, object serviceKey = null);
    }

    /// <summary>
    /// Container rules: with concrete type dynamic registrations an unregistered class is made
    /// from its constructor as if registered transient.
    /// </summary>
    public sealed class Rules
    {
        public static readonly Rules Default = new Rules(false);

        private Rules(bool concreteTypes)
        {
            ResolvesConcreteTypes = concreteTypes;
        }

        public bool ResolvesConcreteTypes { get; }

        public Rules WithConcreteTypeDynamicRegistrations() => new Rules(true);
    }
}
