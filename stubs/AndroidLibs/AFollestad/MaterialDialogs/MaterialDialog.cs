// Stand-in for AFollestad's MaterialDialogs (MaterialDialog and its Builder; not served): a dialog with a title,
// content, a custom view (inflated from a layout, or given) and up to three buttons. It keeps what the builder set;
// pressing a button (PerformAction, as a front end's tap) tells the button callback and, with auto-dismiss, closes
// the dialog. Nothing is drawn.
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace AFollestad.MaterialDialogs
{
	public class MaterialDialog : Android.App.Dialog
	{
		readonly Builder _builder;

		MaterialDialog(Builder builder) : base(builder.Context)
		{
			_builder = builder;
			if (builder.TitleText != null)
				SetTitle(builder.TitleText);
			SetCancelable(builder.IsCancelable);
			CustomView = builder.CustomViewValue;
		}

		public View CustomView { get; }

		public Builder GetBuilder() => _builder;

		public void SetTypeface(TextView target, Typeface typeface)
		{
			if (typeface != null)
				target.SetTypeface(typeface);
		}

		/// <summary>Presses one of the dialog's buttons: the builder's callback hears it; with auto-dismiss the dialog closes.</summary>
		public void PerformAction(DialogAction which)
		{
			var callback = _builder.ButtonCallbackValue;
			switch (which)
			{
				case DialogAction.Positive:
					callback?.OnPositive(this);
					break;
				case DialogAction.Negative:
					callback?.OnNegative(this);
					break;
				case DialogAction.Neutral:
					callback?.OnNeutral(this);
					break;
			}
			if (_builder.AutoDismissValue)
				Dismiss();
		}

		public abstract class ButtonCallback : Java.Lang.Object
		{
			public virtual void OnPositive(MaterialDialog dialog) { }

			public virtual void OnNegative(MaterialDialog dialog) { }

			public virtual void OnNeutral(MaterialDialog dialog) { }
		}

		public class Builder : Java.Lang.Object
		{
			public Builder(Context context)
			{
				Context = context;
			}

			public Context Context { get; }

			public string TitleText { get; private set; }

			public string ContentText { get; private set; }

			public string PositiveTextValue { get; private set; }

			public string NegativeTextValue { get; private set; }

			public string NeutralTextValue { get; private set; }

			public View CustomViewValue { get; private set; }

			public bool IsCancelable { get; private set; } = true;

			public bool AutoDismissValue { get; private set; } = true;

			public ButtonCallback ButtonCallbackValue { get; private set; }

			public Android.Content.IDialogInterfaceOnKeyListener KeyListenerValue { get; private set; }

			/// <summary>The font of the dialog's regular texts (the platform's default here).</summary>
			public Typeface RegularFont { get; private set; } = Typeface.Default;

			public Builder Title(string title)
			{
				TitleText = title;
				return this;
			}

			public Builder Title(int titleRes) => Title(Context.GetString(titleRes));

			public Builder Content(string content)
			{
				ContentText = content;
				return this;
			}

			public Builder PositiveText(string text)
			{
				PositiveTextValue = text;
				return this;
			}

			public Builder NegativeText(string text)
			{
				NegativeTextValue = text;
				return this;
			}

			public Builder NeutralText(string text)
			{
				NeutralTextValue = text;
				return this;
			}

			public Builder CustomView(int layoutRes, bool wrapInScrollView) =>
				CustomView(LayoutInflater.From(Context).Inflate(layoutRes, null), wrapInScrollView);

			public Builder CustomView(View view, bool wrapInScrollView)
			{
				CustomViewValue = view;
				return this;
			}

			public Builder Cancelable(bool cancelable)
			{
				IsCancelable = cancelable;
				return this;
			}

			public Builder AutoDismiss(bool dismiss)
			{
				AutoDismissValue = dismiss;
				return this;
			}

			public Builder KeyListener(Android.Content.IDialogInterfaceOnKeyListener listener)
			{
				KeyListenerValue = listener;
				return this;
			}

			public Builder Callback(ButtonCallback callback)
			{
				ButtonCallbackValue = callback;
				return this;
			}

			public MaterialDialog Build() => new MaterialDialog(this);

			public MaterialDialog Show()
			{
				var dialog = Build();
				dialog.Show();
				return dialog;
			}
		}
	}
}
