/*
 * Contract for a tagged dialog that is shown against a target of any type.
 */
namespace Ralmetra.Mobile.Dialogs
{
	public interface IDialog
	{
		string DialogTag { get; }

		void Show<T>(T target);
	}
}
