using System;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace Ralmetra.Extensions;

public static class BindableObjectExtensions
{
    /// <summary>
    /// Binds the property to a value read from the binding context as a T by the getter, which also
    /// tells whether it has one (without one, the property gets its fallback). The value is read again
    /// when the context raises a change of any of T's properties.
    /// </summary>
    public static void SetBinding<T, TProp>(this BindableObject bindable, BindableProperty property, Func<T, (TProp, bool)> getter)
    {
        var handlers = typeof(T).GetProperties()
            .Select(p => Tuple.Create<Func<T, object>, string>(source => source, p.Name))
            .ToArray();
        bindable.SetBinding(property, new TypedBinding<T, TProp>(getter, null, handlers));
    }
}
