// Stand-in for Mono.Android's Android.Widget.TextView (the older app's members): an editor-action listener (told
// before the EditorAction handlers) and the movement method links are followed with.
using Android.Text.Method;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public partial class TextView
	{
		IOnEditorActionListener _editorActionListener;

		public IMovementMethod MovementMethod { get; set; }

		public void SetOnEditorActionListener(IOnEditorActionListener listener) => _editorActionListener = listener;

		public interface IOnEditorActionListener : Android.Runtime.IJavaObject
		{
			bool OnEditorAction(TextView v, ImeAction actionId, Android.Views.KeyEvent e);
		}
	}
}
