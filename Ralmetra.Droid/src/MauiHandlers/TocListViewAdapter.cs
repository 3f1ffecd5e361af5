/*
 * Presents an ObservableCollection to a RecyclerView: the row count is the collection size, and
 * any CollectionChanged posts a full rebind to the main thread. UpdateItems moves the watched
 * collection and Dispose detaches from it, while subclasses create and bind the rows.
 */
using System;
using System.Collections.ObjectModel;
using AndroidX.RecyclerView.Widget;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Ralmetra.Droid.MauiHandlers;

public abstract class TocListViewAdapter<TLv, TTocItem> : RecyclerView.Adapter
    where TLv : ListView
{
    protected TLv ElementHandle { get; }
    public ObservableCollection<TTocItem> Items { get; private set; }
    
    public override int ItemCount => Items.Count;

    protected TocListViewAdapter(TLv element, ObservableCollection<TTocItem> items)
    {
        ElementHandle = element ?? throw new ArgumentNullException(nameof(element));
        Items = items ?? throw new ArgumentNullException(nameof(items));

        Items.CollectionChanged += ItemsCollectionChanged;
    }

    private void ItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Every change kind, even a single add, rebinds all rows, and the refresh runs on the main
        // thread rather than on the thread that raised the change.
        MainThread.BeginInvokeOnMainThread(NotifyDataSetChanged);
    }

    public virtual void UpdateItems(ObservableCollection<TTocItem> items)
    {
        // The handler moves from the previous collection to the replacing one, so changes to the
        // replacing collection refresh the list by themselves.
        Items.CollectionChanged -= ItemsCollectionChanged;
        // items must be non-null, because the next line subscribes to it.
        Items = items;
        Items.CollectionChanged += ItemsCollectionChanged;
        MainThread.BeginInvokeOnMainThread(NotifyDataSetChanged);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Removing the handler stops the collection from keeping this adapter referenced
            // through its event.
            Items.CollectionChanged -= ItemsCollectionChanged;
        }
        
        base.Dispose(disposing);
    }
}
