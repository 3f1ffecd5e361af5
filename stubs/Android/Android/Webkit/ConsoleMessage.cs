// Stand-in for Mono.Android's Android.Webkit.ConsoleMessage: a page's console line.
namespace Android.Webkit
{
	public partial class ConsoleMessage : Java.Lang.Object
	{
		readonly string _message;
		readonly string _sourceId;
		readonly int _lineNumber;
		readonly MessageLevel _level;

		public ConsoleMessage(string message, string sourceId, int lineNumber, MessageLevel msgLevel)
		{
			_message = message;
			_sourceId = sourceId;
			_lineNumber = lineNumber;
			_level = msgLevel;
		}

		public string Message() => _message;
		public string SourceId() => _sourceId;
		public int LineNumber() => _lineNumber;
		public MessageLevel InvokeMessageLevel() => _level;

		public sealed class MessageLevel : Java.Lang.Object
		{
			MessageLevel(string name) { Name = name; }

			public string Name { get; }

			public static MessageLevel Tip { get; } = new MessageLevel("TIP");
			public static MessageLevel Log { get; } = new MessageLevel("LOG");
			public static MessageLevel Warning { get; } = new MessageLevel("WARNING");
			public static MessageLevel Error { get; } = new MessageLevel("ERROR");
			public static MessageLevel Debug { get; } = new MessageLevel("DEBUG");

			public override string ToString() => Name;
		}
	}
}
