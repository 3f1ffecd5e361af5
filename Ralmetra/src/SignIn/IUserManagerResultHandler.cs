/*
 * Declares a handler started by a single parameterless Init call.
 */
namespace Ralmetra.SignIn
{
    public interface IUserManagerResultHandler
    {
        void Init();
    }
}
