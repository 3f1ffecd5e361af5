/*
 * RecyclerView adapter for audio chapters. Three theme colors are read once at construction and
 * converted to platform colors, then reused on every bind. OnCreateViewHolder inflates the chapter
 * row layout without attaching it to the parent. OnBindViewHolder fills a holder from the model at
 * that position: background, tap command, played icon, title, size text, download button model and
 * command, and separator color.
 */
using System.Collections.ObjectModel;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Player.Toc;
using Ralmetra.Theme;
using Microsoft.Maui.Platform;
using Optional;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace Ralmetra.Droid.MauiHandlers.Player;

public class AudioChapterListViewAdapter : TocListViewAdapter<AudioChapterListView, IAudioChapterModel>
{
  private readonly Color _cellBackgroundColor;
  private readonly Color _titleLabelColor;
  private readonly Color _separatorColor;

  public AudioChapterListViewAdapter(AudioChapterListView element, ObservableCollection<IAudioChapterModel> items)
    : base(element, items)
  {
    _cellBackgroundColor = AppTheme.Current.PageBackgroundAlternativeColor.ToPlatform();
    _titleLabelColor = AppTheme.Current.PrimaryLabelTextColor.ToPlatform();
    _separatorColor = AppTheme.Current.SeparatorLineColor.ToPlatform();
  }

  public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
  {
    // Holders of any other type are left unbound.
    if (holder is not AudioChapterListViewHolder viewHolder)
      return;

    var model = Items[position];
    // Setting Model also swaps the holder's subscriptions to the new model's change events.
    viewHolder.Model = model.SomeNotNull();

    viewHolder.MainLayout.SetBackgroundColor(_cellBackgroundColor);

    viewHolder.TappableView.Command = model.ChapterSelectedCommand;
    // Invisible rather than Gone keeps the icon's space, so titles line up whether or not the
    // chapter is played.
    viewHolder.CurrentChapterIconView.Visibility = model.IsPlayed ? ViewStates.Visible : ViewStates.Invisible;

    viewHolder.TitleView.SetTextColor(_titleLabelColor);
    viewHolder.TitleView.Text = model.AudioChapter.Title;

    viewHolder.SizeLabelView.Text = model.FileInfo;

    // The download button gets the same optional model, viewed through the downloadable-model
    // interface.
    viewHolder.DownloadStateButton.DownloadableModel = viewHolder.Model.Cast<IAudioChapterModel, Shelf.Publication.IDownloadableModel>();
    viewHolder.DownloadStateButton.Command = model.ChapterStateActionCommand;

    viewHolder.SeparatorView.SetBackgroundColor(_separatorColor);
  }

  public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
  {
    // If there is no inflater or inflation yields null, this throws InflateException rather than
    // returning a holder.
    return LayoutInflater.From(parent.Context)
      .SomeNotNull()
      .FlatMap(li => (li.Inflate(Resource.Layout.droid_audio_chapter_page, parent, false)).SomeNotNull())
      .Match(
        v => new AudioChapterListViewHolder(v, ElementHandle),
        () => throw new InflateException("Unable to create AudioChapterListViewHolder."));
  }
}
