/*
 * Lists registration outcomes; Success is first, so an unset status reads as Success.
 */
namespace Ralmetra.Api.Auth.Model.Enums
{
    public enum RegisterStatus
    {
        Success,
        EmailAlreadyExists,
        LoginAlreadyExists,
        UnknownError
    }
}
