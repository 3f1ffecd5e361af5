/*
 * Row holder for one chapter. The constructor finds each child view by id, failing if one is
 * missing, sets fonts and the size label color, and turns off the tap ripple on e-ink devices.
 * Setting Model drops the previous model's subscriptions and subscribes to the new model and its
 * AudioChapter, so a recycled row reacts only to the chapter it currently shows. FileInfo and
 * IsPlayed changes update their views directly. Every other model change, and every AudioChapter
 * change, goes to the download state button.
 */
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Renderers;
using Ralmetra.Player.Toc;
using Ralmetra.Theme;
using Microsoft.Maui.Platform;
using Optional;
using Optional.Unsafe;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace Ralmetra.Droid.MauiHandlers.Player;

public class AudioChapterListViewHolder : TocViewHolderBase<AudioChapterListView, IAudioChapterModel>
{
  public override Option<IAudioChapterModel> Model
  {
    get => _model;
    internal set
    {
      // Clear disposes the old subscriptions but, unlike Dispose, leaves the composite usable for
      // the new ones.
      _modelSubscriptions.Clear();
      _model = value;
      _model.MatchSome(model =>
      {
        model
          .PropertyChangedAsObservable()
          .ObserveOnUI()
          .Subscribe(OnModelPropertyChanged)
          .DisposeWith(_modelSubscriptions);

        model.AudioChapter
             .PropertyChangedAsObservable()
             .ObserveOnUI()
             .Subscribe(OnAudioChapterModelPropertyChanged)
             .DisposeWith(_modelSubscriptions);
      });
    }
  }
  private Option<IAudioChapterModel> _model;

  public FrameLayout MainLayout { get; }
  public DroidTappableView TappableView { get; }
  public ImageView CurrentChapterIconView { get; }
  public TextView TitleView { get; }
  public TextView SizeLabelView { get; }
  public DroidDownloadStateButton DownloadStateButton { get; }
  public View SeparatorView { get; }

  private readonly CompositeDisposable _modelSubscriptions = new();
  public AudioChapterListViewHolder(View itemView, AudioChapterListView element)
    : base(itemView, element)
  {
    // If the item view is not a ViewGroup, the constructor returns and leaves every view property
    // null.
    if (itemView is not ViewGroup group)
      return;

    var fontManager = Mobile.IoC.IoCContainer.Instance.Resolve<IDroidTypefaceManager>();

    MainLayout = (group.FindViewById<FrameLayout>(Resource.Id.mainLayout)).SomeNotNull().ValueOrFailure();
    TappableView = (group.FindViewById<DroidTappableView>(Resource.Id.tappableView)).SomeNotNull().ValueOrFailure();
    TappableView.DisableRippleEffect = Mobile.Common.DeviceSupportChecker.IsSupportedEink;

    CurrentChapterIconView = (group.FindViewById<ImageView>(Resource.Id.currentChapterIconView)).SomeNotNull().ValueOrFailure();

    TitleView = (group.FindViewById<TextView>(Resource.Id.titleTextView)).SomeNotNull().ValueOrFailure();
    TitleView.SetTypeface(fontManager.Roboto, TypefaceStyle.Normal);

    SizeLabelView = (group.FindViewById<TextView>(Resource.Id.sizeLabel)).SomeNotNull().ValueOrFailure();
    SizeLabelView.SetTypeface(fontManager.Roboto, TypefaceStyle.Normal);
    SizeLabelView.SetTextColor(LightColors.TocTimeLabel.ToPlatform());

    DownloadStateButton = (group.FindViewById<DroidDownloadStateButton>(Resource.Id.downloadStateButton)).SomeNotNull().ValueOrFailure();

    SeparatorView = (group.FindViewById<View>(Resource.Id.separatorView)).SomeNotNull().ValueOrFailure();
  }

  private void OnModelPropertyChanged(PropertyChangedEventArgs e)
  {
    switch (e.PropertyName)
    {
      case nameof(IAudioChapterModel.FileInfo):
        Model
          .FlatMap(m => m.FileInfo.SomeNotNull())
          .MatchSome(fileInfo => SizeLabelView.Text = fileInfo);
        break;
      case nameof(IAudioChapterModel.IsPlayed):
        Model
          .FlatMap(m => m.IsPlayed.SomeNotNull())
          .MatchSome(isPlayed => CurrentChapterIconView.Visibility = isPlayed ? ViewStates.Visible : ViewStates.Invisible);
        break;
      default:
        // Any other property name, including a null or empty one that signals that all properties
        // changed, is forwarded to the download button.
        DownloadStateButton.DownloadableModelPropertyChanged(e);
        break;
    }
  }

  private void OnAudioChapterModelPropertyChanged(PropertyChangedEventArgs e)
  {
    DownloadStateButton.AudioChapterPropertyChanged(e);
  }

  protected override void Dispose(bool disposing)
  {
    // Disposing the subscriptions stops model events from reaching this holder's views once it is
    // disposed.
    _modelSubscriptions.Dispose();
    base.Dispose(disposing);
  }
}
