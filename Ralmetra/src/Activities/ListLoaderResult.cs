/*
 * Holds the outcome of loading one shelf's item list: whether the load succeeded, the items, and
 * which main-screen shelf they belong to.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ralmetra.Adapters;
using Ralmetra.Extensions;
using Ralmetra.Fragments;
using Ralmetra.Helpers;
using Ralmetra.Model.Shelf;
using Ralmetra.Reader;
using Ralmetra.Reader.Sync;
using Ralmetra.Reader.Utils;
using Ralmetra.Utils;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Java.Lang;
using LoaderManager = Android.App.LoaderManager;
using Android.Content;
using Android.Content.PM;      
using Android.Graphics.Drawables;  
using Fragment = Android.Support.V4.App.Fragment;

namespace Ralmetra.Activities
{
    /// <summary>
    /// Derives from Java.Lang.Object so an instance can be handed over where a Java object is
    /// expected; all three properties are fixed in the constructor.
    /// </summary>
    class ListLoaderResult : Java.Lang.Object
    {
        public bool Succeed { get; private set; }
        public List<ShelfItem> Items { get; private set; }
        public MainScreenBooksFragment.MainScreenShelf Shelf { get; private set; }

        public ListLoaderResult(bool succeed, List<ShelfItem> items, MainScreenBooksFragment.MainScreenShelf shelf)
        {
            Succeed = succeed;
            Items = items;
            Shelf = shelf;
        }
    }
}
