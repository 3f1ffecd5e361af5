/*
 * Declares read-only flags for which sign-in options are available, one per provider or operator.
 */
namespace Ralmetra.Mobile.UI;

public interface ISignInOptionsManager
{
    bool CanSignInWithPlay { get; }
    bool CanSignInWithTalvoZo { get; }
    bool CanSignInWithPolkomtel { get; }
    bool CanSignInWithOperator { get; }
}
