/*
 * Base dialog view model that takes its required model from the navigation parameters in
 * Initialize and reports a screen-shown analytics event on each OnNavigatedTo; subclasses override
 * ScreenName to change the reported name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.ViewModels;
using Microsoft.Maui;
using Optional;
using Prism.Commands;
using Prism.Navigation;

namespace Ralmetra.Dialogs;
#nullable enable
public abstract class DialogViewModel<T> : ApplicationLifecycleAwareViewModel, IDialogViewModel
{
	public const string ModelKey = "model";

	private T _model;

	public T Model
	{
		get
		{
			return _model;
		}
		private set
		{
			this._model = value;
			this.RaisePropertyChanged(nameof(Model));
		}
	}

	public Option<ViewerMode> ViewerMode { get; set; }

	protected virtual string ScreenName => "DialogView";

	public override void Initialize(INavigationParameters parameters)
	{
		// A missing key or a value not of type T both throw, so base initialization never runs
		// without a model.
		if (parameters.TryGetValue(ModelKey, out T model))
		{
			Model = model;
		}
		else
		{
			throw new InvalidOperationException("missing model");
		}
		base.Initialize(parameters);
	}

	public override void OnNavigatedTo(INavigationParameters parameters)
	{
		base.OnNavigatedTo(parameters);
		// Runs after base navigation handling, publishing ScreenName.
		AnalyticsEvents.ScreenShown.Publish(ScreenName);
	}
}
