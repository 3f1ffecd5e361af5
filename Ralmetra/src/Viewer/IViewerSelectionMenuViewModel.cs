/*
 * Declares the popup over selected text, which has a tools mode and a colours mode. It offers
 * commands to copy, toggle, update or recolour a quote, along with flags for whether saving or
 * updating is allowed. It takes the popup size and each new selection message as input and exposes
 * a margin, a quote colour and the reader settings.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Ralmetra.Mobile.Db.Settings.Models;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Viewer
{
    public enum SelectionPopupMode
    {
        Tools,
        Colors
    }

    public interface IViewerSelectionMenuViewModel : INotifyPropertyChanged, IDisposable
    {
        Thickness Margin { get; }
        Color QuoteColor { get; }
        SelectionPopupMode Mode { get; }
        IReaderSettings Settings { get; }
        ICommand CopyQuoteCommand { get; }
        bool CanUpdateQuote { get; }
        ICommand ToggleQuoteCommand { get; }
        ICommand UpdateQuoteCommand { get; }
        bool CanSaveQuote { get; }
        ICommand ShowQuoteColorsCommand { get; }
        ICommand PickColorCommand { get; }
        void UpdatePopupSize(double width, double height);
        /// <summary>
        /// Takes the concrete ViewerJavaScriptMessage, not the IViewerJavaScriptMessage interface.
        /// </summary>
        void UpdateSelection(ViewerJavaScriptMessage message);
    }
}
