// Stand-in for Mono.Android's Android.Content.ContentProvider: the base of the app's providers;
// the host registers each under its authorities (ContentResolver.AddProvider) and the content
// resolver hands queries and file opens of those URIs to it.
using System;
using Android.Database;
using Android.OS;

namespace Android.Content
{
	public abstract partial class ContentProvider : Java.Lang.Object
	{
		protected ContentProvider() { }
		protected ContentProvider(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public Context Context { get; internal set; }

		public abstract bool OnCreate();
		public abstract int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs);
		public abstract string GetType(Android.Net.Uri uri);
		public abstract Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values);
		public abstract ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);
		public abstract int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs);

		public virtual ParcelFileDescriptor OpenFile(Android.Net.Uri uri, string mode)
			=> throw new Java.IO.FileNotFoundException("No files supported by provider at " + uri);
	}
}
