using System;

namespace Ralmetra.Mobile.IoC
{
    /// <summary>
    /// A value for the constructor parameter of this type, given at registration.
    /// </summary>
    public record ConstructorParameter(Type Type, object Value);
}
