/*
 * Moq helpers for tests. One sets up a property on a mocked INotifyPropertyChanged and raises
 * PropertyChanged for it. The others wire a settings writer and a realm factory to mocks the test
 * passes in.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Moq;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Realms;

namespace Ralmetra.Mobile.Tests.Utils {
    public static class MockExtensions {
        public static void NotifyPropertyChanged<T, TResult>(this Mock<T> mock, Expression<Func<T, TResult>> expression, TResult setupValue) where T : class, INotifyPropertyChanged {
            if (mock == null) throw new ArgumentNullException(nameof(mock));
            if (expression == null) throw new ArgumentNullException(nameof(expression));
            if (setupValue == null) throw new ArgumentNullException(nameof(setupValue));
            // Only a plain member access such as m => m.Title passes, and its member name becomes
            // the event's property name; a method-call body throws ArgumentException.
            if (!(expression.Body is MemberExpression memberExpression)) throw new ArgumentException($"{nameof(expression)}.{nameof(expression.Body)} is not {nameof(MemberExpression)}");
            
            mock.Setup(expression).Returns(setupValue);
            // The setup runs first, so handlers that read the property when the event fires
            // already get setupValue.
            mock.Raise(m => m.PropertyChanged += null, new PropertyChangedEventArgs(memberExpression.Member.Name));
        }

        /// <summary>
        /// A settings writer whose account writes run on these account settings.
        /// </summary>
        public static Mock<ISettingsWriter> Writer(this Mock<IAccountSettings> accountSettings) {
            var writer = new Mock<ISettingsWriter>();
            // Each WriteSettings call runs its action at once on the account settings object, so
            // tests can verify those writes on that mock.
            writer.Setup(x => x.WriteSettings(It.IsAny<Action<IAccountSettings>>())).Callback<Action<IAccountSettings>>(write => write(accountSettings.Object));
            return writer;
        }

        /// <summary>
        /// A realm factory that opens this realm, whose settings repository holds these account
        /// settings.
        /// </summary>
        public static Mock<IRealmFactory> FactoryWithSettings(this Realm realm, Mock<ISettingsRepository> settingsRepository, Mock<IAccountSettings> accountSettings) {
            settingsRepository.SetupGet(x => x.Account).Returns(accountSettings.Object);
            var factory = new Mock<IRealmFactory>();
            factory.Setup(x => x.GetInstance()).Returns(realm);
            // Matches only calls that pass this realm; any other realm gets Moq's default return
            // value.
            factory.Setup(x => x.GetRealmRepository<ISettingsRepository>(realm)).Returns(settingsRepository.Object);
            return factory;
        }
    }
}
