// Stand-in for the mobile operators' sign-in service (stubs/Server): the pages the app opens for
// Play and talvozo (/play/login/, /talvozo/login/) are a plain form for one of this service's
// accounts; its answer holds a token issued here and the message the operator page's script posts
// to the app (APPPROXY:GSM_SSO_LOGIN), which the core's token activation (CoreService) takes.
using System;
using System.Net;
using System.Web;
using Newtonsoft.Json;
using Ralmetra.Core.Comm;

namespace StubServer
{
    public sealed partial class BookServer
    {
        /// <summary>The operator's sign-in page of a path (without its last slash), and the domain its message names.</summary>
        private static Domain? OperatorOf(string path) =>
            path.Equals("/play/login", StringComparison.OrdinalIgnoreCase) ? Domain.PLAY
            : path.Equals("/talvozo/login", StringComparison.OrdinalIgnoreCase) ? Domain.TALVOZO
            : null;

        /// <summary>GET: the form; POST (login, password): an account gets a new token and the page's message, others the form again.</summary>
        private void HandleOperatorLogin(HttpListenerRequest request, HttpListenerResponse response, Domain domain)
        {
            string form = "<form method=\"post\"><input name=\"login\"/><input name=\"password\" type=\"password\"/><button>Sign in</button></form>";
            if (request.HttpMethod != "POST")
            {
                WriteHtml(response, 200, form);
                return;
            }

            var fields = HttpUtility.ParseQueryString(ReadBody(request));
            string login = fields["login"];
            if (!IsAccount(login, fields["password"]))
            {
                WriteHtml(response, 403, "<p>Wrong login or password</p>" + form);
                return;
            }

            string token = Guid.NewGuid().ToString("N");
            lock (State)
            {
                State.OperatorTokens[token] = login;
                State.Save();
            }

            // Its strings' HTML characters escaped, the message reads as typed in the page and its script alike.
            string message = JsonConvert.SerializeObject(new { type = "APPPROXY:GSM_SSO_LOGIN", data = new { domain = domain.ToString(), login, token } },
                new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml });
            WriteHtml(response, 200, $"<p>Token: <code id=\"token\">{token}</code></p><pre id=\"message\">{message}</pre>"
                + $"<script>if (window.HybridWebViewJavaScriptBridge) HybridWebViewJavaScriptBridge.postMessage(JSON.stringify({message}));</script>");
        }

        private static void WriteHtml(HttpListenerResponse response, int status, string body) =>
            WriteText(response, status, "<html><body>" + body + "</body></html>", "text/html");
    }
}
