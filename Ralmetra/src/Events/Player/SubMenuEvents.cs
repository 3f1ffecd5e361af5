/*
 * Publishes the item chosen in a sub-menu through the shared events hub.
 */
namespace Ralmetra.Events.Player
{
	using System;
	using Ralmetra.Controls;
	using Ralmetra.Core.Utils.Client;

	public static class SubMenuEvents
	{
		public class ItemSelected
		{
			private ItemSelected(ISelectableItem selectedItem)
			{
				SelectedItem = selectedItem;
			}

			public ISelectableItem SelectedItem { get; }

			public static void Publish(ISelectableItem selectedItem)
			{
				// Rejecting null here means every ItemSelected delivered carries an item, since
				// the private constructor leaves Publish as the only way to create one.
				if (selectedItem is null)
				{
					throw new ArgumentNullException(nameof(selectedItem));
				}

				EventsHub.Publish(new ItemSelected(selectedItem));
			}
		}
	}
}
