using System;
using System.Windows.Input;
using Microsoft.Maui;
using Ralmetra.Constants;
using Ralmetra.Controls;
using Ralmetra.Controls.Effects;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Localization;
using Ralmetra.Search.Items;
using Label = Ralmetra.Controls.Label;

namespace Ralmetra.Search.Controls
{
    /// <summary>
    /// A book row of the search list, at the list's PublicationResultMargin: the cover (the placeholder
    /// for a book without one, or whose cover cannot be loaded), the title, the authors and whether it
    /// is an e-book, an audiobook or both. A touchable row: the list hands its tap to the tapped-item
    /// command of its view model, as it does the other touchable rows'.
    /// </summary>
    public abstract class BookViewCell : TouchableViewCell
    {
        protected BookViewCell(SearchListView list, ImageSource placeholder, UiId id)
        {
            List = list;
            var cover = new FastImage
            {
                WidthRequest = 48,
                HeightRequest = 72,
                Aspect = Aspect.AspectFit,
                Placeholder = placeholder,
                Error = placeholder,
                VerticalOptions = LayoutOptions.Center
            };
            cover.SetBinding<ISearchResultBookItem, ImageSource>(Image.SourceProperty,
                vm => (vm.ShowTransparentCover ? placeholder : vm.CoverImageSource, true));
            cover.SetUiId(UiId.SearchResultRemoteBookCover);

            var title = Text(14, Fonts.MontserratBold, Application.Current.PrimaryLabelStyle(), vm => (vm.Title, !string.IsNullOrWhiteSpace(vm.Title)));
            var authors = Text(12, Fonts.Roboto, Application.Current.SecondaryLabelStyle(), vm => (vm.Author, !string.IsNullOrWhiteSpace(vm.Author)));
            var formats = Text(12, Fonts.Roboto, Application.Current.VeryLightLabelStyle(), vm => (Formats(vm), vm.IsEbook || vm.IsAudio));

            Row = new Grid
            {
                Margin = list.PublicationResultMargin,
                ColumnSpacing = 16,
                ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) }
            };
            Row.Add(cover, 0, 0);
            Row.Add(new VerticalStackLayout { VerticalOptions = LayoutOptions.Center, Children = { title, authors, formats } }, 1, 0);
            Row.SetUiId(id);
            View = Row;
        }

        protected SearchListView List { get; }

        /// <summary>
        /// The row's cover and texts, which a cell may add to.
        /// </summary>
        protected Grid Row { get; }

        /// <summary>
        /// Runs the command of the list's view model, read when it is tapped, on the row's book.
        /// </summary>
        protected void Execute(ICommand command)
        {
            if (BindingContext is ISearchResultBookItem item && command?.CanExecute(item) == true)
            {
                command.Execute(item);
            }
        }

        private static Label Text(double fontSize, string fontFamily, Style style, Func<ISearchResultBookItem, (string, bool)> text)
        {
            var label = new Label
            {
                FontSize = fontSize,
                FontFamily = fontFamily,
                Style = style,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            label.SetBinding(Label.TextProperty, text);
            return label;
        }

        private static string Formats(ISearchResultBookItem item) =>
            item.IsEbook && item.IsAudio ? $"{StringResources.Ebook} · {StringResources.Audiobook}"
            : item.IsAudio ? StringResources.Audiobook : StringResources.Ebook;
    }

    /// <summary>
    /// A result that is a book on the shelf: its row also opens the book's options.
    /// </summary>
    public class LocalBookViewCell : BookViewCell
    {
        public LocalBookViewCell(SearchListView list, ImageSource placeholder) : base(list, placeholder, UiId.SearchResultLocalBook)
        {
            var options = new TappableView
            {
                Content = new Label { Text = "⋮", FontSize = 20, Style = Application.Current.SecondaryLabelStyle() },
                Padding = new Thickness(12, 0),
                VerticalOptions = LayoutOptions.Center,
                Command = new Command(() => Execute((List.BindingContext as ISearchViewModelCommands)?.ShowPublicationOptionsCommand))
            };
            options.SetUiId(UiId.SearchShowPublicationOptionsButton);
            Row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            Row.Add(options, 2, 0);
        }
    }

    /// <summary>
    /// A book found in the catalogue.
    /// </summary>
    public class RemoteBookViewCell : BookViewCell
    {
        public RemoteBookViewCell(SearchListView list, ImageSource placeholder) : base(list, placeholder, UiId.SearchResultRemoteBook)
        {
        }
    }
}
