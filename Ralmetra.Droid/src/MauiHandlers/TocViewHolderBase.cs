/*
 * Base row holder keeping the owning ListView and a Model that adapters set while binding; a null
 * item view or list is rejected.
 */
using System;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Microsoft.Maui.Controls;
using Optional;
using View = Android.Views.View;

namespace Ralmetra.Droid.MauiHandlers;

public abstract class TocViewHolderBase<TLv, TTocItem> : RecyclerView.ViewHolder
    where TLv : ListView
{
    protected Option<TLv> Element { get; }
    public virtual Option<TTocItem> Model { get; internal set; }

    protected TocViewHolderBase(View itemView, TLv element) : base(itemView)
    {
        if (itemView is null)
        {
            throw new ArgumentNullException(nameof(itemView));
        }

        if (element is null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        // Wrapped only after the null check, so Element always holds a value.
        Element = element.Some();
    }
}
