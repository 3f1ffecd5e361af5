using Optional;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Mobile.Common.Exceptions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Tests.Parts.L10n
{
    public class LocalizeTests
    {
        private static ILocalize CreateLocalize()
        {
            var container = new DryIocAdapter();
            var translator = new Mock<INativeErrorTranslator>();
            translator.Setup(t => t.Translate(It.IsAny<Exception>())).Returns(Option.None<string>());
            container.RegisterConstant(translator.Object);
            IoCContainer.ConfigureContainer(container);
            return Localize.Instance;
        }

        [Test]
        public void KnownExceptionBecomesItsMessage()
        {
            var localize = CreateLocalize();

            Assert.That(localize.GetExceptionMessage(new ProtocolException(Errors.ERR_CONTENT_DELETED_PERMANENTLY)),
                Is.EqualTo(StringResources.BookLicenseExpiredDownloadImpossible));
            Assert.That(localize.GetExceptionMessage(new DownloadHttpException(404, "Not Found")),
                Is.EqualTo(StringResources.DownloadHttpErrorMessage));
        }

        [Test]
        public void ServerMessageMapsToItsProtocolText()
        {
            var localize = CreateLocalize();

            Assert.That(localize.GetExceptionMessage(new ProtocolException(Errors.ERR_REGISTER_INVALID_LOGIN)),
                Is.EqualTo(StringResources.protocol_invalid_login));
            Assert.That(localize.GetExceptionMessage(new AggregateException(new System.Net.WebException("The request timed out"))),
                Is.EqualTo(StringResources.protocol_connection_timeout));
        }
    }
}
