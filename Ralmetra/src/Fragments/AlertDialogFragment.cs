/*
 * Builds an alert dialog entirely from the fragment's Arguments bundle and reports button clicks
 * to the host activity. The nested Builder writes title, message, button labels and the
 * outside-touch flag under the constant keys, and Create passes that bundle to NewInstance.
 * OnCreateDialog reads the same keys back and registers the fragment as click handler for each
 * button it adds. OnAttach and OnDetach set and clear the listener that OnClick forwards to, and
 * OnCreateView then applies the outside-touch flag to the built dialog.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Views.InputMethods;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
	/// <summary>
	/// Takes all its content from the Arguments bundle, so it can be rebuilt by the framework. The
	/// hosting activity must implement Listener, or OnAttach throws an invalid cast.
	/// </summary>
	public class AlertDialogFragment : global::Android.Support.V4.App.DialogFragment, IDialogInterfaceOnClickListener
	{
		/// <summary>
		/// Each key is written by one Builder method and read in OnCreateDialog or OnCreateView, so
		/// both sides must use the same constant.
		/// </summary>
		public const string ArgumentTitle = "title";
		public const string ArgumentMessage = "message";
		public const string ArgumentMessageId = "message_id";
		public const string ArgumentPositiveButtonTitle = "positive_button_title";
		public const string ArgumentNegativeButtonTitle = "negative_button_title";
		public const string ArgumentNeutralButtonTitle = "neutral_button_title";
		public const string ArgumentPositiveButtonTitleId = "positive_button_title_id";
		public const string ArgumentNegativeButtonTitleId = "negative_button_title_id";
		public const string ArgumentNeutralButtonTitleId = "neutral_button_title_id";
		public const string ArgumentCanceledOnTouchOutside = "canceled_on_touch_outside";

		AlertDialogFragment.Listener listener;

		public override void OnAttach(Activity activity)
		{
			base.OnAttach(activity);
			// OnAttach runs before OnCreateDialog, so the listener is in place before any button
			// can be clicked.
			listener = (AlertDialogFragment.Listener)activity;
		}

		public override void OnDetach()
		{
			base.OnDetach();
			listener = null;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// If the key was never set, GetBoolean returns false, so by default a touch outside
			// does not cancel the dialog.
			Dialog.SetCanceledOnTouchOutside(Arguments.GetBoolean(ArgumentCanceledOnTouchOutside));
			return base.OnCreateView(inflater, container, savedInstanceState);
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var builder = new AlertDialog.Builder(Activity);

			// A missing title leaves the dialog without a title bar text.
			if (Arguments.GetString(ArgumentTitle) != null)
			{
				builder.SetTitle(Arguments.GetString(ArgumentTitle));
			}
			// A message resource id takes precedence over the message string. Id 0 means no
			// resource id is set.
			if (Arguments.GetInt(ArgumentMessageId) != 0)
			{
				builder.SetMessage(Arguments.GetInt(ArgumentMessageId));
			}
			else
			{
				// With neither message key set, GetString returns null and the dialog gets a null
				// message.
				builder.SetMessage(Arguments.GetString(ArgumentMessage));
			}

			// A button is added only if its string title or its id title is set; with neither, for
			// example no negative title, both checks fail and that button is left out.
			if (Arguments.GetString(ArgumentPositiveButtonTitle) != null)
			{
				builder.SetPositiveButton(Arguments.GetString(ArgumentPositiveButtonTitle), this);
			}
			// For each button, the resource-id title is applied after the string title, so it
			// replaces the string when both are set. -1 means the id was not set.
			if (Arguments.GetInt(ArgumentPositiveButtonTitleId, -1) != -1)
			{
				builder.SetPositiveButton(Arguments.GetInt(ArgumentPositiveButtonTitleId), this);
			}

			if (Arguments.GetString(ArgumentNegativeButtonTitle) != null)
			{
				builder.SetNegativeButton(Arguments.GetString(ArgumentNegativeButtonTitle), this);
			}
			if (Arguments.GetInt(ArgumentNegativeButtonTitleId, -1) != -1)
			{
				builder.SetNegativeButton(Arguments.GetInt(ArgumentNegativeButtonTitleId), this);
			}

			if (Arguments.GetString(ArgumentNeutralButtonTitle) != null)
			{
				builder.SetNeutralButton(Arguments.GetString(ArgumentNeutralButtonTitle), this);
			}
			if (Arguments.GetInt(ArgumentNeutralButtonTitleId, -1) != -1)
			{
				builder.SetNeutralButton(Arguments.GetInt(ArgumentNeutralButtonTitleId), this);
			}

			return builder.Create();
		}

		#region IDialogInterfaceOnClickListener

		/// <summary>
		/// The which value is the framework's button constant, for example -1 for positive and -2
		/// for negative, so the listener tells buttons apart by it.
		/// </summary>
		public void	OnClick(IDialogInterface dialog, int which)
		{
			// Clicks that arrive while detached are dropped.
			if (listener != null)
			{
				listener.OnAlertDialogFragmentButtonClick(this, which);
			}
		}

		#endregion


		/// <summary>
		/// The bundle is assigned as Arguments before the fragment is shown, so the framework can
		/// hand it back to a recreated instance.
		/// </summary>
		public static AlertDialogFragment NewInstance(Bundle args)
		{
			return new AlertDialogFragment { Arguments = args };
		}

		/// <summary>
		/// Each setter stores one key and returns the same builder, so calls chain; calling a
		/// setter again for the same key replaces the earlier value.
		/// </summary>
		public class Builder
		{
			private Bundle args;

			public Builder()
			{
				args = new Bundle();
			}

			public AlertDialogFragment Create()
			{
				return AlertDialogFragment.NewInstance(args);
			}

			public AlertDialogFragment.Builder SetCanceledOnTouchOutside(bool canceled)
			{
				args.PutBoolean(ArgumentCanceledOnTouchOutside, canceled);
				return this;
			}

			public AlertDialogFragment.Builder SetMessage(string msg)
			{
				args.PutString(ArgumentMessage, msg);
				return this;
			}

			public AlertDialogFragment.Builder SetMessage(int resId)
			{
				// Any non-zero id here wins over a message string, whatever order the two setters
				// are called in.
				args.PutInt(ArgumentMessageId, resId);
				return this;
			}

			public AlertDialogFragment.Builder SetTitle(string title)
			{
				args.PutString(ArgumentTitle, title);
				return this;
			}

			public AlertDialogFragment.Builder SetPositiveButtonTitle(string title)
			{
				args.PutString(ArgumentPositiveButtonTitle, title);
				return this;
			}

			public AlertDialogFragment.Builder SetPositiveButtonTitle(int resId)
			{
				args.PutInt(ArgumentPositiveButtonTitleId, resId);
				return this;
			}

			public AlertDialogFragment.Builder SetNegativeButtonTitle(string title)
			{
				args.PutString(ArgumentNegativeButtonTitle, title);
				return this;
			}

			public AlertDialogFragment.Builder SetNegativeButtonTitle(int resId)
			{
				args.PutInt(ArgumentNegativeButtonTitleId, resId);
				return this;
			}

			public AlertDialogFragment.Builder SetNeutralButtonTitle(string title)
			{
				args.PutString(ArgumentNeutralButtonTitle, title);
				return this;
			}

			public AlertDialogFragment.Builder SetNeutralButtonTitle(int resId)
			{
				args.PutInt(ArgumentNeutralButtonTitleId, resId);
				return this;
			}
		}

		/// <summary>
		/// The fragment itself is passed along, so one activity can tell several of these dialogs
		/// apart.
		/// </summary>
		public interface Listener
		{
			void OnAlertDialogFragmentButtonClick(AlertDialogFragment fragment, int which);
		}
	}
}
