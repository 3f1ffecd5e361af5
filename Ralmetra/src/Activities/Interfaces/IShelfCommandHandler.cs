namespace Ralmetra.Activities.Interfaces
{
	/// <summary>
	/// The shelf tab's top-bar commands (back out of a shelf, edit the shelves), handled by the tabs activity.
	/// </summary>
	public interface IShelfCommandHandler
	{
		void BackRequested();

		void EditShelfRequested();
	}
}
