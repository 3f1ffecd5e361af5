/*
 * Declares a covariant list model with items of T, a selection command and a stream of selected
 * items.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Ralmetra.Viewer.Toc
{
    public interface IBaseTocListModel<out T>
    {
        IObservable<T> ItemSelectedStream { get; }
        IEnumerable<T> Items { get; }
        ICommand ItemSelectedCommand { get; }
    }
}
