using Ralmetra.Handlers;

namespace Ralmetra.Publication.ExternalEpub
{
    /// <summary>
    /// Carries the paths of EPUB files the app was asked to open (a VIEW intent) to the handler that
    /// opens them. A path published before the handler listens (the launch intent is handled before
    /// the app is built) is kept for it, as the app URL hub keeps its links.
    /// </summary>
    public static class OpenEpubEventsHub
    {
        private static readonly OpenAppUrlEventsHub Paths = new OpenAppUrlEventsHub();

        public static void Publish(string epubPath) => Paths.Publish(epubPath);

        public static IObservable<string> EventsStream() => Paths.EventsStream();
    }
}
