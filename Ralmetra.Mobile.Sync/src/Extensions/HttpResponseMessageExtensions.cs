/*
 * Turns any response that is not exactly 200 OK into an HttpException, so 204 throws too. For
 * status 555 the message is the response body, read synchronously; for other codes it is the
 * status code's text.
 */
using System.Net;
using Ralmetra.Core.Comm.Exceptions;

namespace Ralmetra.Mobile.Sync.Extensions;

public static class HttpResponseMessageExtensions
{
    public static void ThrowWhenNotSuccessStatusCode(this HttpResponseMessage response)
    {
        if (response is null)
        {
            throw new ArgumentNullException(nameof(response));
        }

        var statusCode = response.StatusCode;
        if (statusCode == (HttpStatusCode)555)
        {
            throw new HttpException(statusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }

        if (statusCode != HttpStatusCode.OK)
        {
            throw new HttpException(statusCode, statusCode.ToString());
        }
    }
}
