using System;
using System.Text;
using Ralmetra.Core.Comm.Enums;

namespace Ralmetra.Core.Comm.Drm
{
    public class DownloadRequest
    {
        /// <summary>
        /// Port override shared by all callers; a negative value, as the initial -1, means unset,
        /// so ServicePort returns SERVICE_PORT (80), while an assigned 0 is kept as 0.
        /// </summary>
        private static int defPort = -1;
        public const string PLATFORM_WEB = "web";
        public const string PLATFORM_ANDROID = "android";
        public const string PLATFORM_WINDOWS_PHONE = "winphone";
        public const string PLATFORM_IPHONE = "iphone";
        public const string PLATFORM_IPAD = "ipad";
        public const string PLATFORM_BOOX = "boox";
        public const string PLATFORM_PC = "pc";
        public const string PLATFORM_KINDLE = "kindle";
        public const int SERVICE_PORT_DEV = 80; //DO NOT REMOVE, used in projects
        public const int SERVICE_PORT_REL = 80; //DO NOT REMOVE, used in projects
        public const string SERVICE_HOST_DEV = "beta.reader-service.example";
        public const string SERVICE_PATH_DEV = "svc/downloader/epub-dev/ContentDownloader.svc";
        public const string SERVICE_HOST_REL = "www.reader-service.example";
        public const string SERVICE_PATH_REL = "svc/downloader/epub/ContentDownloader.svc";
        public const int SERVICE_PORT = 80; //DO NOT REMOVE, used in projects
        public const string SERVICE_HOST = "www.reader-service.example"; //DO NOT REMOVE, used in projects
        public const string SERVICE_PATH = "svc/downloader/epub/ContentDownloader.svc"; //DO NOT REMOVE, used in projects
        public const string SERVICE_SCHEME = "http";            
        /// <summary>
        /// Default lifetime in milliseconds; Expired multiplies by 10000 ticks per millisecond, so
        /// 600000 ms is 6,000,000,000 ticks, ten minutes.
        /// </summary>
        public const int DEFAULT_VALID_TIME = 600000; //DO NOT REMOVE, used in projects
        public const string DOWNLOAD_AUTH = "auth";
        public const string DOWNLOAD_ROOT = "file";
        public const string DOWNLOAD_WATERMARKED_ROOT = "watermark";
        public const string RAW_DOWNLOAD_SCHEME_PREFIX = "raw-file";
        /// <summary>
        /// Query keys written by getConstUrlArgs and getServerUrl and matched exactly, case
        /// included, by the parsing constructor; renaming one stops URLs already issued from
        /// parsing.
        /// </summary>
        public const string DOWNLOAD_SYN_ID = "id";
        public const string DOWNLOAD_SYN_VERSION = "version";
        public const string DOWNLOAD_DEVICE = "dev";
        public const string DOWNLOAD_FORMAT = "format";
        public const string DOWNLOAD_PREV_VERSION = "prev";
        public const string DOWNLOAD_LIMIT = "limit";
        public const string DOWNLOAD_TIMESTAMP = "ts";
        public const string DOWNLOAD_VALIDITY = "ttl";
        public const string DOWNLOAD_PROTOCOL = "protocol";
        public const string DOWNLOAD_PLATFORM = "platform";
        public const string DOWNLOAD_FILE_TYPE = "type";
        /// <summary>
        /// Port the constructors and setPortAndHost use when none is given; it is separate from the
        /// public ServicePort.
        /// </summary>
        private const int DEFAULT_PORT = 80;
        /// <summary>
        /// Null means unset: ServiceHost and ServicePath then return the SERVICE_ constants, and
        /// assigning null restores them.
        /// </summary>
        private static string host = null;
        private static string path = null;

        public static string ServiceHost
        {
            get { return host ?? SERVICE_HOST; }
            set { host = value; }
        }

        public static string ServicePath
        {
            get { return path ?? SERVICE_PATH; }
            set { path = value; }
        }

        public static int ServicePort
        {
            get { return defPort >= 0? defPort: SERVICE_PORT; }
            set { defPort = value; }
        }

        /// <summary>
        /// True when Scheme begins with "raw-file", so "raw-file" and "raw-file-x" both count;
        /// false while Scheme is null.
        /// </summary>
        public bool IsRawDownload
        {
            get { return Scheme != null && Scheme.StartsWith(RAW_DOWNLOAD_SCHEME_PREFIX); }
        }

        public string AuthCode { get; set; }
        public string SynIndex { get; set; }
        public long Version { get; set; }
        public long DeviceId { get; set; }
        public SerializerType SerializationType { get; set; }
        public long PreviousVersion { get; set; }
        public int Limit { get; set; }
        /// <summary>
        /// Stored in UTC by the DateTime constructor; only its Ticks are used, in the signature,
        /// the ts query value and Expired.
        /// </summary>
        public DateTime CreatedDate { get; protected set; }
        /// <summary>
        /// Lifetime in milliseconds counted from CreatedDate; it is part of the signed string, so
        /// changing it after signing makes isValid return false for the old code.
        /// </summary>
        public long ValidTimeMillis { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string Scheme { get; set; }
        public string ServerPath { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// With CreatedDate at tick T and the default 600000 ms, the request expires once current
        /// UTC ticks pass T + 6,000,000,000; a parsed CreatedDate has Kind Unspecified, but only
        /// raw ticks are compared.
        /// </summary>
        public bool Expired
        {
            get
            {
                var now = DateTime.Now.ToUniversalTime();
                return now.Ticks > ValidTimeMillis * 10000L + CreatedDate.Ticks;
            }
        }
        public Ralmetra.Core.Comm.Enums.Versions ProtocolVersion { get; set; }
        public string PlatformVersion { get; set; }
        public FileType FileType { get; set; }
        /// <summary>
        /// Matches PlatformVersion exactly and case-sensitively against the PLATFORM_ strings;
        /// null, empty, "web" and any unmatched value give WEB, so "Android" also yields WEB.
        /// </summary>
        public PlatformType Platform
        {
            get
            {
                if (string.IsNullOrEmpty(PlatformVersion))
                    return PlatformType.WEB;

                switch (PlatformVersion)
                {
                    case PLATFORM_ANDROID:
                        return PlatformType.ANDROID;
                    case PLATFORM_WINDOWS_PHONE:
                        return PlatformType.WINDOWS_PHONE;
                    case PLATFORM_BOOX:
                        return PlatformType.BOOX;
                    case PLATFORM_IPAD:
                        return PlatformType.IPAD;
                    case PLATFORM_IPHONE:
                        return PlatformType.IPHONE;
                    case PLATFORM_PC:
                        return PlatformType.PC;
                    case PLATFORM_KINDLE:
                        return PlatformType.KINDLE;
                    default:
                        return PlatformType.WEB;
                }
            }
        }

        /// <summary>
        /// Recomputes getHMac with the given secret and compares it ordinally with the received
        /// code; it throws instead of returning false when UseWatermark is set and TransactionId is
        /// 0.
        /// </summary>
        public bool isValid(string authReceived, byte[] secret)
        {
            return getHMac(secret) == authReceived;
        }

        /// <summary>
        /// Creates a request dated now, with the defaults of the DateTime constructor and FileType
        /// EPUB.
        /// </summary>
        public DownloadRequest() : this(DateTime.Now)
        {
            FileType = FileType.EPUB;
        }

        public DownloadRequest(DateTime time)
        {
            ValidTimeMillis = DEFAULT_VALID_TIME;
            SerializationType = SerializerType.BINARY;
            CreatedDate = time.ToUniversalTime();
            ProtocolVersion = new Packets.ErrorResponse().PacketVersion;
            Port = DEFAULT_PORT;
        }

        /// <summary>
        /// Does not chain to the other constructors, so keys missing from the query leave C#
        /// defaults: ValidTimeMillis 0, SerializationType 0 (no member), CreatedDate tick 0 and
        /// FileType EPUB. UseWatermark is never set, and only the "/file/" root is searched for.
        /// </summary>
        public DownloadRequest(string req)
        {
            if (string.IsNullOrEmpty(req))
                throw new ArgumentNullException("req");

            var parts = req.Split(new string[] { "://" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                throw new ArgumentException("invalid url - no scheme");
            Scheme = parts[0];

            // A URL holding "/file/" twice, or not at all, is rejected; for the example the pieces
            // are "h:81/s" and "b.epub?id=a".
            parts = parts[1].Split(new string[] { "/" + DOWNLOAD_ROOT + "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                throw new ArgumentException("invalid url - could not find root");

            var srv = parts[0];
            if (srv.Contains("/"))
            {
                // Every segment after the host is kept as ServerPath. For
                // "host:81/svc/downloader/x", ServerPath becomes "svc/downloader/x".
                string[] splitted = srv.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                setPortAndHost(splitted[0]);
                ServerPath = string.Join("/", splitted, 1, splitted.Length - 1);
            }
            else
            {
                setPortAndHost(srv);
            }
            // A URL with no query, or with a second '?', fails here; FileName takes the text
            // between "/file/" and '?', "b.epub" in the example.
            parts = parts[1].Split(new char[] { '?' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                throw new ArgumentException("invalid url - could not find file name");
            FileName = parts[0];
            // Pairs may come in any order; a repeated key overwrites the earlier value, and empty
            // pieces from "&&" or a trailing '&' are dropped.
            parts = parts[1].Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var str in parts)
            {
                // An empty value, as getServerUrl writes for an unset auth code or platform, is read
                // as an empty string. A pair with no "=" leaves temp with one element, and temp[1]
                // then throws IndexOutOfRangeException. An "=" inside a value cuts the value at
                // that point.
                var temp = str.Split(new char[] { '=' }, StringSplitOptions.None);
                // Keys are compared exactly; long.Parse and int.Parse throw FormatException on
                // non-digits and OverflowException on out-of-range numbers.
                if (temp[0] == DOWNLOAD_AUTH)
                    AuthCode = temp[1];
                else if (temp[0] == DOWNLOAD_DEVICE)
                    DeviceId = long.Parse(temp[1]);
                else if (temp[0] == DOWNLOAD_FORMAT)
                    SerializationType = (SerializerType)int.Parse(temp[1]);
                else if (temp[0] == DOWNLOAD_LIMIT)
                    Limit = int.Parse(temp[1]);
                else if (temp[0] == DOWNLOAD_PLATFORM)
                    PlatformVersion = Ralmetra.Core.Comm.UrlUtils.encodeUrl(temp[1]);
                else if (temp[0] == DOWNLOAD_PREV_VERSION)
                    PreviousVersion = long.Parse(temp[1]);
                else if (temp[0] == DOWNLOAD_PROTOCOL)
                    ProtocolVersion = (Versions)int.Parse(temp[1]);
                else if (temp[0] == DOWNLOAD_SYN_ID)
                    SynIndex = Ralmetra.Core.Comm.UrlUtils.encodeUrl(temp[1]);
                else if (temp[0] == DOWNLOAD_SYN_VERSION)
                    Version = long.Parse(temp[1]);
                else if (temp[0] == DOWNLOAD_TIMESTAMP)
                    CreatedDate = new DateTime(long.Parse(temp[1]));
                else if (temp[0] == DOWNLOAD_VALIDITY)
                    ValidTimeMillis = long.Parse(temp[1]);
                else if (temp[0] == DOWNLOAD_FILE_TYPE)
                {
                    // Accepts the number getConstUrlArgs writes ("2" gives PDF) or a member name
                    // in any case ("text" gives the alias Text, value 0); an unknown name makes
                    // Enum.Parse throw ArgumentException.
                    Int32 val;
                    if (Int32.TryParse(temp[1], out val))
                        FileType = (FileType)val;
                    else
                        FileType = (FileType)Enum.Parse(typeof(FileType), temp[1], true);
                }
                else
                    throw new Exception("unknown arg = " + temp[0] + " in download request " + req);
            }
        }

        /// <summary>
        /// Null or empty leaves Host and Port unchanged; no colon, or nothing after it as in
        /// "host:", sets port 80; "host:81" gives Host "host" and Port 81, and a non-numeric port
        /// makes int.Parse throw. Text after a second colon is ignored.
        /// </summary>
        public void setPortAndHost(string hostWithPort)
        {
            if (string.IsNullOrEmpty(hostWithPort))
                return;

            if (!hostWithPort.Contains(":"))
            {
                Host = hostWithPort;
                Port = DEFAULT_PORT;
                return;
            }
            var t = hostWithPort.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            this.Host = t[0];
            if (t.Length > 1)
                this.Port = int.Parse(t[1]);
            else
                Port = DEFAULT_PORT;
        }

        /// <summary>
        /// Signs the concatenation, without separators, of SynIndex, Version, the device value,
        /// ValidTimeMillis, CreatedDate ticks and Limit, passing it with the secret to
        /// Hmac.ComputeHmacHex. For SynIndex "ab", Version 3, DeviceId 7, 600000 ms, ticks T and
        /// Limit 0 the input is "ab37600000" + T + "0"; a null SynIndex appends nothing. Signer and
        /// verifier must build the same string, so changing the order or fields breaks every URL
        /// already issued.
        /// </summary>
        public virtual string getHMac(Byte[] secret)
        {
            if (UseWatermark && TransactionId == 0)
                throw new InvalidOperationException("Transaction id was not set");
            var str = new StringBuilder();
            str.Append(SynIndex);
            str.Append(Version.ToString());
            str.Append(UseWatermark ? TransactionId.ToString() : DeviceId.ToString());
            str.Append(ValidTimeMillis.ToString());
            str.Append(CreatedDate.Ticks.ToString());
            str.Append(Limit.ToString());

            return Ralmetra.Core.Comm.Hmac.ComputeHmacHex(str.ToString(), secret);
        }

        /// <summary>
        /// Switches the URL root to "watermark" and both the signed device value and the dev query
        /// value to TransactionId, which must then be non-zero.
        /// </summary>
        public bool UseWatermark { get; set; }
        public long TransactionId { get; set; }

        protected StringBuilder getConstUrlArgs()
        {
            StringBuilder str = new StringBuilder();
            str.AppendFormat("{0}://{1}", Scheme, Host);
            if (Port > 0)
                str.AppendFormat(":{0}", Port);
            if (!string.IsNullOrEmpty(ServerPath))
                str.AppendFormat("/{0}", ServerPath.TrimStart(new char[] { '/' }));
            str.AppendFormat("/{0}", UseWatermark ? DOWNLOAD_WATERMARKED_ROOT : DOWNLOAD_ROOT);
            str.AppendFormat("/{0}?", FileName);
            str.AppendFormat("{0}={1}&", DOWNLOAD_SYN_ID, Ralmetra.Core.Comm.UrlUtils.encodeUrl(SynIndex));
            str.AppendFormat("{0}={1}&", DOWNLOAD_SYN_VERSION, Version);
            str.AppendFormat("{0}={1}&", DOWNLOAD_VALIDITY, ValidTimeMillis);
            str.AppendFormat("{0}={1}&", DOWNLOAD_TIMESTAMP, CreatedDate.Ticks);
            str.AppendFormat("{0}={1}&", DOWNLOAD_PROTOCOL, (int)ProtocolVersion);
            str.AppendFormat("{0}={1}&", DOWNLOAD_LIMIT, Limit);
            str.AppendFormat("{0}={1}&", DOWNLOAD_FILE_TYPE, (int)FileType);

            return str;
        }

        /// <summary>
        /// Appends auth as a freshly computed signature with no trailing '&amp;'; dev, format,
        /// platform and prev are not written, so parsing a client URL leaves those properties at
        /// their defaults.
        /// </summary>
        public string getClientUrl(byte[] secret)
        {
            var str = getConstUrlArgs();
            str.AppendFormat("{0}={1}", DOWNLOAD_AUTH, getHMac(secret));

            return str.ToString();
        }

        /// <summary>
        /// Appends the AuthCode already stored, not recomputed, then dev, format, platform and
        /// prev; dev carries TransactionId when UseWatermark is set, and the parser reads it back
        /// into DeviceId.
        /// </summary>
        public string getServerUrl()
        {
            var str = getConstUrlArgs();

            str.AppendFormat("{0}={1}&", DOWNLOAD_AUTH, AuthCode);
            str.AppendFormat("{0}={1}&", DOWNLOAD_DEVICE, UseWatermark ? TransactionId : DeviceId);
            str.AppendFormat("{0}={1}&", DOWNLOAD_FORMAT, (int)SerializationType);
            str.AppendFormat("{0}={1}&", DOWNLOAD_PLATFORM, UrlUtils.encodeUrl(PlatformVersion));
            str.AppendFormat("{0}={1}", DOWNLOAD_PREV_VERSION, PreviousVersion);

            return str.ToString();
        }

        /// <summary>
        /// Returns the server form, stored AuthCode included.
        /// </summary>
        public override string ToString()
        {
            return getServerUrl();
        }
    }

    public static class ExtensionMethods
    {
        /// <summary>
        /// On server side based on this value we'll discover type and compress content
        /// </summary>
        public static Int64 ToWatermarkDbSignature(this FileType type)
        {
            // Returns a fixed code for EPUB, AUDIO, PDF and MOBI, their aliases included; Html or
            // any undefined value throws ArgumentException.
            switch (type)
            {
                case FileType.EPUB:
                    return 105;
                case FileType.AUDIO:
                    return 109;
                case FileType.PDF:
                    return 107;
                case FileType.MOBI:
                    return 106;
                default:
                    throw new ArgumentException("File type " + type.ToString() + " not supported");
            }
        }
    }

    /// <summary>
    /// Values returned by DownloadRequest.Platform, with WEB (0) as its fallback.
    /// </summary>
    public enum PlatformType
    {
        WEB = 0,
        ANDROID = 1,
        WINDOWS_PHONE = 2,
        IPHONE = 3,
        IPAD = 4,
        BOOX = 5,
        PC = 6,
        KINDLE = 7
    }

    /// <summary>
    /// Written to the type query key as its integer; Text, Mobi and Pdf share values with EPUB,
    /// MOBI and PDF, so ToString on those values may give either name.
    /// </summary>
    public enum FileType
    {
        EPUB = 0,
        MOBI = 1,
        PDF = 2,
        AUDIO = 3,
        /// <summary>Sample of a publication served as HTML.</summary>
        Html = 4,

        Text = EPUB,
        Mobi = MOBI,
        Pdf = PDF
    }
}
