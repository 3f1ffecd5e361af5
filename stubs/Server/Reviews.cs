// Stand-in for the product's book service (stubs/Server): the reviews calls (/v1/reviews) that Ralmetra.Core.Api3.Reviews.Client
// makes, also under /svc/reviews where the app's client has them; the account's reviews are kept in the state file.
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Ralmetra.Core.Api3.Reviews.Models;
using Ralmetra.Core.Api3.Reviews.Requests;
using Ralmetra.Core.Api3.Reviews.Results;

namespace StubServer
{
    public sealed class StoredReview
    {
        public Guid Id { get; set; }
        public long BookId { get; set; }
        public string Content { get; set; }
        public short Rate { get; set; }
    }

    public sealed partial class BookServer
    {
        private const string ReviewsPath = "/v1/reviews";

        /// <summary>Where the app's review client (Ralmetra.Mobile.Sync's ReviewClientFactory) has the service: /svc/reviews/v1/reviews.</summary>
        private const string ReviewsServicePath = "/svc/reviews";

        private bool HandleReviews(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            if (!IsBasicAccount(request.Headers["Authorization"]))
            {
                response.StatusCode = (int)HttpStatusCode.Unauthorized;
                return true;
            }

            lock (State)
            {
                if (path.Equals(ReviewsPath, StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "GET")
                {
                    long bookId = long.Parse(request.QueryString["bookid"] ?? "0");
                    var stored = State.Reviews.FirstOrDefault(r => r.BookId == bookId);
                    WriteJson(response, stored == null
                        ? new GetReviewResult(ResultStatus.NotFound)
                        : new GetReviewResult(ResultStatus.Success) { Review = new Review(stored.Id, stored.Content) });
                }
                else if (path.Equals(ReviewsPath, StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST")
                {
                    var update = JsonConvert.DeserializeObject<CreateOrUpdateReviewRequest>(ReadBody(request));
                    var stored = State.Reviews.FirstOrDefault(r => r.Id == update.Id || r.BookId == update.BookId);
                    if (stored == null)
                    {
                        stored = new StoredReview { Id = Guid.NewGuid(), BookId = update.BookId };
                        State.Reviews.Add(stored);
                    }

                    stored.Content = update.Content;
                    stored.Rate = update.Rate;
                    State.Save();
                    WriteJson(response, new CreateOrUpdateReviewResult(ResultStatus.Success) { Review = new Review(stored.Id, stored.Content) });
                }
                else if (path.EndsWith("/delete", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST"
                    && Guid.TryParse(path.Substring(ReviewsPath.Length + 1, path.Length - ReviewsPath.Length - "/delete".Length - 1), out Guid id))
                {
                    bool removed = State.Reviews.RemoveAll(r => r.Id == id) > 0;
                    State.Save();
                    WriteJson(response, new BaseReviewResult(removed ? ResultStatus.Success : ResultStatus.NotFound));
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
    }
}
