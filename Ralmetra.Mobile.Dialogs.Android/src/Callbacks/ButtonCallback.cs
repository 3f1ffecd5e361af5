using System;
using System.Reactive.Subjects;
using AFollestad.MaterialDialogs;

namespace Ralmetra.Mobile.Dialogs.Android.Callbacks
{
	/// <summary>
	/// A material dialog's button callback that hands each button press on as a dialog result.
	/// </summary>
	public class ButtonCallback : MaterialDialog.ButtonCallback
	{
		private readonly Subject<DialogResult> _results = new Subject<DialogResult>();

		public IObservable<DialogResult> ResultStream => _results;

		public override void OnPositive(MaterialDialog dialog) => _results.OnNext(DialogResult.Positive);

		public override void OnNegative(MaterialDialog dialog) => _results.OnNext(DialogResult.Negative);

		public override void OnNeutral(MaterialDialog dialog) => _results.OnNext(DialogResult.Neutral);
	}
}
