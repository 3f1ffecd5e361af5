using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Moq;

namespace Ralmetra.Mobile.Tests.Utils {
    public static class MockExtensions {
        /// <summary>
        /// Sets up the property to return the value, then raises PropertyChanged with that
        /// property's name, so listeners that reread the property see the new value.
        /// </summary>
        public static void NotifyPropertyChanged<T, TResult>(this Mock<T> mock, Expression<Func<T, TResult>> expression, TResult setupValue) where T : class, INotifyPropertyChanged {
            if (mock == null) throw new ArgumentNullException(nameof(mock));
            if (expression == null) throw new ArgumentNullException(nameof(expression));
            if (setupValue == null) throw new ArgumentNullException(nameof(setupValue));
            // Only a plain member access such as m => m.Title works, because its member name
            // becomes the event's property name.
            if (!(expression.Body is MemberExpression memberExpression)) throw new ArgumentException($"{nameof(expression)}.{nameof(expression.Body)} is not {nameof(MemberExpression)}");
            
            mock.Setup(expression).Returns(setupValue);
            mock.Raise(m => m.PropertyChanged += null, new PropertyChangedEventArgs(memberExpression.Member.Name));
        }
    }
}
