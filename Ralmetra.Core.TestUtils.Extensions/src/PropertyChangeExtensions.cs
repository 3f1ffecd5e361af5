/*
 * Test helpers that check whether running an action on an INotifyPropertyChanged object raises
 * PropertyChanged for one property. Each method subscribes to the event through Rx, keeps only
 * events whose name matches the property from the expression, sets a local flag when one arrives,
 * runs the action and then asserts on the flag.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using NUnit.Framework;

namespace Ralmetra.Core.TestUtils.Extensions
{
    public static class PropertyChangeExtensions
    {
        public static void AssertPropertyChangedWasRaised<T, TP>
            (this T sut, Expression<Func<T, TP>> property, Action<T> action) where T : INotifyPropertyChanged
        {
            if (sut == null) throw new ArgumentNullException(nameof(sut));
            if (action == null) throw new ArgumentNullException(nameof(action));

            var wasRaised = false;
            var propertyName = property.GetPropertyName();
            // Subscribing attaches the handler to sut and disposing at the end of the using
            // detaches it. Scheduler.Immediate runs the callback on the raising thread, so an
            // event raised synchronously inside the action sets the flag before the assert.
            using (Observable
                .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    handler => handler.Invoke, h => sut.PropertyChanged += h, h => sut.PropertyChanged -= h)
                .Select(e => e.EventArgs.PropertyName)
                .Where(p => string.Equals(p, propertyName))
                .ObserveOn(Scheduler.Immediate)
                .Subscribe(e => { wasRaised = true; }))
            {
                action(sut);
                // Events raised after the action returns, for example from another thread, are not
                // seen.
                Assert.IsTrue(wasRaised);
            }
        }

        public static void AssertPropertyChangedWasNotRaised<T, TP>
            (this T sut, Expression<Func<T, TP>> property, Action<T> action) where T : INotifyPropertyChanged
        {
            if (sut == null) throw new ArgumentNullException(nameof(sut));
            if (action == null) throw new ArgumentNullException(nameof(action));

            var wasRaised = false;
            var propertyName = property.GetPropertyName();
            using (Observable
                .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    handler => handler.Invoke, h => sut.PropertyChanged += h, h => sut.PropertyChanged -= h)
                .Select(e => e.EventArgs.PropertyName)
                .Where(p => string.Equals(p, propertyName))
                .ObserveOn(Scheduler.Immediate)
                .Subscribe(e => { wasRaised = true; }))
            {
                action(sut);
                // Events for other property names are filtered out, so they do not make this
                // assertion fail.
                Assert.IsFalse(wasRaised);
            }
        }
    }
}
