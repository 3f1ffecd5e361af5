/*
 * Declares autofill controls: blocking, requesting for a view of any type, committing, cancelling,
 * and checks for enabled and supported.
 */
namespace Ralmetra.Mobile.UI;

public interface IAutofillManager
{
    void BlockAutofill(bool isBlocked);
    void Cancel();
    void Commit();
    bool IsAutofillEnabled();
    bool IsAutofillSupported();
    void TryRequestAutofill<T>(T view);
}
