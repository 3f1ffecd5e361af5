using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    public static class NotifyPropertyChangedExtensions
    {
        /// <summary>
        /// Method objserves all properties in given
        /// <see cref="INotifyPropertyChanged"/> instance
        /// </summary>
        /// <typeparam name="T">type of object that impelement <see cref="INotifyPropertyChanged"/> interface</typeparam>
        /// <param name="subject">service instance</param>
        /// <returns></returns>
        public static IObservable<PropertyChangedEventArgs> PropertyChangedAsObservable<T>(this T subject)
            where T : INotifyPropertyChanged
        {
            // The handler is attached on each subscribe and detached on dispose, so holding the
            // subscription keeps the subject referenced.
            return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                x => subject.PropertyChanged += x,
                x => subject.PropertyChanged -= x)
                .Select(x => x.EventArgs);
        }

        /// <summary>
        /// Method observes the given property defined by lamda expression given as lambda
        /// then ocasinionaly reevaluates its value whenever <see cref="INotifyPropertyChanged.PropertyChanged"/> is fired
        /// and returns this value to the subscriber
        /// </summary>
        /// <param name="isPushCurrentValueAtFirst">if false, then current value is not pushed at first</param>
        /// <typeparam name="TSubject">type of object that impelement <see cref="INotifyPropertyChanged"/> interface</typeparam>
        /// <typeparam name="TProperty">type of the property</typeparam>
        /// <param name="subject">instance of the service</param>
        /// <param name="propertySelector">f => f.PropertyName</param>
        /// <returns>decorator source emiting current value of the property value</returns>
        public static IObservable<TProperty> ObservePropertyWithValue<TSubject, TProperty>(
            this TSubject subject,
            Expression<Func<TSubject, TProperty>> propertySelector, bool isPushCurrentValueAtFirst = true)
            where TSubject : INotifyPropertyChanged
        {
            string propertyName;
            var accessor = AccessorCache<TSubject>.LookupGet(propertySelector, out propertyName);
            
            // Shared across subscriptions to the returned observable, so only the first subscriber
            // receives the current value.
            bool isFirst = true;

            return Observable.Defer(
                () =>
                {
                    // The flag is read and cleared inside Defer so that it is evaluated per
                    // subscription, not when the observable is built.
                    bool isItFirstRun = isFirst;
                    isFirst = false;
                    var observable = PropertyChangedAsObservable(subject)
                        .Where(e => e.PropertyName == propertyName)
                        .Select(_ => accessor(subject));

                    // The current value is read at subscription time, not when
                    // ObservePropertyWithValue was called.
                    return isPushCurrentValueAtFirst && isItFirstRun 
                        ? observable.StartWith(accessor(subject)) 
                        : observable;
                });
        }

        /// <summary>
        /// Method observes changes of the given property in
        /// <see cref="INotifyPropertyChanged"/> instance
        /// </summary>
        /// <typeparam name="TSubject">type of object that impelement <see cref="INotifyPropertyChanged"/> interface</typeparam>
        /// <typeparam name="TProperty">type of the property</typeparam>
        /// <param name="subject">service instance</param>
        /// <param name="propertySelector">property to observe defined as lambda</param>
        /// <param name="pushNow">if true, method will emit a notification at first</param>
        /// <returns></returns>
        public static IObservable<Unit> ObserveForChange<TSubject, TProperty>(this TSubject subject,
            Expression<Func<TSubject, TProperty>> propertySelector, bool pushNow = true) where TSubject : INotifyPropertyChanged
        {
            // Only the selector's final member name is matched, so x => x.A.B reacts to changes
            // named B.
            var subjectName = Expressions.GetPropertyName(propertySelector);
        
            var result =
                subject.PropertyChangedAsObservable()
                    .Where(p => p.PropertyName == subjectName)
                    .Select(_ => Unit.Default);

            // StartWith emits immediately on each subscription, before any property change.
            return pushNow ? result.StartWith(Unit.Default) : result;
        }
    }
}
