// Stand-in for the product's book service (stubs/Server): the catalogue's calls under
// /svc/catalogue/. Nothing is ever paid: every purchase, deposit and subscription start or extension
// is refused with the protocol's own error packet. The start packets' listing answers the service's
// price list, an audiobook's chapter list (audio-toc/) is linked for the account, a recycle gives a
// Kindle over the account's limit a slot (see KindleService), the account cannot be deleted, and the
// Kindle desktop program's banner (unlimited/promo/kindle/) is a plain picture of this service.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;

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

        /// <summary>The service's price list: plan id (the app store's product id), name, monthly fee in zł, months.</summary>
        private static readonly (string Id, string Name, double MonthFee, int Months)[] Plans =
        {
            ("monthly", "Unlimited, one month", 39.99, 1),
            ("yearly", "Unlimited, one year", 29.99, 12),
        };

        private bool HandleCatalogue(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            string call = path.Substring(CataloguePath.Length) + "/";
            var arguments = HttpUtility.ParseQueryString(request.HttpMethod == "POST" ? ReadBody(request) : request.Url.Query);
            Packet answer;
            if (call.Equals("unlimited/start/choose/", StringComparison.OrdinalIgnoreCase))
            {
                answer = PriceList();
            }
            else if (PaymentPaths.Any(p => call.StartsWith(p, StringComparison.OrdinalIgnoreCase)))
            {
                answer = new ErrorResponse(Errors.ERR_NOT_ENOUGH_MONEY);
            }
            else if (call.StartsWith("unlimited/cancel/", StringComparison.OrdinalIgnoreCase))
            {
                answer = new ErrorResponse(Errors.ERR_INVALID_SUBSCRIPTION);
            }
            else if (call.StartsWith("unlimited/recycle/", StringComparison.OrdinalIgnoreCase))
            {
                answer = IsAccount(arguments["user"], arguments["pass"]) ? Recycle(long.TryParse(arguments["dev"], out long device) ? device : 0) : new ErrorResponse(Errors.ERR_WRONG_PASS);
            }
            else if (call.Equals("unlimited/promo/kindle/", StringComparison.OrdinalIgnoreCase))
            {
                var banners = new BannerImageListResponse();
                banners.Add(new BannerImageData
                {
                    ImageUrl = $"http://{Address}{BannerPath}.bmp",
                    ImageWidth = BannerWidth,
                    ImageHeight = BannerHeight,
                    TargetUrl = $"http://{Address}{BannerPath}",
                });
                answer = banners;
            }
            else if (call.Equals("audio-toc/", StringComparison.OrdinalIgnoreCase))
            {
                answer = ForAccount(arguments, () => AudioTocLink(long.Parse(arguments["id"] ?? "0")));
            }
            else if (call.Equals("delete-account/", StringComparison.OrdinalIgnoreCase))
            {
                answer = ForAccount(arguments, () => new DeleteAccountResponse
                {
                    Status = DeleteAccountResponse.DeleteStatus.DeleteNotPossible,
                    Message = "This service's one account cannot be deleted.",
                });
            }
            else
            {
                return false;
            }

            using var body = new MemoryStream();
            using (var writer = new BinaryWriter(body, Encoding.UTF8, true))
            {
                answer.ToStream(writer);
            }

            response.ContentType = "application/octet-stream";
            response.OutputStream.Write(body.ToArray());
            return true;
        }

        private const string BannerPath = "/promo/kindle";

        /// <summary>The size of the banner the Kindle desktop program asks for.</summary>
        private const int BannerWidth = 290, BannerHeight = 243;

        /// <summary>
        /// The banner's picture: an uncompressed 24-bit BMP of one colour (file and info headers written as
        /// 32-bit fields, the planes and bits a pixel sharing one), its rows padded to 4 bytes.
        /// </summary>
        private static readonly Lazy<byte[]> Banner = new Lazy<byte[]>(() =>
        {
            int row = (BannerWidth * 3 + 3) / 4 * 4;
            var bytes = new MemoryStream();
            using var writer = new BinaryWriter(bytes);
            writer.Write(Encoding.ASCII.GetBytes("BM"));
            foreach (int value in new[] { 54 + row * BannerHeight, 0, 54, 40, BannerWidth, BannerHeight, 1 | (24 << 16), 0, row * BannerHeight, 2835, 2835, 0, 0 })
            {
                writer.Write(value);
            }

            byte[] colour = { 0x30, 0x80, 0xE0 };
            writer.Write(Enumerable.Range(0, row * BannerHeight).Select(i => i % row < BannerWidth * 3 ? colour[i % row % 3] : (byte)0).ToArray());
            return bytes.ToArray();
        });

        private bool HandleBanner(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            if (request.HttpMethod != "GET" || !path.Equals(BannerPath + ".bmp", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            response.ContentType = "image/bmp";
            response.OutputStream.Write(Banner.Value);
            return true;
        }

        private Packet ForAccount(NameValueCollection arguments, Func<Packet> answer) =>
            IsAccount(arguments["login"], arguments["pass"]) ? answer() : new ErrorResponse(Errors.ERR_WRONG_PASS);

        private static PacketListResponse PriceList()
        {
            var list = new PacketListResponse { NativePriceList = true };
            list.AddRange(Plans.Select(plan => new UnlPacketData
            {
                PacketId = plan.Id,
                PacketName = plan.Name,
                MonthFee = plan.MonthFee,
                CurrencySymbol = "zł",
                MonthLength = plan.Months,
                SmartphoneCount = 1,
                TabletCount = 1,
                Rows = new[] { new UnlPacketTextRow { TextFragments = new[] { new UnlPacketTextFragment("Every book of the service", TextAttribute.Bold) } } },
            }));
            return list;
        }

        private Packet AudioTocLink(long audiobookId)
        {
            var audiobook = Library.Find(audiobookId);
            if (audiobook == null || !audiobook.IsAudio)
            {
                return new ErrorResponse(Errors.ERR_UNKNOWN_DOC);
            }

            return new AudioTocResponse
            {
                DownloadUrl = $"http://{Address}{AudioPath}{audiobook.Id}/{TocFile}",
                DownloadSize = Toc(audiobook).Length,
            };
        }
    }
}
