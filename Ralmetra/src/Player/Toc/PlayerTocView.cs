using System.Globalization;
using Ralmetra.Controls;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Localization;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.Player.Toc
{
    /// <summary>
    /// The player's table of contents, built in code over IPlayerTocViewModel (its BindingContext):
    /// the book's title with the back and download-all buttons, a button for each tab, and the
    /// selected tab: the chapters (a row plays its chapter, its button downloads, stops or removes
    /// the chapter's file), the bookmarks (a row plays from its place, its button removes it) or the
    /// other lector (AudioUpdateView).
    /// </summary>
    public class PlayerTocView : ContentView
    {
        public PlayerTocView()
        {
            var title = new Label();
            title.SetBinding(Label.TextProperty, nameof(IPlayerTocViewModel.Title));
            var back = CommandButton(StringResources.VoiceOverPlayerBack, nameof(IPlayerTocViewModel.GoBackCommand));
            var downloadAll = CommandButton(string.Empty, nameof(IPlayerTocViewModel.ToggleDownloadAllCommand));
            downloadAll.SetBinding(Button.TextProperty, nameof(IPlayerTocViewModel.IsDownloading),
                converter: new Controls.Converters.BoolToStringConverter { PositiveValue = StringResources.Cancel, NegativeValue = StringResources.Download });

            var tabs = new HorizontalStackLayout();
            BindableLayout.SetItemTemplate(tabs, new DataTemplate(() =>
            {
                var tab = new Button();
                tab.SetBinding(Button.TextProperty, nameof(SelectableItem<PlayerTocTab>.Title));
                tab.SetBinding(Button.CommandProperty, new Binding($"{nameof(BindingContext)}.{nameof(IPlayerTocViewModel.SwitchTabCommand)}", source: this));
                tab.SetBinding(Button.CommandParameterProperty, ".");
                return tab;
            }));
            tabs.SetBinding(BindableLayout.ItemsSourceProperty, nameof(IPlayerTocViewModel.TocTabs));

            var chapters = new AudioChapterListView { ItemTemplate = new DataTemplate(ChapterRow) };
            chapters.SetBinding(ItemsView<Cell>.ItemsSourceProperty, $"{nameof(IPlayerTocViewModel.AudioChapterList)}.{nameof(IAudioChapterListModel.Chapters)}");
            var bookmarks = new AudioBookmarkListView();
            bookmarks.ItemTemplate = new DataTemplate(() => BookmarkRow(bookmarks));
            bookmarks.SetBinding(ItemsView<Cell>.ItemsSourceProperty, $"{nameof(IPlayerTocViewModel.BookmarksList)}.{nameof(IAudioBookmarksViewModel.Bookmarks)}");
            bookmarks.SetBinding(ViewerListView.TapItemCommandProperty, $"{nameof(IPlayerTocViewModel.BookmarksList)}.{nameof(IAudioBookmarksViewModel.ItemSelectedCommand)}");
            bookmarks.SetBinding(SwappableListView.ExtendedSideCommandProperty, $"{nameof(IPlayerTocViewModel.BookmarksList)}.{nameof(IAudioBookmarksViewModel.RemoveTextFragmentCommand)}");
            var update = new AudioUpdateView();
            update.SetBinding(BindingContextProperty, nameof(IPlayerTocViewModel.AudioUpdateViewModel));

            Content = new VerticalStackLayout
            {
                new HorizontalStackLayout { back, title, downloadAll },
                tabs,
                Shown(chapters, PlayerTocTab.Toc),
                Shown(bookmarks, PlayerTocTab.Bookmarks),
                Shown(update, PlayerTocTab.Update)
            };
        }

        /// <summary>A chapter: its title (marked while it plays), its size or playing time and its download state's action.</summary>
        private static ViewCell ChapterRow()
        {
            var playing = new Label { Text = "▶" };
            playing.SetBinding(IsVisibleProperty, nameof(IAudioChapterModel.IsPlayed));
            var title = new Label();
            title.SetBinding(Label.TextProperty, nameof(IAudioChapterModel.Title));
            var fileInfo = new Label();
            fileInfo.SetBinding(Label.TextProperty, nameof(IAudioChapterModel.FileInfo));
            var action = CommandButton(string.Empty, nameof(IAudioChapterModel.ChapterStateActionCommand));
            action.SetBinding(Button.TextProperty, nameof(IAudioChapterModel.State), converter: new ChapterActionTextConverter());
            var row = new HorizontalStackLayout { playing, title, fileInfo, action };
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(IAudioChapterModel.ChapterSelectedCommand));
            row.GestureRecognizers.Add(tap);
            return new ViewCell { View = row };
        }

        /// <summary>A bookmark: its title, its place and when it was made; the row runs the list's TapItemCommand, its button the list's ExtendedSideCommand, each with the bookmark.</summary>
        private static ViewCell BookmarkRow(SwappableListView list)
        {
            var title = new Label();
            title.SetBinding(Label.TextProperty, nameof(IAudioBookmarkModel.Title));
            var location = new Label();
            location.SetBinding(Label.TextProperty, nameof(IAudioBookmarkModel.LocationInPublication));
            var time = new Label();
            time.SetBinding(Label.TextProperty, nameof(IAudioBookmarkModel.FormattedTime));
            var remove = new Button { Text = StringResources.BookshelvesRemoveData };
            remove.SetBinding(Button.CommandProperty, new Binding(nameof(SwappableListView.ExtendedSideCommand), source: list));
            remove.SetBinding(Button.CommandParameterProperty, ".");
            var row = new HorizontalStackLayout { title, location, time, remove };
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(ViewerListView.TapItemCommand), source: list));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            row.GestureRecognizers.Add(tap);
            return new ViewCell { View = row };
        }

        private static Button CommandButton(string text, string command)
        {
            var button = new Button { Text = text };
            button.SetBinding(Button.CommandProperty, command);
            return button;
        }

        /// <summary>The view, shown while its tab is the selected one.</summary>
        private static View Shown(View view, PlayerTocTab tab)
        {
            var shown = new ContentView { Content = view };
            shown.SetBinding(IsVisibleProperty, $"{nameof(IPlayerTocViewModel.SelectedTab)}.{nameof(SelectableItem<PlayerTocTab>.Item)}",
                converter: new SelectedTabConverter(tab));
            return shown;
        }

        private sealed class SelectedTabConverter : IValueConverter
        {
            private readonly PlayerTocTab _tab;

            public SelectedTabConverter(PlayerTocTab tab) => _tab = tab;

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is PlayerTocTab tab && tab == _tab;

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }

        /// <summary>What the chapter's state button does (AudioChapterListModel): a queued chapter stops, a downloaded one is removed, any other downloads.</summary>
        private sealed class ChapterActionTextConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
            {
                DownloadableModelState.AddedToDownloadQueue => StringResources.Cancel,
                DownloadableModelState.Done => StringResources.BookshelvesRemoveData,
                _ => StringResources.Download
            };

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }
    }
}
