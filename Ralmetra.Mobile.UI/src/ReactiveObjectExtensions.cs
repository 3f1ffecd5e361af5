using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using ReactiveUI;
using Ralmetra.Core.Utils.Client.Extensions;

namespace Ralmetra.Mobile.UI;

/// <summary>
/// The property helpers the older view models and screens use on ReactiveUI models.
/// </summary>
public static class ReactiveObjectExtensions
{
    /// <summary>
    /// The values of a property (or a chain of them) of a model as they change: ReactiveUI's
    /// ObservableForProperty with its beforeChange and skipInitial (as ReactiveUI's: after the change,
    /// skipping the initial value), giving the values themselves.
    /// </summary>
    public static IObservable<TValue> ObservableFor<TSender, TValue>(this TSender sender, Expression<Func<TSender, TValue>> property, bool beforeChange = false, bool skipInitial = true)
        where TSender : class =>
        sender.ObservableForProperty(property, beforeChange, skipInitial).Select(change => change.Value);

    /// <summary>
    /// Raises the change of the property the selector names, e.g. this.RaisePropertyChanged(x => x.Items).
    /// </summary>
    public static void RaisePropertyChanged<TSender, TValue>(this TSender sender, Expression<Func<TSender, TValue>> property)
        where TSender : IReactiveObject =>
        IReactiveObjectExtensions.RaisePropertyChanged(sender, property.GetPropertyName());
}
