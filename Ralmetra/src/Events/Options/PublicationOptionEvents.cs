/*
 * Data-free events for the publication options panel: a collection selection request, a close
 * request, and opened and closed notices. Each type keeps a private constructor and one static
 * instance, so Publish always sends the same object for that type.
 */
namespace Ralmetra.Events.Options
{
	using Core.Utils.Client;

	public class PublicationOptionEvents
	{
		public class SelectCollectionRequest
		{
			SelectCollectionRequest() { }
			public static void Publish(){
				EventsHub.Publish(Instance);
			}

			static SelectCollectionRequest Instance = new ();
		}
		public class PublicationOptionsCloseRequest
		{
			PublicationOptionsCloseRequest() { }
			public static void Publish(){
				EventsHub.Publish(Instance);
			}

			static PublicationOptionsCloseRequest Instance = new ();
		}
		public class PublicationOptionsOpened
		{
			PublicationOptionsOpened() { }
			public static void Publish(){
				EventsHub.Publish(Instance);
			}

			static PublicationOptionsOpened Instance = new ();
		}
		public class PublicationOptionsClosed
		{
			PublicationOptionsClosed() { }
			public static void Publish(){
				EventsHub.Publish(Instance);
			}

			static PublicationOptionsClosed Instance = new ();
		}
	}
}
