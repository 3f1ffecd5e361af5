/*
 * Data-free main-view events. Each type hides its constructor and publishes one shared static
 * instance through the events hub, so subscribers receive the same object every time.
 */
namespace Ralmetra.Events.MainView
{
	using Core.Utils.Client;

    public static class MainViewEvents
	{
		public class SearchOpened
		{
			SearchOpened() { }
			public static void Publish(){
				EventsHub.Publish(Instance);
			}

			static SearchOpened Instance = new ();
		}

		public class NavigatedToMainView
		{
			NavigatedToMainView() { }
			public static void Publish() {
				EventsHub.Publish(Instance);
			}

			static NavigatedToMainView Instance = new ();
		}

		public class BookShelfOpened
		{
			BookShelfOpened() { }
			public static void Publish(){
				EventsHub.Publish(Instance);
			}

			static BookShelfOpened Instance = new ();
		}
	}
}
