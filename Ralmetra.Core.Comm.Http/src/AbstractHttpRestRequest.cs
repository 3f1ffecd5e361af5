using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Ralmetra.Core.Comm.Http
{
    /// <summary>
    /// A REST call: the service address (host and base path), the path of the call, the query
    /// arguments, and whether they travel in the address (GET) or as the form body (POST).
    /// </summary>
    public abstract class AbstractHttpRestRequest
    {
        private const string ARG_HASH = "hash";

        private readonly string host;
        private readonly string path;
        private readonly SortedDictionary<string, string> queryArgs = new SortedDictionary<string, string>(StringComparer.Ordinal);

        protected AbstractHttpRestRequest(string host, string path)
        {
            this.host = host.TrimEnd('/');
            this.path = path;
            Method = HttpMethod.GET;
        }

        public HttpMethod Method { get; set; }

        public bool SendParamsAsPostBody { get; set; }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The address the request was last sent to (set by the connection).
        /// </summary>
        public string Url { get; set; }

        public virtual bool RequiresLoggedUser
        {
            get { return false; }
        }

        /// <summary>
        /// When true the query carries a "hash" argument: the SHA-1 (lower-case hex) of the other
        /// arguments' query text.
        /// </summary>
        protected virtual bool RequiresHash
        {
            get { return false; }
        }

        /// <summary>
        /// Host, path and, unless the arguments go in the body, the query string.
        /// </summary>
        public string HostAndPath
        {
            get
            {
                var hostAndPath = host + "/" + path;
                if (SendParamsAsPostBody)
                {
                    return hostAndPath;
                }
                var query = Query;
                return query.Length == 0 ? hostAndPath : hostAndPath + "?" + query;
            }
        }

        /// <summary>
        /// The arguments as URL-encoded text, in name order; checks the arguments first.
        /// </summary>
        public string Query
        {
            get
            {
                ValidateQuery();
                var query = Encode(queryArgs);
                if (!RequiresHash)
                {
                    return query;
                }
                var hash = Hash(query);
                return query.Length == 0 ? ARG_HASH + "=" + hash : query + "&" + ARG_HASH + "=" + hash;
            }
        }

        protected virtual void ValidateQuery()
        {
        }

        protected T GetQueryArg<T>(string name)
        {
            string value;
            if (!queryArgs.TryGetValue(name, out value))
            {
                return default(T);
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A null value removes the argument.
        /// </summary>
        protected void SetQueryArg(string name, object value)
        {
            if (value == null)
            {
                queryArgs.Remove(name);
                return;
            }
            queryArgs[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the body: the query text when the arguments travel as the form body, else
        /// nothing.
        /// </summary>
        public void Send(Stream output)
        {
            var body = Body();
            output.Write(body, 0, body.Length);
        }

        public Task SendAsync(Stream output)
        {
            var body = Body();
            return output.WriteAsync(body, 0, body.Length);
        }

        private byte[] Body()
        {
            return SendParamsAsPostBody ? Encoding.UTF8.GetBytes(Query) : new byte[0];
        }

        private static string Encode(IEnumerable<KeyValuePair<string, string>> args)
        {
            return string.Join("&", args.Select(a => WebUtility.UrlEncode(a.Key) + "=" + WebUtility.UrlEncode(a.Value)));
        }

        private static string Hash(string text)
        {
            using (var sha1 = SHA1.Create())
            {
                var digest = sha1.ComputeHash(Encoding.UTF8.GetBytes(text));
                return BitConverter.ToString(digest).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}/{3}", GetType().Name, Method, host, path);
        }
    }
}
