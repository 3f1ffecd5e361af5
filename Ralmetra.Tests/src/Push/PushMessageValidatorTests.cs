/*
 * Unit tests for PushMessageValidator, each building a push Message, stubbing device push
 * properties through a Moq mock of IPushProperties, and asserting what Validate returns. Validate
 * returns an Option of PushRejection: None means the message was accepted, and Some carries a
 * Reason that the tests compare against PushRejectionReason. SetUp resets the UI culture and the
 * mock before every test, and each test then overrides only the properties its case depends on.
 * NUnit test case sources generate the combinations of subscription states and target groups used
 * by the two activated-device tests.
 */
using System.Globalization;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Push.Content;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Properties;
using Ralmetra.Push;
using Moq;
using NUnit.Framework;
using Optional;
using Optional.Unsafe;
using Message = Ralmetra.Core.Comm.Push.Content.Message;
using Filter = Ralmetra.Core.Comm.Push.Content.Filter;
using PushLocale = Ralmetra.Core.Comm.Push.Content.PushLocale;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Ralmetra.Core.Comm.Push;

namespace Ralmetra.Tests.Push
{
    [TestFixture]
    public class PushMessageValidatorTests
    {
        private IContainer _container;
        private Mock<IPushProperties> _pushProperties;

        [SetUp]
        public void SetUp()
        {            
            // The UI culture is pinned to invariant so any culture-dependent check starts from the
            // same baseline in every test; the language tests replace it with a specific culture
            // before validating.
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            _container = new DryIocAdapter();
            _pushProperties = new Mock<IPushProperties>();
            // Enables property tracking on the mock; tests then use SetupGet on Country,
            // IsActivated or UnlimitedState to fix the value the validator reads for that case.
            _pushProperties.SetupAllProperties();
            ConfigureContainer();
        }

        private void ConfigureContainer()
        {
            // The shared application configuration runs first, and then the mock instance is
            // registered as the IPushProperties constant on the same container.
            IoCContainer.ConfigureContainer(_container);
            _container.RegisterConstant<IPushProperties>(_pushProperties.Object);
        }

        /// <summary>
        /// Builds a message for one action. The two factories take title before content, but the
        /// constructor used for the remaining actions takes content first. Blank title or content
        /// throws ArgumentNullException, and any action not listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private Message CreateMessage(PushAction action, string title = "title", string content = "content")
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                throw new ArgumentNullException(nameof(content));
            }

            if (string.IsNullOrWhiteSpace(title))
            {
                throw new ArgumentNullException(nameof(title));
            }

            switch (action)
            {
                case PushAction.ShowBookDetails:
                    // The book id and the URL in the next case are fixed test values that each
                    // factory needs as its extra argument.
                    return Message.ShowBookDetails(title, content, 123);
                case PushAction.OpenUrl:
                    return Message.OpenUrl(title, content, "https://shop.example");
                case PushAction.NotifyUser:
                case PushAction.ShowCashbackForm:
                case PushAction.RunSync:
                    return new Message(content, title, action);
                default:
                    throw new ArgumentOutOfRangeException(nameof(action));
            }
        }

        /// <summary>
        /// Attaches an empty Filter because the tests expect a NotifyUser or OpenUrl message with
        /// no filter to be rejected with MissingRequiredParameter; tests then set the specific
        /// filter fields they exercise.
        /// </summary>
        private Message CreateValidMessage(PushAction action)
        {
            var message = CreateMessage(action);
            message.Filter = new Filter();
            return message;
        }

        [Test]
        public void Null_Message_Should_Cause_Exception()
        {
            var validator = new PushMessageValidator(_pushProperties.Object);
            // Passing null is expected to throw rather than return a rejection.
            Assert.Throws<ArgumentNullException>(() => validator.Validate(null));
        }
        
        [Test]
        public void Message_With_RunSync_Action_Should_Pass_Validation()
        {
            // No filter is attached here, and the test still expects RunSync to pass with no
            // rejection.
            var message = CreateMessage(PushAction.RunSync);
            var validator = new PushMessageValidator(_pushProperties.Object);
            var result = validator.Validate(message);
            Assert.AreEqual(expected: Optional.Option.None<PushRejection>(), actual: result);
        }

        [Test]
        public void Message_With_ActionType_Out_Of_Range_Should_Be_Rejected()
        {
            // Takes the largest underlying value in PushAction and adds one, so the cast produces
            // a value with no named member; for example, if the highest member is 4, the message
            // carries action 5.
            var maxAvailableAction = Enum.GetValues(typeof(PushAction)).Cast<int>().Max();
            var outOfRangeAction = maxAvailableAction + 1;
            var message = new Message("content", "title", (PushAction) outOfRangeAction)
            {
                Filter = new Filter()
            };

            var validator = new PushMessageValidator(_pushProperties.Object);
            var result = validator.Validate(message);
            // ValueOrFailure throws when the result is None, so an accepted message fails this
            // test instead of reaching the Reason comparison.
            Assert.AreEqual(PushRejectionReason.UnsupportedAction, result.ValueOrFailure().Reason);
        }

        [Test]
        public void Notification_Message_With_Unsupported_ActionType_Should_Be_Rejected(
            [Values(PushAction.ShowBookDetails, PushAction.ShowCashbackForm)]
            PushAction action)
        {
            // Both ShowBookDetails and ShowCashbackForm are expected to be rejected as unsupported
            // for this kind of message even with a filter present.
            var message = CreateValidMessage(action);
            var validator = new PushMessageValidator(_pushProperties.Object);
            var result = validator.Validate(message);

            Assert.AreEqual(PushRejectionReason.UnsupportedAction, result.ValueOrFailure().Reason);
        }

        [Test]
        public void Notification_Message_With_Newer_Protocol_Version_Than_Supported_Should_Be_Rejected(
            [Values(PushAction.ShowBookDetails, PushAction.ShowCashbackForm)]
            PushAction action)
        {
            var message = CreateValidMessage(action);
            // With the same two actions but protocol V3, the expected reason becomes
            // IncompatibleVersion instead of UnsupportedAction, so the version outcome is expected
            // to win over the action outcome.
            message.Version = PushProtocol.V3;
            var validator = new PushMessageValidator(_pushProperties.Object);
            var result = validator.Validate(message);

            Assert.AreEqual(PushRejectionReason.IncompatibleVersion, result.ValueOrFailure().Reason);
        }

        [Test]
        public void Notification_Message_With_No_Filter_Set_Should_Be_Rejected(
            [Values(PushAction.NotifyUser, PushAction.OpenUrl)]
            PushAction action)
        {
            var message = CreateValidMessage(action);
            message.Filter = null;
            var validator = new PushMessageValidator(_pushProperties.Object);

            var result = validator.Validate(message);
            Assert.AreEqual(PushRejectionReason.MissingRequiredParameter, result.ValueOrFailure().Reason);
        }

        [Test]
        public void Notification_Message_For_Any_Country_Should_Pass_Validation(
            [Values(Country.Pl, Country.De)]
            Country country,
            [Values(PushAction.NotifyUser, PushAction.OpenUrl)]
            PushAction action)
        {
            // The device country is wrapped in Some so the validator sees a known country, and
            // PushLocale.Any is expected to match both Pl and De.
            _pushProperties.SetupGet(x => x.Country).Returns(country.Some());
            var message = CreateValidMessage(action);
            message.Filter.Country = PushLocale.Any;
            var validator = new PushMessageValidator(_pushProperties.Object);

            var result = validator.Validate(message);
            Assert.AreEqual(Optional.Option.None<PushRejection>(), result);
        }

        [TestCase(Country.Pl, PushLocale.De, PushAction.NotifyUser)]
        [TestCase(Country.Pl, PushLocale.De, PushAction.OpenUrl)]
        [TestCase(Country.De, PushLocale.Pl, PushAction.NotifyUser)]
        [TestCase(Country.De, PushLocale.Pl, PushAction.OpenUrl)]
        public void Notification_Message_For_Other_Country_Should_Be_Rejected(Country country, PushLocale locale,
            PushAction action)
        {
            // Each case pairs a device country with the opposite locale, for example device Pl
            // with filter De, and expects DifferentParameterValue.
            _pushProperties.SetupGet(x => x.Country).Returns(country.Some());
            var message = CreateValidMessage(action);
            message.Filter.Country = locale;
            var validator = new PushMessageValidator(_pushProperties.Object);

            var result = validator.Validate(message);
            Assert.AreEqual(PushRejectionReason.DifferentParameterValue, result.ValueOrFailure().Reason);
        }

        [TestCase(Country.Pl, PushLocale.Pl, PushAction.NotifyUser)]
        [TestCase(Country.Pl, PushLocale.Pl, PushAction.OpenUrl)]
        [TestCase(Country.De, PushLocale.De, PushAction.NotifyUser)]
        [TestCase(Country.De, PushLocale.De, PushAction.OpenUrl)]
        public void Notification_Message_For_Matching_Country_Should_Pass_Validation(Country country,
            PushLocale locale, PushAction action)
        {
            _pushProperties.SetupGet(x => x.Country).Returns(country.Some());
            var message = CreateValidMessage(action);
            message.Filter.Country = locale;
            var validator = new PushMessageValidator(_pushProperties.Object);

            var result = validator.Validate(message);
            Assert.AreEqual(Optional.Option.None<PushRejection>(), result);
        }

        [Test]
        public void Notification_Message_For_Any_Language_Should_Pass_Validation(
            [Values(PushAction.NotifyUser, PushAction.OpenUrl)]
            PushAction action)
        {
            // Runs under the invariant UI culture from SetUp, and Any is expected to pass
            // regardless.
            var message = CreateValidMessage(action);
            message.Filter.Language = PushLocale.Any;
            var validator = new PushMessageValidator(_pushProperties.Object);

            var result = validator.Validate(message);
            Assert.AreEqual(Optional.Option.None<PushRejection>(), result);
        }

        [TestCase("pl-PL", PushLocale.De, PushAction.NotifyUser)]
        [TestCase("pl-PL", PushLocale.De, PushAction.OpenUrl)]
        [TestCase("de-DE", PushLocale.Pl, PushAction.NotifyUser)]
        [TestCase("de-DE", PushLocale.Pl, PushAction.OpenUrl)]
        public void Notification_Message_For_Other_Language_Should_Be_Rejected(string cultureName, PushLocale locale,
            PushAction action)
        {
            // The device language comes from the current UI culture; for example "pl-PL" against a
            // De filter is expected to give DifferentLanguage.
            CultureInfo.CurrentUICulture = new CultureInfo(cultureName);

            var message = CreateValidMessage(action);
            message.Filter.Language = locale;
            var validator = new PushMessageValidator(_pushProperties.Object);

            var result = validator.Validate(message);
            Assert.AreEqual(PushRejectionReason.DifferentLanguage, result.ValueOrFailure().Reason);
        }

        [TestCase("pl-PL", PushLocale.Pl, PushAction.NotifyUser)]
        [TestCase("pl-PL", PushLocale.Pl, PushAction.OpenUrl)]
        [TestCase("de-DE", PushLocale.De, PushAction.NotifyUser)]
        [TestCase("de-DE", PushLocale.De, PushAction.OpenUrl)]
        public void Notification_Message_For_Matching_Language_Should_Pass_Validation(string cultureName,
            PushLocale locale, PushAction action)
        {
            // Matching culture and locale, for example "de-DE" with De, is expected to produce no
            // rejection.
            CultureInfo.CurrentUICulture = new CultureInfo(cultureName);

            var message = CreateValidMessage(action);
            message.Filter.Language = locale;
            var validator = new PushMessageValidator(_pushProperties.Object);

            var result = validator.Validate(message);
            Assert.AreEqual(Optional.Option.None<PushRejection>(), result);
        }

        /// <summary>
        /// Each case sets the device activation to the opposite of the filter's LoggedIn
        /// requirement: activated with LoggedIn false, or not activated with LoggedIn true. Both
        /// combinations are expected to yield UserNotLoggedIn.
        /// </summary>
        [TestCase(true, false, PushAction.NotifyUser)]
        [TestCase(true, false, PushAction.OpenUrl)]
        [TestCase(false, true, PushAction.NotifyUser)]
        [TestCase(false, true, PushAction.OpenUrl)]
        public void Notification_Message_For_Different_Specified_Login_Status_Should_Be_Rejected(
            bool isActivated,
            bool loggedIn,
            PushAction action)
        {
            _pushProperties.SetupGet(x => x.IsActivated).Returns(isActivated.Some());
            var message = CreateValidMessage(action);
            // Target groups are cleared so that only the login requirement can decide the outcome.
            message.Filter.TargetUnlimitedGroups = null;
            message.Filter.LoggedIn = loggedIn;
            var validator = new PushMessageValidator(_pushProperties.Object);

            var result = validator.Validate(message);
            Assert.AreEqual(PushRejectionReason.UserNotLoggedIn, result.ValueOrFailure().Reason);
        }

        [Test]
        public void Notification_Message_With_Target_Group_For_Not_Activated_Should_Be_Rejected(
            [Values(
                UnlimitedState.Free,
                UnlimitedState.FreeTrial,
                UnlimitedState.Gold,
                UnlimitedState.InactiveFreeTrial,
                UnlimitedState.InactivePayer,
                UnlimitedState.Platinum)]
            UnlimitedState targetGroup,
            [Values(PushAction.NotifyUser, PushAction.OpenUrl)]
            PushAction action)
        {
            // The device is activated but has UnlimitedState None. A filter naming any single
            // other state is expected to be rejected with DeviceNotActivated.
            _pushProperties.SetupGet(x => x.IsActivated).Returns(true.Some());
            _pushProperties.SetupGet(x => x.UnlimitedState).Returns(UnlimitedState.None.Some());
            var message = CreateValidMessage(action);
            message.Filter.LoggedIn = null;
            message.Filter.TargetUnlimitedGroups = new[] { targetGroup };
            var validator = new PushMessageValidator(_pushProperties.Object);

            var result = validator.Validate(message);
            Assert.AreEqual(PushRejectionReason.DeviceNotActivated, result.ValueOrFailure().Reason);
        }

        /// <summary>
        /// Base for NUnit test case sources. NUnit builds a source class from its type and turns
        /// each object array it yields into one set of test arguments. AllUnlimitedStates re-reads
        /// the enum on every access, so each caller gets a fresh list.
        /// </summary>
        private abstract class PushTestCaseSource : IEnumerable
        {
            protected static List<UnlimitedState> AllUnlimitedStates => Enum.GetValues(typeof(UnlimitedState)).Cast<UnlimitedState>().ToList();
            protected static readonly List<PushAction> SupportedNotificationPushActions = new List<PushAction>(){ PushAction.NotifyUser, PushAction.OpenUrl};
            public abstract IEnumerator GetEnumerator();
        }

        /// <summary>
        /// For each action and each device state, yields growing target lists built only from the
        /// other states. With states A, B and C and device state A, it yields [B] and then [B, C],
        /// so the device state is never in the target list. That gives n*(n-1) cases per action.
        /// </summary>
        private class DifferentTargetGroupForActivatedTestTestCaseSource : PushTestCaseSource
        {
            public override IEnumerator GetEnumerator()
            {
                foreach (var pushAction in SupportedNotificationPushActions)
                {
                    foreach (var localState in AllUnlimitedStates)
                    {
                        List<UnlimitedState> expectedStates = new List<UnlimitedState>();
                        foreach (var state in AllUnlimitedStates.Where(expectedState => localState != expectedState))
                        {
                            expectedStates.Add(state);
                            // ToArray snapshots the list at this point, so later additions do not
                            // change arrays already yielded.
                            yield return new object[] { localState, expectedStates.ToArray(), pushAction };
                        }
                    }
                }                
            }
        }
        
        [TestCaseSource(typeof(DifferentTargetGroupForActivatedTestTestCaseSource))]
        public void Notification_Message_With_Different_Target_Group_For_Activated_Should_Be_Rejected(
            UnlimitedState state,
            UnlimitedState[] targetGroups,
            PushAction action)
        {
            // The device is activated with the generated state, and LoggedIn is cleared so that
            // only the target-group mismatch decides the expected DeviceNotActivated.
            _pushProperties.SetupGet(x => x.IsActivated).Returns(true.Some());
            _pushProperties.SetupGet(x => x.UnlimitedState).Returns(state.Some());
            var message = CreateValidMessage(action);
            message.Filter.LoggedIn = null;
            message.Filter.TargetUnlimitedGroups = targetGroups;
            var validator = new PushMessageValidator(_pushProperties.Object);

            var result = validator.Validate(message);
            Assert.AreEqual(PushRejectionReason.DeviceNotActivated, result.ValueOrFailure().Reason);
        }

        /// <summary>
        /// For each action and each device state, yields target lists that always begin with the
        /// device state. With states A, B and C and device state A, the inner loop yields [A], then
        /// [A, B], then [A, B, C]. The first yield happens when state equals the device state, so
        /// there are n*n cases per action.
        /// </summary>
        private class MatchingTargetGroupForActivatedTestTestCaseSource : PushTestCaseSource
        {
            public override IEnumerator GetEnumerator()
            {
                foreach (var pushAction in SupportedNotificationPushActions)
                {
                    foreach (var localState in AllUnlimitedStates)
                    {                        
                        var expectedStates = new List<UnlimitedState>() { localState };
                        foreach (var state in AllUnlimitedStates)
                        {
                            if (localState != state)
                            {
                                expectedStates.Add(state);
                            }
                            // The yield sits outside the if, so a case is produced on every inner
                            // iteration, including the one that adds nothing.
                            yield return new object[] { localState, expectedStates.ToArray(), pushAction };
                        }
                        
                    }
                }                
            }
        }

        [TestCaseSource(typeof(MatchingTargetGroupForActivatedTestTestCaseSource))]
        public void Notification_Message_With_Matching_Target_Group_For_Activated_Should_Pass_Validation(
            UnlimitedState currentState,
            UnlimitedState[] targetGroups,
            PushAction action)
        {
            _pushProperties.SetupGet(x => x.IsActivated).Returns(true.Some());
            _pushProperties.SetupGet(x => x.UnlimitedState).Returns(currentState.Some());
            var message = CreateValidMessage(action);
            // LoggedIn true agrees with the activated device, so the login check is expected to
            // pass alongside a target list that contains the device state.
            message.Filter.LoggedIn = true;
            message.Filter.TargetUnlimitedGroups = targetGroups;
            var validator = new PushMessageValidator(_pushProperties.Object);                

            var result = validator.Validate(message);
            Assert.AreEqual(Optional.Option.None<PushRejection>(), result);
        }

        /// <summary>
        /// Each case pairs an activation flag with target groups that are either null or contain
        /// only None, while the device reports UnlimitedState None. Every case is expected to pass
        /// whether or not the device is activated.
        /// </summary>
        [TestCase(false, false, null, PushAction.OpenUrl)]
        [TestCase(false, false, null, PushAction.NotifyUser)]
        [TestCase(false, null, new[] { UnlimitedState.None }, PushAction.OpenUrl)]
        [TestCase(false, null, new[] { UnlimitedState.None }, PushAction.NotifyUser)]
        [TestCase(true, null, new[] { UnlimitedState.None }, PushAction.OpenUrl)]
        [TestCase(true, null, new[] { UnlimitedState.None }, PushAction.NotifyUser)]
        public void Notification_Message_For_Eligible_Not_Logged_Or_Without_Subscription_Should_Pass_Validation(
            bool isActivated,
            bool? loggedIn,
            UnlimitedState[] targetGroups,
            PushAction action)
        {
            _pushProperties.SetupGet(x => x.IsActivated).Returns(isActivated.Some());
            _pushProperties.SetupGet(x => x.UnlimitedState).Returns(UnlimitedState.None.Some());
            var message = CreateValidMessage(action);
            // The filter's LoggedIn is set to null here, so the outcome depends on the device
            // activation and the target groups.
            message.Filter.LoggedIn = null;
            message.Filter.TargetUnlimitedGroups = targetGroups;
            var validator = new PushMessageValidator(_pushProperties.Object);

            var result = validator.Validate(message);
            Assert.AreEqual(Optional.Option.None<PushRejection>(), result);
        }
    }
}
