/*
 * Classifies exceptions by what they carry. An HttpException with status 555 counts as
 * maintenance, and a ProtocolException whose error code matches ERR_PURCHASED_ITEM_PREPARING or
 * ERR_WRONG_PASS counts as content still preparing or a wrong password. Each check throws
 * ArgumentNullException on null and returns false for any other exception type.
 */
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Exceptions;
using System.Net;

namespace Ralmetra.Kindle.Domain.Extensions;

public static class ExceptionExtensions
{
    public static bool IsMaintenanceError(this Exception e)
    {
        if (e == null) throw new ArgumentNullException(nameof(e));

        const HttpStatusCode serviceMaintenanceStatusCode = (HttpStatusCode)555;
        return e is HttpException { Status: serviceMaintenanceStatusCode };
    }

    public static bool IsContentPreparingError(this Exception e)
    {
        if (e == null) throw new ArgumentNullException(nameof(e));

        const int contentPreparingErrorCode = (int)Errors.ERR_PURCHASED_ITEM_PREPARING;
        // Both sides are cast to int, so the comparison is by numeric error code.
        return e is ProtocolException protocolException && (int)protocolException.Error == contentPreparingErrorCode;
    }

    public static bool IsWrongPasswordError(this Exception e)
    {
        if (e == null) throw new ArgumentNullException(nameof(e));

        const int wrongPasswordErrorCode = (int)Errors.ERR_WRONG_PASS;
        return e is ProtocolException protocolException && (int)protocolException.Error == wrongPasswordErrorCode;
    }
}
