using Newtonsoft.Json.Linq;

namespace Ralmetra.Viewer
{
    /// <summary>
    /// A selection the page reports: {"selection": true, "selectionText": text, "selectionFp": file
    /// position of its first word, "startX", "startY", "endX", "endY": its corners on the page}.
    /// A value the message lacks stays null.
    /// </summary>
    public class ViewerJavaScriptMessage : IViewerJavaScriptMessage
    {
        public double? SelectionStartX { get; private set; }
        public double? SelectionStartY { get; private set; }
        public double? SelectionEndX { get; private set; }
        public double? SelectionEndY { get; private set; }
        public string SelectionText { get; private set; }
        public int? SelectionFilePosition { get; private set; }

        public static ViewerJavaScriptMessage FromJson(JObject json) => new ViewerJavaScriptMessage
        {
            SelectionStartX = json.Value<double?>("startX"),
            SelectionStartY = json.Value<double?>("startY"),
            SelectionEndX = json.Value<double?>("endX"),
            SelectionEndY = json.Value<double?>("endY"),
            SelectionText = json.Value<string>("selectionText"),
            SelectionFilePosition = json.Value<int?>("selectionFp"),
        };
    }
}
