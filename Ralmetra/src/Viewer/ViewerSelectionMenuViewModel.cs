using System;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Optional;
using Prism.Commands;
using Prism.Mvvm;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.TextFragment;
using IContainer = Ralmetra.Mobile.IoC.IContainer;

namespace Ralmetra.Viewer
{
    /// <summary>
    /// The popup over the text selected in the reader: copies the text; saves it as a quote of the
    /// book in the colour for new quotes (or in a colour picked, which becomes the colour for new
    /// quotes), recolours the quote saved or takes it back. It stands above the selection, or below
    /// it when there is no room above, within the page.
    /// </summary>
    public class ViewerSelectionMenuViewModel : BindableBase, IViewerSelectionMenuViewModel
    {
        private const double Gap = 8;

        private readonly IViewerViewModel _viewer;
        private readonly ITextFragmentService _textFragments;
        private readonly IContainer _container;
        private readonly Guid _publicationId;

        private ViewerJavaScriptMessage _selection = new ViewerJavaScriptMessage();
        private Option<Guid> _savedQuote;
        private Size _popupSize;
        private SelectionPopupMode _mode;
        private Thickness _margin;

        public ViewerSelectionMenuViewModel(IViewerViewModel viewer, Guid publicationId, ITextFragmentService textFragments, IContainer container)
        {
            _viewer = viewer ?? throw new ArgumentNullException(nameof(viewer));
            _textFragments = textFragments ?? throw new ArgumentNullException(nameof(textFragments));
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _publicationId = publicationId;
            Settings.PropertyChanged += OnSettingsChanged;

            CopyQuoteCommand = new DelegateCommand(() =>
            {
                _container.Resolve<IClipboardService>().StoreText(_selection.SelectionText ?? string.Empty);
                _viewer.ClearSelection();
            });
            ToggleQuoteCommand = new DelegateCommand(() => _savedQuote.Match(RemoveQuote, () => SaveQuote(QuoteColor)));
            UpdateQuoteCommand = new DelegateCommand(() => ReplaceQuote(QuoteColor));
            ShowQuoteColorsCommand = new DelegateCommand(() => Mode = SelectionPopupMode.Colors);
            PickColorCommand = new DelegateCommand<Color>(PickColor);
        }

        public IReaderSettings Settings => _viewer.ReaderSettings;

        public Color QuoteColor => string.IsNullOrEmpty(Settings.NewQuoteColor)
            ? Constants.Colors.DefaultQuoteColor
            : Color.FromArgb(Settings.NewQuoteColor);

        public SelectionPopupMode Mode
        {
            get => _mode;
            private set => SetProperty(ref _mode, value);
        }

        public Thickness Margin
        {
            get => _margin;
            private set => SetProperty(ref _margin, value);
        }

        public bool CanSaveQuote => !_savedQuote.HasValue && _selection.SelectionFilePosition.HasValue && !string.IsNullOrEmpty(_selection.SelectionText);

        public bool CanUpdateQuote => _savedQuote.HasValue;

        public ICommand CopyQuoteCommand { get; }
        public ICommand ToggleQuoteCommand { get; }
        public ICommand UpdateQuoteCommand { get; }
        public ICommand ShowQuoteColorsCommand { get; }
        public ICommand PickColorCommand { get; }

        public void UpdateSelection(ViewerJavaScriptMessage message)
        {
            _selection = message ?? throw new ArgumentNullException(nameof(message));
            SetSavedQuote(Option.None<Guid>());
            Mode = SelectionPopupMode.Tools;
            UpdateMargin();
        }

        public void UpdatePopupSize(double width, double height)
        {
            _popupSize = new Size(width, height);
            UpdateMargin();
        }

        private void UpdateMargin() =>
            _selection.GetSelectionCoords().MatchSome(coords =>
            {
                var left = Math.Max(0, Math.Min(coords.start.X, _viewer.PageWidth - _popupSize.Width));
                var above = coords.start.Y - _popupSize.Height - Gap;
                var top = above >= 0 ? above : Math.Min(coords.end.Y + Gap, _viewer.PageHeight - _popupSize.Height);
                Margin = new Thickness(left, Math.Max(0, top), 0, 0);
            });

        private void PickColor(Color color)
        {
            Settings.UpdateNewQuoteColor(color.ToArgbHex());
            Mode = SelectionPopupMode.Tools;
            if (_savedQuote.HasValue)
            {
                ReplaceQuote(color);
            }
            else
            {
                SaveQuote(color);
            }
        }

        private void SaveQuote(Color color)
        {
            if (!CanSaveQuote)
            {
                return;
            }

            _viewer.CurrentEpubPosition.MatchSome(position =>
                SetSavedQuote(_textFragments.AddQuote(Describe(position.chapterIndex, color, Option.None<Guid>()))));
        }

        private void ReplaceQuote(Color color) =>
            _savedQuote.MatchSome(id => _viewer.CurrentEpubPosition.MatchSome(position =>
                _textFragments.ReplaceQuote(Describe(position.chapterIndex, color, Option.Some(id)))));

        private void RemoveQuote(Guid id)
        {
            _textFragments.MarkTextFragmentAsRemoved(_publicationId, id);
            SetSavedQuote(Option.None<Guid>());
        }

        private QuoteDescription Describe(short chapterIndex, Color color, Option<Guid> localId) =>
            new QuoteDescription(_publicationId, chapterIndex, _selection.SelectionFilePosition ?? -1, _selection.SelectionText ?? string.Empty, color, localId);

        private void SetSavedQuote(Option<Guid> quote)
        {
            _savedQuote = quote;
            RaisePropertyChanged(nameof(CanSaveQuote));
            RaisePropertyChanged(nameof(CanUpdateQuote));
        }

        private void OnSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IReaderSettings.NewQuoteColor))
            {
                RaisePropertyChanged(nameof(QuoteColor));
            }
        }

        public void Dispose() => Settings.PropertyChanged -= OnSettingsChanged;
    }
}
