/*
 * Lets a caller reset a view through one parameterless Clear call.
 */
namespace Ralmetra.SignIn
{
    public interface IClearableView
    {
        void Clear();
    }
}
