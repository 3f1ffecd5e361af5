/*
 * NUnit tests for TrialValidator.IsUserEligibleForTrial, driven by the mocked app config's
 * IsActivated flag and the mocked unlimited info's State. Each test sets those two values, builds
 * a TrialValidator from the container field, calls the method once and checks the boolean. The
 * expected result is true for state NF whether IsActivated is true or false, and false for eight
 * other states when activated.
 */
using System;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Models.BaseClasses;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Store;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Store
{
    [TestFixture]
    public class TrialValidatorTests
    {


        /// <summary>
        /// Container passed to every TrialValidator built here, while the mock fields below hold
        /// the values each test configures.
        /// </summary>
        private IContainer _container;
        private Mock<ISettingsReader> _settingsReader;
        private Mock<IRealmFactory> _realmFactory;
        private Mock<IUnlimitedInfoRepository> _unlimitedInfoRepository;
        private Mock<IUnlimitedInfo> _unlimitedInfo;
        private Mock<IAppConfig> _appConfig;

        [Test]
        public void IsUserEligibleForTrial_ReturnsTrue_UserIsNotLoggedIn()
        {
            // IsActivated false paired with state NF is expected to give true.
            _appConfig.Setup(x => x.IsActivated).Returns(false);
            _unlimitedInfo.Setup(x => x.State).Returns(UnlimitedState.NF);

            var trialValidator = new TrialValidator(_container);

            var result = trialValidator.IsUserEligibleForTrial();

            Assert.IsTrue(result);
        }


        [Test]
        public void IsUserEligibleForTrial_ReturnsTrue_CurrentUserHasNotUsedTrialBefore()
        {
            // Differs from the previous test only by IsActivated being true, and the expected
            // result is still true.
            _appConfig.Setup(x => x.IsActivated).Returns(true);
            _unlimitedInfo.Setup(x => x.State).Returns(UnlimitedState.NF);

            var trialValidator = new TrialValidator(_container);

            var result = trialValidator.IsUserEligibleForTrial();

            Assert.IsTrue(result);
        }
        /// <summary>
        /// Each TestCase runs the test once with that state, and every one of the eight expects
        /// false while IsActivated is true.
        /// </summary>
        [TestCase(UnlimitedState.PA)]
        [TestCase(UnlimitedState.PN)]
        [TestCase(UnlimitedState.CR)]
        [TestCase(UnlimitedState.RE)]
        [TestCase(UnlimitedState.TR)]
        [TestCase(UnlimitedState.TE)]
        [TestCase(UnlimitedState.AC)]
        [TestCase(UnlimitedState.UN)]
        public void IsUserEligibleForTrial_ReturnsFalse_CurrentUserHasUsedTrialBefore(UnlimitedState unlimitedState)
        {
            _appConfig.Setup(x => x.IsActivated).Returns(true);
            _unlimitedInfo.Setup(x => x.State).Returns(unlimitedState);

            var trialValidator = new TrialValidator(_container);

            var result = trialValidator.IsUserEligibleForTrial();

            Assert.IsFalse(result);
        }

        /// <summary>
        /// Runs the given predicate on the app config mock's object and returns its result.
        /// </summary>
        private bool EvaluateAppConfig(Func<IAppConfig, bool> selector)
        {
            return selector.Invoke(_appConfig.Object);
        }

        /// <summary>
        /// Runs the given predicate on the unlimited info repository mock's object and returns its
        /// result.
        /// </summary>
        private bool EvaluateUnlimitedInfoRepository(Func<IUnlimitedInfoRepository, bool> action)
        {
            return action.Invoke(_unlimitedInfoRepository.Object);
        }
    }
}
