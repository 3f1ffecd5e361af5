namespace Ralmetra.Activities.Interfaces
{
	/// <summary>
	/// Told by the category list (a fragment or the category dialog) when it is shown, hidden or a category
	/// is picked, and asked by the catalogue to show or hide it; the tabs activity implements it.
	/// </summary>
	public interface ICategoryListCommandHandler
	{
		void CategoryListShown();

		void CategoryListHidden();

		void CategoryListSelectionChange(long id);

		void CategoryListShowRequest();

		void CategoryListHideRequest();
	}
}
