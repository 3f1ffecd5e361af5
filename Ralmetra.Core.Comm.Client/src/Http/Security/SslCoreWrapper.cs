/*
 * Extends CoreWrapper so that every service call it overrides goes over HTTPS on a shifted port.
 * Each override sets the instance flag secured, delegates to the same base method, and clears the
 * flag in a finally block, while the Uri property reads that flag to pick the scheme and port. A
 * static constructor installs one process-wide server certificate callback on ServicePointManager
 * the first time the type is used. That callback chooses between a mobile check that accepts
 * several subject prefixes and a default check against the fixed release name. The static settings
 * CertificateServerName, SSL_PORT_OFFSET and UseMobileCertValidation are shared by every instance.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Comm.Packets.Responses.Audio;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using System.Net.Http;
using Ralmetra.Core.Comm.Data.Enums;

namespace Ralmetra.Core.Comm.Client.Http.Security
{
    public class SslCoreWrapper : CoreWrapper
    {
        /// <summary>
        /// Backing field for CertificateServerName; while it is null the getter falls back to the
        /// release name constant.
        /// </summary>
        private static string certName;

        /// <summary>
        /// Runs once, before the first instance is created or any static member is touched, so the
        /// callback is in place before this class sends any request.
        /// </summary>
        static SslCoreWrapper()
        {
            // Replaces any callback already on ServicePointManager for the whole process, not only
            // for this wrapper's requests; assigning it again elsewhere would replace this one.
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidation;
        }

        public const string CERTIFICATE_SERVER_NAME_DEV = "beta.bookservice.example";
        public const string CERTIFICATE_SERVER_NAME_REL = "sync.bookservice.example";
        internal const int SSL_PORT_OFFSET_DEV = 100;
        internal const int SSL_PORT_OFFSET_REL = 100;

        /// <summary>
        /// Compile-time name used by the default validation path; unlike CertificateServerName it
        /// cannot be changed at run time.
        /// </summary>
        public const string CERTIFICATE_SERVER_NAME = CERTIFICATE_SERVER_NAME_REL;
        /// <summary>
        /// Read only by the mobile validation path; assigning null restores the release name.
        /// </summary>
        public static string CertificateServerName
        {
            get{ return certName ?? CERTIFICATE_SERVER_NAME_REL; }
            set { certName = value; }
        }

        /// <summary>
        /// Static and writable, so a change shifts the HTTPS port for all instances. With the value
        /// 100 and a base Port of 8080, the secured Uri uses port 8180.
        /// </summary>
        public static int SSL_PORT_OFFSET = SSL_PORT_OFFSET_REL;

        /// <summary>
        /// True only while one of the overrides below is inside its base call; the finally blocks
        /// always put it back to false, even when the call throws.
        /// </summary>
        protected bool secured;

        public override Uri Uri
        {
            get
            {
                return new Uri(string.Format("http{3}://{0}:{1}{2}", Server, this.secured ? Port + SSL_PORT_OFFSET : Port, this.url, this.secured ? "s" : ""));
            }
        }

        public SslCoreWrapper(string host) : base(host) {}

        public SslCoreWrapper(string host, int port) : base(host, port){}

        public SslCoreWrapper(string host, int port, string url) : base(host, port, url){}

        /// <summary>
        /// Chooses which of the two checks RemoteCertificateValidation applies; as a static
        /// property it holds for every connection in the process.
        /// </summary>
        public static bool UseMobileCertValidation { get; set; }

        /// <summary>
        /// Accepts a certificate with no policy errors outright. Otherwise it requires a chain and
        /// a certificate, applies the two flag tests, and then matches the subject against the
        /// configurable name or one of the fixed CN prefixes.
        /// </summary>
        private static bool MobileCertValidation(X509Certificate certificate, X509Chain chain,
                                               SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            // The subject tests are plain prefix comparisons with StartsWith on the subject
            // string, so "CN=" plus the name must appear at its very start.
            return chain != null && certificate != null &&
                  (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == 0 &&
                  (sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.None &&
                  (certificate.Subject.StartsWith("CN=" + CertificateServerName)
                  || certificate.Subject.StartsWith("CN=www.bookservice.example")
                  || certificate.Subject.StartsWith("CN=*.bookservice-pl.example")
                  || certificate.Subject.StartsWith("CN=*.bookservice-de.example"));
        }


        /// <summary>
        /// Has the RemoteCertificateValidationCallback shape that ServicePointManager expects; the
        /// sender argument is never read.
        /// </summary>
        private static bool RemoteCertificateValidation(object sender, X509Certificate certificate, X509Chain chain,
                                               SslPolicyErrors sslPolicyErrors)
        {
            // The flag is read on every validation, so toggling it takes effect on the next
            // connection that is validated.
            if (UseMobileCertValidation)
            {
                return MobileCertValidation(certificate, chain, sslPolicyErrors);
            }
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            // Same structure as the mobile check, but only the constant CERTIFICATE_SERVER_NAME
            // prefix is accepted.
            return chain != null && certificate != null && (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == 0 &&
                   (sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.None &&
                   certificate.Subject.StartsWith("CN=" + CERTIFICATE_SERVER_NAME);
        }



        #region Core

        /// <summary>
        /// This and each override below follow one pattern: set secured, return the base result,
        /// and reset the flag in finally, so any exception from the base call still reaches the
        /// caller with the flag cleared.
        /// </summary>
        public override TokenResponse requestToken(String user, byte[] deviceCode, Domain externalServiceName)
        {
            try
            {
                this.secured = true;
                return base.requestToken(user, deviceCode, externalServiceName);
            }
            finally
            {
                this.secured = false;
            }
        }

        public override TokenResponse RequestToken(String username, byte[] deviceCode, Domain externalServiceName, TokenLevel level)
        {
            try
            {
                this.secured = true;
                return base.RequestToken(username, deviceCode, externalServiceName, level);
            }
            finally
            {
                this.secured = false;
            }
        }

        /// <summary>
        /// Unlike most overrides, the ActivateDevice variants also print the exception message to
        /// the console before rethrowing.
        /// </summary>
        public override ActivationUnlimitedResponse ActivateDevice(byte[] deviceCode, string token, Domain externalServiceName, string serviceUsername = null)
        {
            try
            {
                this.secured = true;
                return base.ActivateDevice(deviceCode, token, externalServiceName, serviceUsername);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

                // A bare throw keeps the original stack trace; the finally block still runs
                // afterwards and clears secured.
                throw;
            }
            finally
            {
                this.secured = false;
            }
        }

        /// <summary>
        /// Same logging and rethrow handling as the overload above, for the user, pass and
        /// device-code variant.
        /// </summary>
        public override ActivationUnlimitedResponse ActivateDevice(byte[] user, byte[] pass, byte[] deviceCode)
        {
            try
            {
                this.secured = true;
                return base.ActivateDevice(user, pass, deviceCode);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

                throw;
            }
            finally
            {
                this.secured = false;
            }
        }

        /// <summary>
        /// Wraps the older activation call in the same secured scope, with the same console
        /// logging.
        /// </summary>
        public override ActivateResponse ActivateDevice_old(byte[] user, byte[] pass, byte[] deviceCode)
        {
            try
            {
                this.secured = true;
                return base.ActivateDevice_old(user, pass, deviceCode);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

                throw;
            }
            finally
            {
                this.secured = false;
            }
        }

        /// <summary>
        /// Login and CheckLogin take request objects and pass them through to the base class
        /// unchanged.
        /// </summary>
        public override LoginUnlimitedResponse Login(LoginRequest req)
        {
            try
            {
                this.secured = true;
                return base.Login(req);
            }
            finally
            {
                this.secured = false;
            }
        }

        public override LoginUnlimitedResponse CheckLogin(LoginWithoutDeviceRequest req)
        {
            try
            {
                this.secured = true;
                return base.CheckLogin(req);
            }
            finally
            {
                this.secured = false;
            }
        }

        public override ActivationUnlimitedResponse Register(RegistrationRequestExt req)
        {
            try
            {
                this.secured = true;
                return base.Register(req);
            }
            finally
            {
                this.secured = false;
            }
        }

        /// <summary>
        /// The filter list is passed through unchanged; only the address the base method sees while
        /// it runs is switched.
        /// </summary>
        public override System.Collections.Generic.List<AbstractListItem> ListDocuments(System.Collections.Generic.List<AbstractQueryFilter> filterData)
        {
            try
            {
                this.secured = true;
                return base.ListDocuments(filterData);
            }
            finally
            {
                this.secured = false;
            }
        }

        /// <summary>
        /// The out parameter is assigned by the base call; if that call throws, the exception
        /// propagates and the caller gets no value for it.
        /// </summary>
        public override DataStreamInfo GetDocument(long docId, long reqVer, out DocResp dr)
        {
            try
            {
                this.secured = true;
                return base.GetDocument(docId, reqVer, out dr);
            }
            finally
            {
                this.secured = false;
            }
        }

        public override DataStreamInfo UpdateDocument(long docId, long reqVer, long currVer)
        {
            try
            {
                this.secured = true;
                return base.UpdateDocument(docId, reqVer, currVer);
            }
            finally
            {
                this.secured = false;
            }
        }

        public override DataStreamInfo GetPageIndex(long id, long ver)
        {
            try
            {
                this.secured = true;
                return base.GetPageIndex(id, ver);
            }
            finally
            {
                this.secured = false;
            }
        }

        public override SyncCustomListResp GetSyncList(SyncItemId[] ids, CustomSyncType type)
        {
            try
            {
                this.secured = true;
                return base.GetSyncList(ids, type);
            }
            finally
            {
                this.secured = false;
            }
        }

        /// <summary>
        /// Export and Import differ only in their argument and return types; both follow the same
        /// secured pattern.
        /// </summary>
        public override AbstractBookSyncItem[] Export(System.Collections.Generic.List<AbstractSyncItem> data)
        {
            try
            {
                this.secured = true;
                return base.Export(data);
            }
            finally
            {
                this.secured = false;
            }
        }

        public override AbstractSyncItem[] Import(ImportRequest req)
        {
            try
            {
                this.secured = true;
                return base.Import(req);
            }
            finally
            {
                this.secured = false;
            }
        }

        public override ImportUserFileResp ImportUserFile(long itemId, long appId, long appVer, DateTime lastModified)
        {
            try
            {
                this.secured = true;
                return base.ImportUserFile(itemId, appId, appVer, lastModified);
            }
            finally
            {
                this.secured = false;
            }
        }

        public override AudioFileResponse GetAudioFile(long audioBookId, int fileIndex)
        {
            try
            {
                this.secured = true;
                return base.GetAudioFile(audioBookId, fileIndex);
            }
            finally
            {
                this.secured = false;
            }
        }

        public override AudioMappingResponse GetDefaultAudioMapping(long ebookId, long ebookVersion)
        {
            try
            {
                this.secured = true;
                return base.GetDefaultAudioMapping(ebookId, ebookVersion);
            }
            finally
            {
                this.secured = false;
            }
        }

        public override AudioMappingResponse GetAudioMapping(long audioBookId, long ebookId, long ebookVersion)
        {
            try
            {
                this.secured = true;
                return base.GetAudioMapping(audioBookId, ebookId, ebookVersion);
            }
            finally
            {
                this.secured = false;
            }
        }

        public override BlockDeviceResponse BlockDevice(long deviceId)
        {
            try
            {
                this.secured = true;
                return base.BlockDevice(deviceId);
            }
            finally
            {
                this.secured = false;
            }
        }

        public override UnblockDeviceResponse UnblockDevice(long deviceId, long userId)
        {
            try
            {
                this.secured = true;
                return base.UnblockDevice(deviceId, userId);
            }
            finally
            {
                this.secured = false;
            }
        }

        /// <summary>
        /// Methods with no return value still use try/finally so that the flag is reset on every
        /// path.
        /// </summary>
        public override void KeepAlive()
        {
            try
            {
                this.secured = true;
                base.KeepAlive();
            }
            finally
            {
                this.secured = false;
            }
        }

        /// <summary>
        /// The user name and password are forwarded unchanged to the base call while secured is
        /// set.
        /// </summary>
        public override string[] RetrieveDeviceCode(string userName, string password ,string manufacturer, string model)
        {
            try
            {
                this.secured = true;
                return base.RetrieveDeviceCode(userName, password, manufacturer, model);
            }              
            finally
            {
                this.secured = false;
            }
        }

        public override void ChangeDeviceCode(ChangeDeviceCodeRequest request)
        {
            try
            {
                this.secured = true;
                base.ChangeDeviceCode(request);
            }
            finally
            {
                this.secured = false;
            }
        }

        public override string GetReferralUrl(long deviceId)
        {
            try
            {
                this.secured = true;
                return base.GetReferralUrl(deviceId);
            }
            finally
            {
                this.secured = false;
            }
        }

        /// <summary>
        /// Last override in the region; it takes no arguments and, like the rest, is sent over the
        /// HTTPS address.
        /// </summary>
        public override BooksToDeleteResponse GetBooksToDeleteInfo()
        {
            try
            {
                this.secured = true;
                return base.GetBooksToDeleteInfo();
            }
            finally
            {
                this.secured = false;
            }
        }


        #endregion
    }
}
