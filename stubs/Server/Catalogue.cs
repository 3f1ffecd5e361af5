// Stand-in for the product's book service (stubs/Server): the catalogue's purchase and subscription
// calls under /svc/catalogue/. Nothing is ever paid: every purchase, deposit and subscription start
// or extension is refused with the protocol's own error packet.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Packets;

namespace StubServer
{
    public sealed partial class BookServer
    {
        private const string CataloguePath = "/svc/catalogue/";

        private static readonly string[] PaymentPaths =
        {
            "download/", "download2/", "snow-download/", "deposit/", "unlimited/start/", "unlimited/commit/",
            "unlimited/extend/", "unlimited/new-user/",
        };

        private bool HandleCatalogue(HttpListenerResponse response, string path)
        {
            string call = path.Substring(CataloguePath.Length) + "/";
            Errors error;
            if (PaymentPaths.Any(p => call.StartsWith(p, StringComparison.OrdinalIgnoreCase)))
            {
                error = Errors.ERR_NOT_ENOUGH_MONEY;
            }
            else if (call.StartsWith("unlimited/cancel/", StringComparison.OrdinalIgnoreCase))
            {
                error = Errors.ERR_INVALID_SUBSCRIPTION;
            }
            else if (call.StartsWith("unlimited/recycle/", StringComparison.OrdinalIgnoreCase))
            {
                error = Errors.ERR_NO_UNLIMITED_FOR_DEVICE;
            }
            else
            {
                return false;
            }

            using var body = new MemoryStream();
            using (var writer = new BinaryWriter(body, Encoding.UTF8, true))
            {
                new ErrorResponse(error).ToStream(writer);
            }

            response.ContentType = "application/octet-stream";
            response.OutputStream.Write(body.ToArray());
            return true;
        }
    }
}
