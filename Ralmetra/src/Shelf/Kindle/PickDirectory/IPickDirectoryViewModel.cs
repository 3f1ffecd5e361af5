/*
 * Declares the directory-picking step, which reports picked directory paths as strings through
 * PickDirectoryStream.
 */
using System;
using System.Windows.Input;
using Ralmetra.Controls;

namespace Ralmetra.Shelf.Kindle.PickDirectory
{
    public interface IPickDirectoryViewModel
    {
        KindleViewState ViewState { get; }
        ICommand ButtonClickCommand { get; }
        int ViewIndex { get; }
        IObservable<string> PickDirectoryStream { get; }
    }
}
