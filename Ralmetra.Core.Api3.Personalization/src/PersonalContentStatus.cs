/*
 * Status codes for personalized content, with server-side failures numbered apart from credential
 * errors.
 */
namespace Ralmetra.Core.Api3.Personalization
{
    public enum PersonalContentStatus
    {
        Ok = 0,
        MissingCredentials = 1,
        InvalidCredentials = 2,

        Maintenance = 555,
        InternalError = 666
    }
}
